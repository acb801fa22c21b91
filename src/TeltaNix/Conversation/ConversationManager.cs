/*
 * Plays a scripted dialogue: after the conversation's delay it enables the canvas, shows each
 * Saying on the left, centre or right SayingController and advances when OnConversationClosed is
 * called. Running past the last saying, or skipping, hides all three controllers and the canvas
 * and calls the callback. The skip button appears only when the conversation's key is already
 * saved as seen, and the first showing marks it.
 */
using System;
using System.Collections;
using UnityEngine;
using TeltaNix.Utils;
using TeltaNix.GameSave;

namespace TeltaNix.Conversation
{
    [Serializable]
    public class Conversation
    {
        public string key;
        public Saying[] sayings;

        /// <summary>
        /// Seconds to wait before the first saying appears.
        /// </summary>
        public float delay = 3f;
    }

    [Serializable]
    public class Saying
    {
        public enum PortraitPosition
        {
            LEFT,
            CENTER,
            RIGHT
        }

        public PortraitPosition portraitPosition;
        public Sprite sprite;
        public string content;
    }

    public class ConversationManager : Singleton<ConversationManager>
    {
        public SayingController left;
        public SayingController center;
        public SayingController right;

        public GameObject skipButton;

        private Canvas canvas;

        private Conversation conversation;
        private Action callback;

        /// <summary>
        /// Index of the saying on screen; OnConversationClosed shows the one after it.
        /// </summary>
        private int current;

        protected override void Awake()
        {
            base.Awake();

            canvas = GetComponentInChildren<Canvas>();
            if(canvas != null)
            {
                canvas.enabled = false;
            }

            // All three speakers start hidden.
            ResetSaying();
        }

        public void BeginConversation(Conversation conversation, Action callback)
        {
            this.conversation = conversation;
            this.callback = callback;

            StartCoroutine(BeginConversationCoroutine(conversation));

        }

        public void SkipConversation()
        {
            EndConversation();
        }

        public void OnConversationClosed()
        {
            ShowConversation(current + 1);
        }

        IEnumerator BeginConversationCoroutine(Conversation conversation)
        {
            yield return new WaitForSeconds(conversation.delay);

            if(canvas != null)
            {
                canvas.enabled = true;
            }
            
            skipButton.SetActive(false);

            if(PlayerDataManager.IsInstanceExists)
            {
                UserPref pref = PlayerDataManager.instance.GetUserPref(conversation.key);
                // A pref value of 1 means seen and shows the skip button; 0 hides it, then is set
                // to 1 and saved, so the button appears from the second viewing. Any other value
                // hides the button and stays unchanged.
                skipButton.SetActive(pref.value == 1);
                if(pref.value == 0)
                {
                    pref.value = 1;
                    PlayerDataManager.instance.SaveData();
                }
            }
            
            ShowConversation(0);
        }

        void ShowConversation(int index)
        {
            // An empty sayings array ends the conversation at once and calls the callback.
            if (index < conversation.sayings.Length)
            {
                switch (conversation.sayings[index].portraitPosition)
                {
                    case Saying.PortraitPosition.LEFT:
                        left.ShowSaying(conversation.sayings[index].sprite, conversation.sayings[index].content);
                        break;
                    case Saying.PortraitPosition.CENTER:
                        center.ShowSaying(conversation.sayings[index].sprite, conversation.sayings[index].content);
                        break;
                    case Saying.PortraitPosition.RIGHT:
                        right.ShowSaying(conversation.sayings[index].sprite, conversation.sayings[index].content);
                        break;
                }

                current = index;
            }
            else
            {
                EndConversation();
            }
        }

        /// <summary>
        /// Shared by skipping and by running past the last saying, so both paths reset the view and
        /// call the same callback.
        /// </summary>
        void EndConversation()
        {
            ResetSaying();
            if(canvas != null)
            {
                canvas.enabled = false;
            } 
            
            if(callback != null)
            {
                callback();
            }
        }

        void ResetSaying()
        {
            left.gameObject.SetActive(false);
            center.gameObject.SetActive(false);
            right.gameObject.SetActive(false);            
        }
    }
}
