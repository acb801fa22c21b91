/*
 * Persistent app-level manager that starts other singleton services, runs a cross-promotion
 * ("diffuse") feed, shows like and rate prompts, and loads scenes. On Start it initialises ads,
 * store and services, raises GameReady and starts music. If enabled, it then downloads a JSON
 * config listing promoted apps, whose icons and images are cached under persistentDataPath by the
 * last URL segment and later read back as sprites. diffuseAppIndex is shared state that the thumb,
 * image and open calls all read, and OpenDiffuse advances it. Scene loads can be preceded by an
 * interstitial ad and end by raising SceneLoaded, either directly or through the loading screen.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using TeltaNix.Bridge;
using TeltaNix.Audio;
using TeltaNix.Localization;
using TeltaNix.Tips;
using TeltaNix.Utils;
using TeltaNix.UI;
using UnityEngine.SceneManagement;

namespace TeltaNix.Manager {

    /// <summary>
    /// Shape for JsonUtility: the config JSON needs a top-level "apps" array whose items carry the
    /// fields of DiffuseApp.
    /// </summary>
    [Serializable]
    public class DiffuseData {
        public DiffuseApp[] apps;
    }

    [Serializable]
    public class DiffuseApp {
        public string name;
        public string app_id;
        public string icon_url;
        public string image_url;
        public string market_url;
    }

    public class DALDANOManager : Singleton<DALDANOManager> {

        /// <summary>
        /// Raised in Start after ads, store and services are initialised and before music starts.
        /// </summary>
        public static event Action GameReady;
        /// <summary>
        /// Raised when a scene load finishes without a loading screen, or through
        /// OnLoadingScreenClosed when one is shown; GameManager starts its round on it.
        /// </summary>
        public static event Action SceneLoaded;

        public DALDANOSettings settings;

        /// <summary>
        /// Used both as the last segment of the config URL and as the cache file name under
        /// persistentDataPath.
        /// </summary>
        public string configFileName = "prime.json";
        private DiffuseData diffuseData;
        /// <summary>
        /// Index of the promoted app shown now; ParseConfig resets it to 0 and OpenDiffuse advances
        /// it round-robin.
        /// </summary>
        private int diffuseAppIndex;

        private const int PLAYERPREFS_VALUE_FALSE = 0;
        private const int PLAYERPREFS_VALUE_TRUE = 1;
        /// <summary>
        /// The like flag and date are written together when the like prompt closes, so LikeUs can
        /// parse the like date whenever the flag is set.
        /// </summary>
        private const string PLAYERPREFS_LIKE_KEY = "__diffusex__like__";
        private const string PLAYERPREFS_LIKE_DATE_KEY = "__diffusex__like__date__";
        /// <summary>
        /// The rate flag is set only when the rate prompt is confirmed, while the rate date is
        /// written on every close.
        /// </summary>
        private const string PLAYERPREFS_RATE_KEY = "__diffusex__rate__";
        private const string PLAYERPREFS_RATE_DATE_KEY = "__diffusex__rate__date__";
        // Localization key
        private const string likeTextKey = "LIKETEXT";
        private const string likeConfirmKey = "LIKECONFIRM";
        private const string likeCancelKey = "LIKECANCEL";

        private const string rateTextKey = "RATETEXT";
        private const string rateConfirmKey = "RATECONFIRM";
        private const string rateCancelKey = "RATECANCEL";

        /// <summary>
        /// Default for DALDANOSettings.diffuseHost; it ends with a slash because PrepareDiffuse
        /// appends the platform tag directly.
        /// </summary>
        public const string HOST = "https://diffuse-host.example/";
        private const string ANDROID_TAG = "android";
        private const string IOS_TAG = "iOS";

        override protected void Awake () {
            base.Awake();
            // Keeps the manager alive across scene loads, so its events and the load coroutines
            // started here survive LoadSceneAsync.
            DontDestroyOnLoad(gameObject);
            if (settings == null) {
                Debug.LogError("Please assign DALDANOSettings...");
            }
        }

        /// <summary>
        /// Order matters to listeners: GameReady fires after the three services are initialised, so
        /// handlers can use them, and the diffuse download starts last and completes
        /// asynchronously.
        /// </summary>
        void Start () {
            if (AdsManager.IsInstanceExists) {
                AdsManager.instance.Initialize();
            }
            if (StoreManager.IsInstanceExists) {
                StoreManager.instance.Initialize();
            }
            if (ServicesManager.IsInstanceExists) {
                ServicesManager.instance.Initialize();
                ServicesManager.instance.RemoveSlash();
            }
            if (GameReady != null) {
                GameReady();
            }
            if (AudioPlayer.IsInstanceExists) {
                AudioPlayer.instance.PlayMusic();
            }
            if (settings != null && settings.enableDiffuse) {
                PrepareDiffuse();
            }
        }

        private bool IsDiffuseAvailable () {
            // False until ParseConfig succeeds, so the thumb, image and open calls do nothing
            // before a config arrives.
            if (diffuseData == null || diffuseAppIndex < 0 || diffuseAppIndex >= diffuseData.apps.Length) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The callback runs synchronously and only when the icon is already on disk; otherwise it
        /// is never called, so on a first run callers may get no answer.
        /// </summary>
        public void LoadDiffuseThumb (Action<Sprite> callback)
        {
            if (!IsDiffuseAvailable()) {
                return;
            }
            var item = diffuseData.apps[diffuseAppIndex];
            LoadImageFromCache(item.icon_url, callback);
        }

        public void LoadDiffuseImage (Action<Sprite> callback) {
            if (!IsDiffuseAvailable()) {
                return;
            }
            var item = diffuseData.apps[diffuseAppIndex];
            LoadImageFromCache(item.image_url, callback);
        }

        public void OpenDiffuse () {
            if (!IsDiffuseAvailable()) {
                return;
            }
            if (ServicesManager.IsInstanceExists) {
                ServicesManager.instance.OpenURL(diffuseData.apps[diffuseAppIndex].market_url);
            }
            // Round-robin: with 3 apps the index goes 0, 1, 2, 0, so each call promotes the next
            // app.
            diffuseAppIndex ++;
            if (diffuseAppIndex >= diffuseData.apps.Length) {
                diffuseAppIndex = 0;
            }
        }

        /// <summary>
        /// Decodes a cached file into a sprite with its pivot at the centre; LoadImage resizes the
        /// 2x2 texture to the real image size. When the file is missing it returns null without
        /// calling back.
        /// </summary>
        private Sprite LoadImageFromCache (string url, Action<Sprite> callback)
        {
            string fileName = this.GetFileName(url);
            string filePath = Path.Combine(Application.persistentDataPath, fileName);
            if (IsFileCached(filePath))
            {
                byte[] data = FileStreamHelper.ReadBytes(filePath);
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(data);
                Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                callback(sprite);
                return sprite;
            }
            return null;
        }

        private void PrepareDiffuse () {
            string url = settings.diffuseHost + ANDROID_TAG + "/" + configFileName;
            if (!url.Equals(string.Empty) && WWWManager.IsInstanceExists) {
                // Download config
                WWWManager.instance.RequestText(url, (bool success, object body) => {
                    var configFilePath = Path.Combine(Application.persistentDataPath, configFileName);
                    if (success) {
                        // Cache config
                        FileStreamHelper.WriteText(configFilePath, (string) body);
                        // Parse config json
                        ParseConfig((string) body);
                    } else {
                        // Read cache
                        if (IsFileCached(url)) {
                            // Parse config json
                            ParseConfig(FileStreamHelper.ReadText(configFilePath));
                        }
                    }
                });
            }
        }

        private void ParseConfig (string json) {
            if (json == null || json.Equals(string.Empty)) {
                Debug.LogError("[DALDANOManager.ParseConfig] config json is empty.");
                return;
            }
            diffuseData = JsonUtility.FromJson<DiffuseData>(json);
            if (diffuseData == null || diffuseData.apps == null) {
                Debug.LogError("[DALDANOManager.ParseConfig] parse json string error, json body is [" + json + "]");
                return;
            }
            // Every app's icon and image are queued for download so later LoadDiffuse calls can
            // find them on disk.
            for (int i = 0; i < diffuseData.apps.Length; i ++) {
                CacheImage(diffuseData.apps[i].icon_url);
                CacheImage(diffuseData.apps[i].image_url);
            }
            // Reset so an index from an earlier config cannot point past the new array.
            diffuseAppIndex = 0;
        }

        private void CacheImage (string url) {
            // URLs whose file name already exists on disk are skipped, so each image is fetched
            // once; two URLs ending in the same segment share one cache file.
            if (IsFileCached(url)) {
                return;
            }
            if (WWWManager.IsInstanceExists) {
                WWWManager.instance.RequestBytes(url, (bool success, object body) => {
                    if (success) {
                        string fileName = this.GetFileName(url);
                        string filePath = Path.Combine(Application.persistentDataPath, fileName);
                        FileStreamHelper.WriteBytes(filePath, (byte[]) body);
                    }
                });
            }
        }

        /// <summary>
        /// Accepts a URL or a full path alike, since only the segment after the last '/' is looked
        /// up under persistentDataPath.
        /// </summary>
        private bool IsFileCached (string url) {
            string fileName = this.GetFileName(url);
            if (fileName.Equals(string.Empty)) {
                Debug.Log("[FileDownloaded] fileName is EMPTY, provided parameter url is [" + url + "]");
                return false;
            }
            string filePath = Path.Combine(Application.persistentDataPath, fileName);
            return File.Exists(filePath);
        }

        private string GetFileName (string url) {
            if (url == null) {
                return string.Empty;
            }
            int slashIndex = url.LastIndexOf("/");
            if(slashIndex != -1 && slashIndex < url.Length - 1) {
                return url.Substring(slashIndex + 1);
            }
            return url;
        }

        /// <summary>
        /// Returns true when a prompt is shown. The like prompt comes first, or whenever force is
        /// set. After it, while the rate flag is unset, the rate prompt shows at most once per
        /// calendar day and only within 3 days of the like date. Example: liked 2 days ago, today
        /// differs from both stored dates, so days = 2 and PromptRate(2) runs.
        /// </summary>
        public bool LikeUs (bool force = false) {
            if (settings == null || !settings.enableRate) {
                return false;
            }
            if (!TipsManager.IsInstanceExists) {
                return false;
            }
            if (force || PlayerPrefs.GetInt(PLAYERPREFS_LIKE_KEY, PLAYERPREFS_VALUE_FALSE) == PLAYERPREFS_VALUE_FALSE) {
                PromptLike();
                return true;
            } else if (PlayerPrefs.GetInt(PLAYERPREFS_RATE_KEY, PLAYERPREFS_VALUE_FALSE) == PLAYERPREFS_VALUE_FALSE) {
                // ToShortDateString follows the current culture, and the stored dates are compared
                // and parsed as strings in that same format.
                string date = DateTime.Now.ToShortDateString();
                if (date.Equals(PlayerPrefs.GetString(PLAYERPREFS_LIKE_DATE_KEY, string.Empty))
                 || date.Equals(PlayerPrefs.GetString(PLAYERPREFS_RATE_DATE_KEY, string.Empty))
                ) {
                    return false;
                }
                TimeSpan daysA = new TimeSpan(DateTime.Parse(PlayerPrefs.GetString(PLAYERPREFS_LIKE_DATE_KEY, string.Empty)).Ticks);
                TimeSpan daysB = new TimeSpan(DateTime.Parse(date).Ticks);
                // Whole days between the like date and today, both taken at midnight, so the time
                // of day does not matter.
                int days = Mathf.Abs(daysA.Subtract(daysB).Duration().Days);
                if (days <= 3) {
                    PromptRate(days);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The flag and date are saved on either button, so the like prompt shows only once unless
        /// forced; only confirm asks the store for a rating.
        /// </summary>
        private void PromptLike () {
            TipsConfig config = new TipsConfig();
            config.tips = LocalizationManager.instance.GetLocalizedValue(likeTextKey);
            config.confirm = LocalizationManager.instance.GetLocalizedValue(likeConfirmKey);
            config.cancel = LocalizationManager.instance.GetLocalizedValue(likeCancelKey);
            config.showCancelButton = true;
            TipsManager.instance.ShowTips(config, (bool success) => {
                PlayerPrefs.SetInt(PLAYERPREFS_LIKE_KEY, PLAYERPREFS_VALUE_TRUE);
                PlayerPrefs.SetString(PLAYERPREFS_LIKE_DATE_KEY, DateTime.Now.ToShortDateString());
                if (success && StoreManager.IsInstanceExists) {
                    StoreManager.instance.RequestRate();
                }
            });
        }

        private void PromptRate (int days) {
            TipsConfig config = new TipsConfig();
            // The localized text gets days + 1 as its first placeholder, so with days = 0 it shows
            // 1.
            config.tips = string.Format(LocalizationManager.instance.GetLocalizedValue(rateTextKey), days + 1);
            config.confirm = LocalizationManager.instance.GetLocalizedValue(rateConfirmKey);
            config.cancel = LocalizationManager.instance.GetLocalizedValue(rateCancelKey);
            config.showCancelButton = true;
            TipsManager.instance.ShowTips(config, (bool success) => {
                // Saving the date on either answer blocks another rate prompt today; only confirm
                // sets the rate flag that stops rate prompts for good.
                PlayerPrefs.SetString(PLAYERPREFS_RATE_DATE_KEY, DateTime.Now.ToShortDateString());
                if (success) {
                    PlayerPrefs.SetInt(PLAYERPREFS_RATE_KEY, PLAYERPREFS_VALUE_TRUE);
                    if (StoreManager.IsInstanceExists) {
                        StoreManager.instance.RequestReview();
                    }
                }
            });
        }

        /// <summary>
        /// Called when the loading screen closes, so SceneLoaded fires after it rather than at the
        /// end of the load.
        /// </summary>
        public void OnLoadingScreenClosed () {
            if (SceneLoaded != null) {
                SceneLoaded();
            }
        }

        /// <summary>
        /// If ads are requested and an interstitial in slot 0 is ready, the scene loads only once
        /// the ad's callback runs, whatever its success value; otherwise the load starts at once.
        /// </summary>
        public void LoadSceneByName (string sceneName, bool showLoading = false, bool showAds = false) {
            if (showAds && AdsManager.IsInstanceExists && AdsManager.instance.IsInterstitialAdReady(0)) {
                AdsManager.instance.ShowInterstitialAd((bool success) => {
                    StartCoroutine(LoadSceneByNameAsync(sceneName, showLoading));
                }, 0);
            } else {
                StartCoroutine(LoadSceneByNameAsync(sceneName, showLoading));
            }
        }

        /// <summary>
        /// Hides the slot-0 native and banner ads before loading. With a loading screen, the load
        /// time is handed to it and SceneLoaded is left to that path; without one, SceneLoaded is
        /// raised here once the new scene is done.
        /// </summary>
        private IEnumerator LoadSceneByNameAsync (string sceneName, bool showLoading) {
            if (AdsManager.IsInstanceExists) {
                AdsManager.instance.HideNativeAd(0);
                AdsManager.instance.HideBannerAd(0);
            }
            if (showLoading && LoadingScreen.IsInstanceExists) {
                LoadingScreen.instance.ShowLoadingScreen(null, string.Empty);
            }
            var asyncLoad = SceneManager.LoadSceneAsync(sceneName);
            var startTime = Time.time;
            // Polls once per frame, and because the manager survives scene changes, the coroutine
            // keeps running through the load.
            while (!asyncLoad.isDone) {
                yield return null;
            }
            if (showLoading && LoadingScreen.IsInstanceExists) {
                LoadingScreen.instance.OnSceneLoaded(Time.time - startTime);
            } else if (SceneLoaded != null) {
                SceneLoaded();
            }

        }

        /// <summary>
        /// Same flow as LoadSceneByName, but it addresses the scene by build index.
        /// </summary>
        public void LoadSceneById (int id, bool showLoading = false, bool showAds = false) {
            if (showAds && AdsManager.IsInstanceExists && AdsManager.instance.IsInterstitialAdReady(0)) {
                AdsManager.instance.ShowInterstitialAd((bool success) => {
                    StartCoroutine(LoadSceneByIdAsync(id, showLoading));
                }, 0);
            } else {
                StartCoroutine(LoadSceneByIdAsync(id, showLoading));
            }
        }

        private IEnumerator LoadSceneByIdAsync (int id, bool showLoading) {
            if (AdsManager.IsInstanceExists) {
                AdsManager.instance.HideNativeAd(0);
                AdsManager.instance.HideBannerAd(0);
            }
            if (showLoading && LoadingScreen.IsInstanceExists) {
                LoadingScreen.instance.ShowLoadingScreen(null, string.Empty);
            }
            var asyncLoad = SceneManager.LoadSceneAsync(id);
            var startTime = Time.time;
            while (!asyncLoad.isDone) {
                yield return null;
            }
            if (showLoading && LoadingScreen.IsInstanceExists) {
                LoadingScreen.instance.OnSceneLoaded(Time.time - startTime);
            } else if (SceneLoaded != null) {
                SceneLoaded();
            }
        }
    }
}
