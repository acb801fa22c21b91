/*
 * Fetches URLs one at a time with Unity's WWW and passes each result to the caller's callback.
 * RequestText and RequestBytes queue a request that records the wanted result type. A coroutine
 * drains the queue until it is empty, and it is started only while the requesting flag is off. A
 * failed request goes back to the end of the queue until it has been tried maxRequestTime times;
 * then the error is logged and the callback gets false and null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TeltaNix.Utils
{
    public class WWWManager : Singleton<WWWManager>
    {
        public int maxRequestTime = 3;

        private Queue<WWWRequest> requests = new Queue<WWWRequest>();

        private bool requesting = false;

        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);
        }

        public void RequestText(string url, Action<bool, object> callback)
        {
            Request(url, typeof(string), callback);
        }

        public void RequestBytes(string url, Action<bool, object> callback)
        {
            Request(url, typeof(byte[]), callback);
        }

        private void Request(string url, Type type, Action<bool, object> callback)
        {
            WWWRequest request = new WWWRequest();
            request.url = url;
            request.type = type;
            request.callback = callback;
            requests.Enqueue(request);

            if (!requesting)
            {
                StartCoroutine(RequestCoroutine());
            }
        }

        IEnumerator RequestCoroutine()
        {
            requesting = true;
            while (requests.Count > 0)
            {
                WWWRequest request = requests.Dequeue();
                WWW www = new WWW(request.url);
                yield return www;

                // With maxRequestTime at 3, a URL that keeps failing is fetched three times: after
                // the third failure requestTime is 3, no longer below 3, so it is given up.
                request.requestTime++;
                if (string.IsNullOrEmpty(www.error))
                {
                    request.callback(true, request.type == typeof(string) ? (object) www.text : www.bytes);
                }
                else if (request.requestTime < maxRequestTime)
                {
                    // Tried again in turn
                    requests.Enqueue(request);
                }
                else
                {
                    Debug.LogError("[WWWManager] " + request.url + ": " + www.error);
                    request.callback(false, null);
                }
            }
            requesting = false;
        }
    }
}
