/*
 * Base for components that keep one static instance per type: the first to wake becomes the
 * instance, and any later one destroys its own object. OnDestroy clears the instance only when the
 * destroyed object is that instance, so a destroyed duplicate leaves the first in place.
 */
using UnityEngine;

namespace TeltaNix.Utils
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T instance { get; private set; }

        public static bool IsInstanceExists
        {
            get { return instance != null; }
        }

        protected virtual void Awake()
        {
            // A second copy, from its scene loaded again, gives way to the first.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this as T;
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
