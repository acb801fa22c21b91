/*
 * A single loading overlay kept across scene loads. ShowLoadingScreen sets the tip text and fades
 * the overlay in over 0.2 s, calling back once it is fully shown. OnSceneLoaded logs the load
 * time, fades the overlay out and deactivates it, and only then raises the static LoadingComplete
 * event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TeltaNix.Utils;

namespace TeltaNix.UI
{
    public class LoadingScreen : Singleton<LoadingScreen>
    {
        public static event Action LoadingComplete;

        public FadingCanvas canvas;

        public Text tipsText;

        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);
        }

        public void ShowLoadingScreen(Action callback, string tips)
        {
            tipsText.text = tips;
            canvas.FadeIn(0.2f, callback);
        }

        public void OnSceneLoaded(float loadTime)
        {
            Debug.Log("[LoadingScreen] scene loaded in " + loadTime + "s");
            canvas.FadeOut(0.2f, () => {
                if (LoadingComplete != null)
                {
                    LoadingComplete();
                }
            }, true);
        }
    }
}
