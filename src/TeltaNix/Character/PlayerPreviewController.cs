/*
 * Drives the player selection screen: it gets the player to show from PlayerLibrary, fills the
 * title, requirement or price and the action button, and hands the player to PlayerPreview for the
 * model. Previous and next buttons move PlayerLibrary's preview cursor and swap the content inside
 * a short fade-out and fade-in. The action button selects an unlocked player through
 * PlayerLibrary, or, for a locked player priced in one of two currencies, asks for confirmation
 * and spends that currency before unlocking. Any Item.OnItemUpdated event redraws the shown
 * player.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TeltaNix.GameSave;
using TeltaNix.Tips;
using TeltaNix.Utils;
using TeltaNix.UI;
using TeltaNix.Audio;
using TeltaNix.Localization;
using TeltaNix.Currency;

namespace TeltaNix.Character
{
    [RequireComponent(typeof(FadingCanvas))]
    public class PlayerPreviewController : MonoBehaviour
    {
        /// <summary>
        /// PlayerLibrary handles this event by activating the player whose id matches.
        /// </summary>
        public static event Action<Item> ActivatePlayer;

        public PlayerPreview playerPreview;

        public FadingCanvas contentCanvas;

        public Text titleText;

        public Text tipsText;

        public GameObject currency1;
        public Text currencyText1;

        public GameObject currency2;
        public Text currencyText2;

        public Button activateButton;
        public Text activateText;

        public Button prevButton;

        public Button nextButton;

        /// <summary>
        /// The player on screen; set by OpenPreview, PrevPlayer and NextPlayer and read by
        /// ActivateShip and every redraw.
        /// </summary>
        private Player player;

        /// <summary>
        /// The player id is appended to build the title key, e.g. id 2 gives SHIP_TITLE_2.
        /// </summary>
        private const string SHIP_TITLE_PREFIX = "SHIP_TITLE_";

        private const string SHIP_SELECT_PREFIX = "SHIP_SELECT";
        private const string SHIP_SELECTED_PREFIX = "SHIP_SELECTED";
        private const string SHIP_ACTIVATE_PREFIX = "SHIP_ACTIVATE";
        private const string SHIP_ACTIVATE_LOGIN = "SHIP_ACTIVATE_LOGIN";
        private const string SHIP_ACTIVATE_TIPS = "SHIP_ACTIVATE_TIPS";
        private const string SHIP_ACTIVATE_CONFIRM = "SHIP_ACTIVATE_CONFIRM";
        private const string SHIP_ACTIVATE_CANCEL = "SHIP_ACTIVATE_CANCEL";
        private const string NOT_ENOUGH_GEM = "NOT_ENOUGH_GEM";
        private const string NOT_ENOUGH_CORE = "NOT_ENOUGH_CORE";
        private const string TIPS_CONFIRM = "TIPS_CONFIRM";

        void OnEnable()
        {
            Item.OnItemUpdated += OnItemUpdated;
        }

        void OnDisable()
        {
            Item.OnItemUpdated -= OnItemUpdated;
        }

        /// <summary>
        /// Redraws the shown player whichever item changed.
        /// </summary>
        void OnItemUpdated(Item item)
        {            
            UpdatePreview(player);
        }

        public void OpenPreview()
        {
            // GetPreviewPlayer also resets the preview cursor, so browsing starts from the active
            // player.
            player = PlayerLibrary.instance.GetPreviewPlayer();
            UpdatePreview(player);

            // 开启动画
            GetComponent<FadingCanvas>().FadeIn(0.2f);
            contentCanvas.FadeIn(0.2f);
        }

        /// <summary>
        /// Only the content canvas fades out; the controller's own FadingCanvas is left as it is.
        /// </summary>
        public void LeavePreview()
        {
            playerPreview.LeavePreview();

            // 关闭动画
            contentCanvas.FadeOut();
        }

        public void PrevPlayer()
        {
            if(AudioPlayer.IsInstanceExists)
            {
                AudioPlayer.instance.PlaySFX(1f);
            }

            // The cursor moves at once, while the redraw and fade-in run in the callback given to
            // FadeOut.
            player = PlayerLibrary.instance.PrevPreviewPlayer();

            // 关闭动画
            contentCanvas.FadeOut(0.1f, ()=>{ 
                UpdatePreview(player);

                // 开启动画
                contentCanvas.FadeIn(0.2f);
            }, true);
        }

        public void NextPlayer()
        {
            if(AudioPlayer.IsInstanceExists)
            {
                AudioPlayer.instance.PlaySFX(1f);
            }

            player = PlayerLibrary.instance.NextPreviewPlayer();

            // 关闭动画
            contentCanvas.FadeOut(0.1f, ()=>{ 
                UpdatePreview(player);
                
                // 开启动画
                contentCanvas.FadeIn(0.2f);
            }, true);
        }

        public void ActivateShip()
        {
            if(AudioPlayer.IsInstanceExists)
            {
                AudioPlayer.instance.PlaySFX(1f);
            }
            
            // Locked players priced in CURRENCY1 or CURRENCY2 get a confirm dialog, locked players
            // of other types such as LOGINS get nothing, and unlocked players are activated
            // directly.
            if(player.locked)
            {
                if (player.type == ItemType.CURRENCY1 || player.type == ItemType.CURRENCY2)
                {
                    if(TipsManager.IsInstanceExists)
                    {
                        TipsConfig config = new TipsConfig();
                        config.tips = LocalizationManager.instance.GetLocalizedValue(SHIP_ACTIVATE_TIPS);
                        config.confirm = LocalizationManager.instance.GetLocalizedValue(SHIP_ACTIVATE_CONFIRM);
                        config.cancel = LocalizationManager.instance.GetLocalizedValue(SHIP_ACTIVATE_CANCEL);
                        config.showCancelButton = true;

                        // The lambda reads the player field when the dialog answers, so it acts on
                        // whoever is shown then. On confirm, Consume is asked for threshold units
                        // of currency 0 or 1; on success the player's pref is set to 1 and
                        // TryUnlock called, otherwise a tip with only a confirm button reports the
                        // shortfall.
                        TipsManager.instance.ShowTips(config, new Action<bool>((success)=>{
                            if (success)
                            {
                                if(player.type == ItemType.CURRENCY1)
                                {
                                    if(CurrencyManager.instance.Consume(player.threshold, 0))
                                    {
                                        UserPref pref = PlayerDataManager.instance.GetUserPref(player.key);
                                        pref.value = 1;
                                        player.TryUnlock();
                                    }
                                    else
                                    {
                                        TipsConfig tipsConfig = new TipsConfig();
                                        tipsConfig.tips = LocalizationManager.instance.GetLocalizedValue(NOT_ENOUGH_GEM);
                                        tipsConfig.confirm = LocalizationManager.instance.GetLocalizedValue(TIPS_CONFIRM);
                                        tipsConfig.showCancelButton = false;

                                        TipsManager.instance.ShowTips(tipsConfig);
                                    }
                                }
                                else if(player.type == ItemType.CURRENCY2)
                                {
                                    if(CurrencyManager.instance.Consume(player.threshold, 1))
                                    {
                                        UserPref pref = PlayerDataManager.instance.GetUserPref(player.key);
                                        pref.value = 1;
                                        player.TryUnlock();
                                    }
                                    else
                                    {                             
                                        TipsConfig tipsConfig = new TipsConfig();
                                        tipsConfig.tips = LocalizationManager.instance.GetLocalizedValue(NOT_ENOUGH_CORE);
                                        tipsConfig.confirm = LocalizationManager.instance.GetLocalizedValue(TIPS_CONFIRM);
                                        tipsConfig.showCancelButton = false;

                                        TipsManager.instance.ShowTips(tipsConfig);
                                    }
                                }
                            }
                        }));
                    }
                }
            }
            else
            {
                PlayerLibrary.instance.ActivatePlayer(player.id);
            }
        }

        /// <summary>
        /// Starts with the tips text and both prices hidden and the button enabled, then shows what
        /// applies: FREE shows select, a locked LOGINS player shows the login requirement and
        /// disables the button, and a locked CURRENCY1 or CURRENCY2 player shows its threshold as
        /// price. An active player overrides the label with selected and disables the button.
        /// </summary>
        private void UpdatePreview(Player player)
        {
            if(player == null)
            {
                return;
            }

            tipsText.gameObject.SetActive(false);
            currency1.SetActive(false);
            currency2.SetActive(false);
            bool activateInteractable = true;

            switch (player.type)
            {
                case ItemType.FREE:
                    activateText.text = LocalizationManager.instance.GetLocalizedValue(SHIP_SELECT_PREFIX);
                    break;
                case ItemType.LOGINS:
                    if (!player.locked)
                    {
                        activateText.text = LocalizationManager.instance.GetLocalizedValue(SHIP_SELECT_PREFIX);
                    }
                    else
                    {
                        tipsText.gameObject.SetActive(true);
                        // threshold is passed as the first format argument of the localized
                        // string.
                        tipsText.text = string.Format(LocalizationManager.instance.GetLocalizedValue(SHIP_ACTIVATE_LOGIN), player.threshold);
                        activateText.text = LocalizationManager.instance.GetLocalizedValue(SHIP_ACTIVATE_PREFIX);     
                        activateInteractable = false;                   
                    }
                    break;
                case ItemType.CURRENCY1:
                    if (!player.locked)
                    {
                        activateText.text = LocalizationManager.instance.GetLocalizedValue(SHIP_SELECT_PREFIX);
                    }
                    else
                    {
                        currency1.SetActive(true);
                        currencyText1.text = player.threshold.ToString();                  
                        activateText.text = LocalizationManager.instance.GetLocalizedValue(SHIP_ACTIVATE_PREFIX); 
                    }
                    break;
                case ItemType.CURRENCY2:
                    if (!player.locked)
                    {
                        activateText.text = LocalizationManager.instance.GetLocalizedValue(SHIP_SELECT_PREFIX);
                    }
                    else
                    {
                        currency2.SetActive(true);
                        currencyText2.text = player.threshold.ToString();
                        activateText.text = LocalizationManager.instance.GetLocalizedValue(SHIP_ACTIVATE_PREFIX); 
                    }
                    break;
                // Other types keep whatever label the previous draw left.
                default:
                    break;
            }

            if(player.active)
            {
                activateText.text = LocalizationManager.instance.GetLocalizedValue(SHIP_SELECTED_PREFIX);
                activateInteractable = false;
            }

            titleText.text = LocalizationManager.instance.GetLocalizedValue(SHIP_TITLE_PREFIX + player.id);
            activateButton.interactable = activateInteractable;
            playerPreview.UpdatePreview(player); 
        }
    }
}
