/*
 * Struct holding a URL, a Type, an int and a callback taking a bool and an object.
 */
using System;
using UnityEngine;

namespace TeltaNix.Utils
{
    public struct WWWRequest
    {
        public string url;
        public Type type;
        public int requestTime;
        public Action<bool, object> callback;
    }
}
