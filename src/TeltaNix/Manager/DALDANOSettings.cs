/*
 * Inspector-editable asset, created from the TeltaNix/Settings menu, that holds feature switches
 * and tuning numbers; DALDANOManager reads diffuseHost, enableDiffuse and enableRate from it.
 */
using UnityEngine;

namespace TeltaNix.Manager {

    [CreateAssetMenu(menuName = "TeltaNix/Settings")]
    public class DALDANOSettings : ScriptableObject {
        
        public bool showAnnounce = false;
        public string facebookGiftUrl;
        public string giftCode;
        public int giftCoins = 0;

        [Header("Diffuse")]
        public string marketUrl;
        /// <summary>
        /// Defaults to DALDANOManager.HOST; PrepareDiffuse appends "android/" and the config name
        /// to it.
        /// </summary>
        public string diffuseHost = DALDANOManager.HOST;

        [Header("Switchers")]
        public string SERVICE_UNAVAILABLE = "SERVICE_UNAVAILABLE";
        public bool enableDiffuse = true;
        public bool enableRate = true;
        public int requestRatingStage = 5;
        public bool enableLeaderboard = true;
        public bool enableAchievement = true;
        public bool enableIAP = true;

        [Header("Gift")]
        public int notifyStage = 1;

        [Header("Ads Rate")]
        public int adsStartStage = 3;
        public int adsSpawnRate = 5;

    }

}
