// Stand-in for the ad service (not rebuilt): no ad is ever ready, so every caller goes on without one.
using System;
using UnityEngine;
using TeltaNix.Utils;

namespace TeltaNix.Bridge
{
    public class AdsManager : Singleton<AdsManager>
    {
        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);
        }

        public void Initialize()
        {
            Debug.Log("[AdsManager] no ad service here");
        }

        public bool IsInterstitialAdReady(int index = 0)
        {
            return false;
        }

        public void ShowInterstitialAd(Action<bool> callback, int index = 0)
        {
            callback(false);
        }

        public void HideNativeAd(int index)
        {
        }

        public void HideBannerAd(int index)
        {
        }
    }
}
