/*
 * Singleton that holds the selectable players, tracks the active one and moves a separate preview
 * cursor through the list. Start waits for PlayerDataManager to be ready, loads each item's saved
 * state and activates the last item marked active, or the first if none is. Activation, from
 * ActivatePlayer or the PlayerPreviewController.ActivatePlayer event, marks matching entries
 * active, all others inactive, and saves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TeltaNix.GameSave;
using TeltaNix.Utils;

namespace TeltaNix.Character
{
    public class PlayerLibrary : Singleton<PlayerLibrary>
    {
        public Player currentActive { get; private set; }
        public Player currentPreview { get; private set; }

        public List<Player> playerItems;

        private int activeIndex;

        private int previewIndex;

        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);
        }

        IEnumerator Start()
        {
            // Polls once per frame until save data is ready, because activation below calls
            // SaveData on that instance.
            while (!PlayerDataManager.IsInstanceExists || !PlayerDataManager.instance.isReady)
            {
                yield return new WaitForEndOfFrame();
            }

            activeIndex = 0;
            for (int i = 0; i < playerItems.Count; i++)
            {
                playerItems[i].LoadSave();

                // A later active entry overrides an earlier one; with none active index 0 is used,
                // so the list needs at least one item.
                if(playerItems[i].active)
                {
                    activeIndex = i;
                }
            }
            
            OnPlayerActivated(playerItems[activeIndex]);
        }

        void OnEnable()
        {
            PlayerPreviewController.ActivatePlayer += OnPlayerActivated;
        }

        void OnDisable()
        {
            PlayerPreviewController.ActivatePlayer -= OnPlayerActivated;
        }

        /// <summary>
        /// Resets the preview cursor to the active player so Next and Prev start from it.
        /// </summary>
        public Player GetPreviewPlayer()
        {
            previewIndex = activeIndex;
            return currentActive;
        }

        /// <summary>
        /// Wraps to the start, e.g. with 3 items index 2 moves to 0.
        /// </summary>
        public Player NextPreviewPlayer()
        {
            previewIndex++;
            if(previewIndex >= playerItems.Count)
            {
                previewIndex = 0;
            }

            return playerItems[previewIndex];
        }

        /// <summary>
        /// Wraps from index 0 to the last index.
        /// </summary>
        public Player PrevPreviewPlayer()
        {
            previewIndex--;
            if(previewIndex < 0)
            {
                previewIndex = playerItems.Count - 1;
            }

            return playerItems[previewIndex];
        }

        public void UnlockAllShip()
        {
            foreach (Player item in playerItems)
            {
                item.ForceUnlock();
            }
        }

       /// <summary>
       /// Activates the first item whose id equals name; an unknown name does nothing.
       /// </summary>
       public void ActivatePlayer(string name)
        {
            foreach (Player item in playerItems)
            {
                if (item.id.Equals(name))
                {
                    OnPlayerActivated(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Takes an Item so it can handle the event; matching is by id. currentActive and
        /// activeIndex change only when some id matches, but the save is written either way.
        /// </summary>
        private void OnPlayerActivated(Item item)
        {
            for (int i = 0; i < playerItems.Count; i++)
            {
                Player player = playerItems[i];
                if (player.id.Equals(item.id))
                {
                    player.SetActive(true);
                    currentActive = player;
                    activeIndex = i;
                }
                else
                {
                    player.SetActive(false);
                }
            } 

            PlayerDataManager.instance.SaveData();
        }
    }
}
