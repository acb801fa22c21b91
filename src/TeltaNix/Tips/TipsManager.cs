/*
 * A single tips dialog kept across scene loads, with a title, a confirm text and an optional
 * cancel button. ShowTips fills and opens it and stores one callback, and Confirm or Cancel close
 * it and pass true or false to that callback. Showing new tips before closing replaces the stored
 * callback, so only the latest one is called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TeltaNix.Utils;

namespace TeltaNix.Tips
{
    public class TipsManager : Singleton<TipsManager>
    {
        public GameObject dialog;

        public Text titleText;

        public Text tipsText;

        public Text confirmText;

        public Button cancelButton;

        public Text cancelText;

        private Action<bool> callback;

        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);
        }

        public void ShowTips(TipsConfig config, Action<bool> callback = null)
        {
            this.callback = callback;

            dialog.SetActive(true);
            titleText.text = config.title;
            tipsText.text = config.tips;
            confirmText.text = config.confirm;
            // The cancel button is hidden when the config asks for none, and its text is set only
            // when the button shows.
            cancelButton.gameObject.SetActive(config.showCancelButton);
            if (config.showCancelButton)
            {
                cancelText.text = config.cancel;
            }
        }

        public void Confirm()
        {
            Close(true);
        }

        public void Cancel()
        {
            Close(false);
        }

        private void Close(bool success)
        {
            // Taken first, so that a callback may show the next tips
            Action<bool> closed = callback;
            // Cleared before the call, so a second Confirm or Cancel finds no callback and calls
            // nothing.
            callback = null;
            dialog.SetActive(false);

            if (closed != null)
            {
                closed(success);
            }
        }
    }
}
