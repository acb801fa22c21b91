/*
 * Bridges in-app purchases and a few platform calls to the Android activity through Unity's
 * AndroidJavaClass and AndroidJavaObject. Initialize sends the product ids to the activity, and
 * Buy asks it to start a purchase while a mask shows localized status text. The activity's results
 * come back through OnTransactionUpdated and OnPriceLocaleUpdated as delimited strings. The
 * purchasing flag and the stored callback link each request to its result, and Buy and Restore
 * return early while a request is pending. Completed non-consumables are saved as a user
 * preference, while other products are sent back to the activity for consumption before the
 * callback fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TeltaNix.Tips;
using TeltaNix.Utils;
using TeltaNix.Manager;
using TeltaNix.GameSave;
using TeltaNix.Localization;

namespace TeltaNix.Bridge
{
    public class StoreManager : Singleton<StoreManager>
    {
        /// <summary>
        /// Overlay shown during a request; it is locked while a result is pending and made
        /// interactable again when a result arrives or the purchase could not start.
        /// </summary>
        public Button maskButton;

        /// <summary>
        /// Status label on the mask, filled from the localization keys below.
        /// </summary>
        public Text text;

        /// <summary>
        /// Products the store knows; every id lookup scans this list, the parameterless Buy uses
        /// its first entry, and OnPriceLocaleUpdated writes prices into it.
        /// </summary>
        public List<Product> iapProducts;

        /// <summary>
        /// Receives the product id and a success flag; replaced by each Buy that reaches the native
        /// call and by each Restore that is not blocked, so a result goes to the latest requester.
        /// </summary>
        public Action<string, bool> callback;

        // 正在购买中
        private bool purchasing = false;

        // 调用接口参数
        private const string PURCHASE_SUCCEED = "0";
        /// <summary>
        /// Status codes expected as the first '|'-separated field of the message given to
        /// OnTransactionUpdated.
        /// </summary>
        private const string PURCHASE_FAILED = "1";
        private const string RESTORE_SUCCEED = "2";
        private const string RESTORE_FAILED = "3";
        private const string CONSUME_SUCCEED = "4";
        private const string CONSUME_FAILED = "5";

        // Local key
        private const string PURCHASING_KEY = "PURCHASE_IN";
        private const string PURCHASE_SUCCESS_KEY = "PURCHASE_SUCCESS";
        private const string PURCHASE_FAILED_KEY = "PURCHASE_FAILED";
        private const string RESTOSING_KEY = "RESTORE_IN";
        private const string RESTOSE_SUCCESS_KEY = "RESTORE_SUCCESS";
        private const string RESTOSE_FAILED_KEY = "RESTORE_FAILED";

        /// <summary>
        /// Kept across scene loads, so the pending flag and stored callback survive a scene change.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Joins all product ids into one '|'-terminated string, e.g. ids a and b give "a|b|"; a
        /// null or empty list makes no native call.
        /// </summary>
        public void Initialize()
        {
            if(iapProducts != null)
            {
                string productStr = string.Empty;
                foreach(Product p in iapProducts)
                {
                    productStr += p.productId + "|";
                }

                if(!productStr.Equals(string.Empty))
                {
                    InitializeProducts(productStr);
                }
            }
        }

        /// <summary>
        /// Gets the current activity from UnityPlayer and calls its initProducts method; if either
        /// lookup yields null nothing happens. The other native calls below use the same lookup.
        /// </summary>
        private void InitializeProducts(string products)
        {
			AndroidJavaClass class2 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if(class2 != null)
            {
                AndroidJavaObject activity = class2.GetStatic<AndroidJavaObject>("currentActivity");
                if(activity != null)
                {
                    activity.Call("initProducts", products);
                }
            }
        }

        /// <summary>
        /// Linear, case-sensitive search by id that returns the first match or null; iapProducts
        /// must not be null.
        /// </summary>
        public Product GetProduct(string key)
        {
            foreach(Product p in iapProducts)
            {
                if(p.productId.Equals(key))
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Buys the first listed product and does nothing when the list is empty.
        /// </summary>
        public void Buy(Action<string, bool> callback = null)
        {
            if(iapProducts.Count > 0)
            {
                Buy(iapProducts[0].productId, callback);
            }
        }

        /// <summary>
        /// Early exits come before any native call and none of them calls the callback: a
        /// service-unavailable tip when DALDANOManager exists with enableLeaderboard off and
        /// TipsManager exists, then a pending request, then an unknown key.
        /// </summary>
        public void Buy(string key, Action<string, bool> callback = null)
        {
            if(DALDANOManager.IsInstanceExists && !DALDANOManager.instance.settings.enableLeaderboard &&
                TipsManager.IsInstanceExists)
            {
                TipsConfig config = new TipsConfig();
                config.tips = LocalizationManager.instance.GetLocalizedValue(DALDANOManager.instance.settings.SERVICE_UNAVAILABLE);
                config.confirm = LocalizationManager.instance.GetLocalizedValue("CONFIRM");
                config.showCancelButton = false;
                TipsManager.instance.ShowTips(config);
                return;
            }

            if(purchasing) // 正在购买中
            {
                return;
            }      

            Product p = GetProduct(key);
            if(p == null)
            {
                return;
            }

            // When IsBlack is false, a product flagged availableOnBlack is reported as bought at
            // once, without the store and without replacing the stored callback.
            if(!ServicesManager.instance.IsBlack() && p.availableOnBlack)
            {
                if(callback != null)
                {
                    callback(key,true);
                }
                return;
            }

            // Stored before the native call so OnTransactionUpdated can report this request's
            // result.
            this.callback = callback;

            // Call api
			
			bool ret = false;
			// ret stays false if the activity cannot be reached, which leads to the failure text
			// below.
			AndroidJavaClass class2 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			if( class2 != null )
			{
			    AndroidJavaObject activity = class2.GetStatic<AndroidJavaObject>("currentActivity");
				
				if( activity != null ){
				    ret = activity.Call<bool>("buy", p.productId);
				}
			}

            // When IsBlack is true the callback is told success right after the native call,
            // whatever ret is, and the mask is not shown. Otherwise the mask appears either
            // pending (purchasing set, button locked until a result) or failed at once (button
            // left interactable).
            if (ServicesManager.instance.IsBlack())
            {
                if (callback != null)
                {
                    callback(key, true);
                }
            }
            else
            {
                maskButton.gameObject.SetActive(true);
                if (ret)
                {
                    purchasing = true;
                    maskButton.interactable = false;
                    text.text = LocalizationManager.instance.GetLocalizedValue(PURCHASING_KEY);
                }
                else
                {
                    maskButton.interactable = true;
                    text.text = LocalizationManager.instance.GetLocalizedValue(PURCHASE_FAILED_KEY);
                }
            }
		}

        /// <summary>
        /// Makes no native call; it only sets the pending state, locks the mask and shows the
        /// restoring text. A restore code later reaching OnTransactionUpdated clears purchasing and
        /// unlocks the mask.
        /// </summary>
        public void Restore(Action<string, bool> callback = null)
        {
			if(purchasing) // 正在购买中
            {
                return;
            }     

            purchasing = true;
            this.callback = callback;
            maskButton.gameObject.SetActive(true);
            maskButton.interactable = false;
            text.text = LocalizationManager.instance.GetLocalizedValue(RESTOSING_KEY);
        }

        /// <summary>
        /// Always reports false.
        /// </summary>
        public bool CanRequestReview()
        {
            return false;
        }

        /// <summary>
        /// Calls the activity's requestRate method; RequestRate forwards here.
        /// </summary>
        public void RequestReview()
        {
            AndroidJavaClass class2 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			if( class2 != null )
			{
			    AndroidJavaObject activity = class2.GetStatic<AndroidJavaObject>("currentActivity");
				
				if( activity != null ){
				    activity.Call("requestRate");
				}
			}
        }

        public void RequestRate()
        {
            RequestReview();
        }

        /// <summary>
        /// Passes the text to the activity's pasteBoard method.
        /// </summary>
        public void PasteBoard(string text)
        {
            AndroidJavaClass class2 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			if( class2 != null )
			{
			    AndroidJavaObject activity = class2.GetStatic<AndroidJavaObject>("currentActivity");
				
				if( activity != null ){
				    activity.Call("pasteBoard", text);
				}
			}
        }

        public void PreloadAppStore(string id)
        {

        }

        public void OpenAppStore()
        {
            
        }

        /// <summary>
        /// Parses "code|productId" from the activity, e.g. "0|coins" is PURCHASE_SUCCEED for coins.
        /// A message with fewer than two fields is ignored and leaves purchasing set.
        /// </summary>
        public void OnTransactionUpdated(string message)
        {
            string[] messages = message.Split('|');
            if(messages == null || messages.Length < 2)
            {
                return;
            }

            // Any message with at least two fields ends the pending state, even with an
            // unrecognized code.
            purchasing = false;
            if(messages[0].CompareTo(PURCHASE_SUCCEED) == 0)
            {
                // For a consumable or an unknown id this returns with no callback and the mask
                // still locked; for a consumable, the callback and unlock wait for a later
                // CONSUME_SUCCEED or CONSUME_FAILED message.
                if(IsPurchaseComplete(messages[1]))
                {
                    text.text = LocalizationManager.instance.GetLocalizedValue(PURCHASE_SUCCESS_KEY);

                    if(callback != null)
                    {
                        callback(messages[1], true);
                    }
                }
                else
                {
                    return;
                }
            }
            else if(messages[0].CompareTo(PURCHASE_FAILED) == 0)
            {
                text.text = LocalizationManager.instance.GetLocalizedValue(PURCHASE_FAILED_KEY);

                if(callback != null)
                {
                    callback(messages[1], false);
                }
            }
            else if(messages[0].CompareTo(RESTORE_SUCCEED) == 0)
            {
                if(IsPurchaseComplete(messages[1]))
                {
                    text.text = LocalizationManager.instance.GetLocalizedValue(RESTOSE_SUCCESS_KEY);

                    if(callback != null)
                    {
                        callback(messages[1], true);
                    }
                }
                else
                {
                    return;
                }
            }
            else if(messages[0].CompareTo(RESTORE_FAILED) == 0)
            {
                text.text = LocalizationManager.instance.GetLocalizedValue(RESTOSE_FAILED_KEY);

                if(callback != null)
                {
                    callback(messages[1], false);
                }
            }
            else if(messages[0].CompareTo(CONSUME_SUCCEED) == 0)
            {
                text.text = LocalizationManager.instance.GetLocalizedValue(PURCHASE_SUCCESS_KEY);

                if(callback != null)
                {
                    callback(messages[1], true);
                }
            }
            else if(messages[0].CompareTo(CONSUME_FAILED) == 0)
            {
                text.text = LocalizationManager.instance.GetLocalizedValue(PURCHASE_FAILED_KEY);

                if(callback != null)
                {
                    callback(messages[1], false);
                }
            }

            // Reached by every code except the success branches that return early.
            maskButton.interactable = true;
        }

        /// <summary>
        /// Expects "productId\tprice"; sets the price on the first matching product and ignores
        /// unknown ids and messages with fewer than two fields.
        /// </summary>
        public void OnPriceLocaleUpdated(string message)
        {
            string[] messages = message.Split('\t');
            if(messages == null || messages.Length < 2)
            {
                return;
            }

            foreach(Product p in iapProducts)
            {
                if(p.productId.Equals(messages[0]))
                {
                    p.price = messages[1];
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true only for a known non-consumable, after saving it; any other type is sent to
        /// the activity's consume method and returns false, as does an unknown id.
        /// </summary>
        private bool IsPurchaseComplete(string productId)
        {
            Product p = GetProduct(productId);
            if(p == null)
            {
                return false;
            }
            else
            {
                if(p.productType == ProductType.NON_CONSUMABLE)
                {
                    SaveNonConsumableTransaction(productId);
                    return true;
                }
                else
                {
                    AndroidJavaClass class2 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    if(class2 != null)
                    {
                        AndroidJavaObject activity = class2.GetStatic<AndroidJavaObject>("currentActivity");
                        
                        if( activity != null ){
                            activity.Call("consume", productId);
                        }
                    }
                }
            }

            return false;
        }

        private void SaveNonConsumableTransaction(string productId)
        {
            if(PlayerDataManager.IsInstanceExists)
            {
                Product p = GetProduct(productId);
                if(p != null)
                {
                    // An empty userPrefKey falls back to the product id as the save key; the pref
                    // is set to 1 and the save data written.
                    string key = p.userPrefKey.Equals(string.Empty) ? productId : p.userPrefKey;
                    UserPref pref = PlayerDataManager.instance.GetUserPref(key, 1f);
                    pref.value = 1f;
                    PlayerDataManager.instance.SaveData();
                }
            }
        }
    }
}
