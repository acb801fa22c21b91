// Stand-in for the platform services (not rebuilt): the account is never on the black list, addresses go
// to Application.OpenURL and events to the log.
using UnityEngine;
using TeltaNix.Utils;

namespace TeltaNix.Bridge
{
    public class ServicesManager : Singleton<ServicesManager>
    {
        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);
        }

        public void Initialize()
        {
            Debug.Log("[ServicesManager] no platform services here");
        }

        public void RemoveSlash()
        {
        }

        public bool IsBlack()
        {
            return false;
        }

        public void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        public void LogEvent(string category, string name, float value)
        {
            Debug.Log("[ServicesManager] " + category + " " + name + " " + value);
        }
    }
}
