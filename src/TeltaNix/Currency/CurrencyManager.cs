/*
 * A single currency keeper, kept across scene loads. Its balances are user prefs in
 * PlayerDataManager under CURRENCY_ plus an index, and Consume spends from one balance and writes
 * the save at once.
 */
using UnityEngine;
using TeltaNix.Utils;
using TeltaNix.GameSave;

namespace TeltaNix.Currency
{
    public class CurrencyManager : Singleton<CurrencyManager>
    {
        private const string CURRENCY_PREFIX = "CURRENCY_";

        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Index 1 reads CURRENCY_1, and a balance never set is created at 0. With a balance of 50
        /// and an amount of 100 it returns false and changes nothing; with 150, the balance becomes
        /// 50 and is saved.
        /// </summary>
        public bool Consume(int amount, int index)
        {
            UserPref balance = PlayerDataManager.instance.GetUserPref(CURRENCY_PREFIX + index);
            if (balance.value < amount)
            {
                return false;
            }

            balance.value -= amount;
            PlayerDataManager.instance.SaveData();
            return true;
        }
    }
}
