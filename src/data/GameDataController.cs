/*
 * Loads the game's static tuning data and the saved player state, keeps both on one static
 * Instance, and holds the formulas for weapon cost, damage, enemy health and gold. Awake sets
 * Instance, reads the static JSON, then loads or creates the saved state, fills in missing slots
 * and store entries, and recomputes the prestige damage multiplier. When the app resumes from
 * pause, it simulates offline fighting to grant gold and advance enemy progress, then raises
 * GameResume. Every method reads through Instance, so Awake must run before any other caller uses
 * it. Save writes the whole persistent state back to disk.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.Networking;
using mobi.garnodor.util;

namespace mobi.garnodor.data
{
    public class GameDataController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; every method here reaches its data through it rather than through this.
        /// </summary>
        public static GameDataController Instance;

        [HideInInspector] public PersistentData persistentData;
        [HideInInspector] public StaticData staticData;

        /// <summary>
        /// Rebuilt in each Awake and not written by Save; CalculateIdleStateChanges stores its
        /// offline results here.
        /// </summary>
        [HideInInspector] public TempData tempData;

        void Awake()
        {
            // Instance must be set first, because every step below reads and writes through it.
            Instance = this;
            Instance.tempData = new TempData();
            SetPlayerPrefs();
            // Static data loads before saved data because InitData and the prestige multiplier
            // read both.
            LoadStaticData();
            LoadPersistentData();

            InitData();
            CalculateWeaponDamageMultiplierForPrestige();
        }

        /// <summary>
        /// Unity passes true when the app goes to the background and false when it returns; only
        /// the return is handled.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus == false)
            {
                // An ad that paused the app grants no offline gold: earnings are zeroed instead of
                // simulated, and the flag is cleared for the next pause.
                if (Instance.tempData.pausedByAd == false)
                    CalculateIdleStateChanges();
                else
                    Instance.tempData.offlineEarnings = 0;
                Instance.tempData.pausedByAd = false;
                // The active-time mark restarts here, after the idle time was read from it.
                Instance.persistentData.playerData.lastActiveTime = DateTime.Now;
                EventManager.TriggerEvent(EventName.GameResume);
            }
        }

        void SetPlayerPrefs()
        {
            // A default is written only when its key is missing, so a setting the player changed
            // survives restarts.
            if (!PlayerPrefs.HasKey("sound_enabled"))
            {
                PlayerPrefs.SetInt("sound_enabled", 1);
            }

            if (!PlayerPrefs.HasKey("music_enabled"))
            {
                PlayerPrefs.SetInt("music_enabled", 1);
            }
        }

        public void InitData()
        {
            // Order matters: the slot lists must be filled before SlotsDict is built from them.
            InitSlots();
            InitSlotsDict();
            InitWeaponsStoreDict();
        }

        private void InitSlots()
        {
            // Init Slots if it is not loaded
            if (Instance.persistentData.MergeSlots.Count <= 0)
            {
                // Each static slot becomes an empty saved slot with the same instanceId; -1 is the
                // empty marker that SlotInstance.IsEmpty checks.
                foreach (SlotData slotData in Instance.staticData.mergeSlots)
                {
                    Instance.persistentData.MergeSlots.Add(new SlotInstance()
                    {
                        instanceId = slotData.instanceId,
                        weaponInstanceId = -1
                    });
                }
            }

            // Platform slots are filled separately, so a save that has merge slots but no platform
            // slots still gets them.
            if (Instance.persistentData.PlatformSlots.Count <= 0)
            {
                foreach (SlotData slotData in Instance.staticData.platformSlots)
                {
                    Instance.persistentData.PlatformSlots.Add(new SlotInstance()
                    {
                        instanceId = slotData.instanceId,
                        weaponInstanceId = -1
                    });
                }
            }

            // Saved at once, so newly created slots reach disk even if nothing else changes.
            Save();
        }

        private void InitWeaponsStoreDict()
        {
            // Adds a zero-count entry for each static weapon type the save lacks and keeps
            // existing counts, so GetWeaponInstanceCost can index WeaponsStoreDict by any static
            // typeId.
            foreach (WeaponData weaponData in Instance.staticData.weapons)
            {
                if (!Instance.persistentData.WeaponsStoreDict.ContainsKey(weaponData.typeId))
                {
                    Instance.persistentData.WeaponsStoreDict.Add(weaponData.typeId, new WeaponStoreInstance()
                    {
                        typeId = weaponData.typeId,
                        boughtCount = 0
                    });
                }
            }
        }

        private void InitSlotsDict()
        {
            // SlotsDict is rebuilt from both lists on every start; Add throws if a merge slot and
            // a platform slot share an instanceId.
            Instance.persistentData.SlotsDict = new Dictionary<int, SlotInstance>();
            foreach (var slotData in Instance.persistentData.MergeSlots)
            {
                Instance.persistentData.SlotsDict.Add(slotData.instanceId, slotData);
            }

            foreach (var slotData in Instance.persistentData.PlatformSlots)
            {
                Instance.persistentData.SlotsDict.Add(slotData.instanceId, slotData);
            }

            //Delete weapon duplicates in merge zone
            foreach (var keyValuePair in Instance.persistentData.SlotsDict)
            {
                int weaponInstanceId = keyValuePair.Value.weaponInstanceId;
                // Iterates over a copy because removing from WeaponsDict while enumerating it
                // would throw. Any weapon that points at this slot but is not the slot's own
                // weapon is dropped, and for an empty slot (-1) every weapon pointing at it goes.
                // Example: slot 5 holds weapon 12, and weapons 12 and 30 both have slotId 5, so
                // weapon 30 is removed.
                foreach (var weaponIdInstance in new List<KeyValuePair<int, WeaponInstance>>(Instance.persistentData.WeaponsDict))
                {
                    if (weaponIdInstance.Value.slotId == keyValuePair.Value.instanceId &&
                        weaponInstanceId != weaponIdInstance.Value.instanceId)
                    {
                        Debug.LogWarning("Duplicate weapon removed from slot!");
                        Instance.persistentData.WeaponsDict.Remove(weaponIdInstance.Key);
                    }
                }
            }
        }

        void LoadPersistentData()
        {
            // The file is read with BinaryFormatter, the same format Save writes, whatever its
            // extension.
            string path = Application.persistentDataPath + "/gameData.json";
            if (File.Exists(path))
            {
                BinaryFormatter bf = new BinaryFormatter();
                using FileStream stream = File.Open(path, FileMode.Open);
                Instance.persistentData = (PersistentData) bf.Deserialize(stream);
                stream.Close();
            }
            else
            {
                // A fresh save gets empty collections here because the PersistentData constructor
                // does not create them; SlotsDict stays null until InitSlotsDict runs.
                PersistentData persistentData = new PersistentData()
                {
                    MergeSlots = new List<SlotInstance>(),
                    PlatformSlots = new List<SlotInstance>(),
                    WeaponsDict = new Dictionary<int, WeaponInstance>(),
                    WeaponsStoreDict = new Dictionary<int, WeaponStoreInstance>(),
                    notificationData = new NotificationData()
                };
                Instance.persistentData = persistentData;
            }
        }

        void LoadStaticData()
        {
            // Reads the TextAsset named data from a Resources folder and maps it onto StaticData
            // with JsonUtility.
            string dataString = Resources.Load<TextAsset>("data").text;
            Instance.staticData = JsonUtility.FromJson<StaticData>(dataString);
        }

        private void CalculateIdleStateChanges()
        {
            // These are the idle seconds since the last active mark. The whole idle span is taken
            // off the speed boost, which never drops below zero.
            var totalIdleDuration = (float) (DateTime.Now - Instance.persistentData.playerData.lastActiveTime).TotalSeconds;
            Instance.persistentData.playerData.speedBoostDuration =
                Mathf.Max(0, Instance.persistentData.playerData.speedBoostDuration - totalIdleDuration);
            // Only a tenth of the idle time is simulated: an hour away (3600 s) gives 360 s of
            // fighting.
            float remainingIdleDuration = totalIdleDuration / 10;
            Instance.tempData.offlineDuration = totalIdleDuration;
            Instance.tempData.modifiedOfflineDuration = remainingIdleDuration;
            var calculateFurtherBossFight = true;
            var enemyLevel = Instance.persistentData.enemyData.enemyLevel;
            var enemySubLevel = Instance.persistentData.enemyData.enemySubLevel;
            var packCount = Instance.staticData.enemyData.packCount;
            var timeToBeatBoss = Instance.staticData.enemyData.timeToBeatBoss;
            var weaponDps = GetTotalWeaponDps();
            double collectedGold = 0d;
            // Gold is capped at 20 boss kills at the current level, however long the player was
            // away.
            var cumulativeGoldLimit = CalculateEnemyGold(Instance.persistentData.enemyData.enemyLevel, Instance.staticData.enemyData.packCount) * 20d;
            var passedLevelCount = 0;
            float killTime = 1f;
            // Each pass kills one enemy. The loop stops when simulated time runs out, when no
            // weapon is on the platform, or when the cap is reached.
            while (remainingIdleDuration > 0 && weaponDps > 0 && collectedGold < cumulativeGoldLimit)
            {
                bool isBossLevel = enemySubLevel == packCount;
                // Kill time is enemy health divided by platform DPS, with a floor of one second;
                // for example, 550 health at 1000 DPS counts as 1 s.
                killTime = Mathf.Max((float) (CalculateEnemyHealth(enemyLevel, enemySubLevel) / weaponDps), 1f);
                // Gold is taken for the enemy being killed, before the sub-level moves on.
                var killedEnemyGold = CalculateEnemyGold(enemyLevel, enemySubLevel);
                // A boss that takes longer than timeToBeatBoss stops progress for the rest of the
                // loop. The flag never turns true again, so later passes keep killing this same
                // enemy for its gold.
                if (isBossLevel && killTime > timeToBeatBoss)
                {
                    calculateFurtherBossFight = false;
                }

                //Update level if necessary
                if (calculateFurtherBossFight)
                    enemySubLevel++;

                // After the last sub-level (the boss at packCount), the level rises and the
                // sub-level restarts at 1.
                if (enemySubLevel > packCount)
                {
                    if (calculateFurtherBossFight)
                    {
                        enemyLevel += 1;
                        enemySubLevel = 1;
                    }
                }

                remainingIdleDuration -= killTime;
                // A kill that runs past the remaining time gives no gold.
                if (remainingIdleDuration > 0)
                {
                    collectedGold += killedEnemyGold;
                }

                // The last kill may overshoot the cap, so gold is clamped to it.
                if (cumulativeGoldLimit < collectedGold)
                {
                    collectedGold = cumulativeGoldLimit;
                }

                passedLevelCount++;
            }

            // Time left over when the loop stops early, for example at the gold cap, becomes extra
            // passed kills at the last kill time; 30 s left with 2 s kills adds 15.
            passedLevelCount += Mathf.FloorToInt(remainingIdleDuration / killTime);

            Instance.tempData.offlineEarnings = collectedGold;
            // Enemy progress and the passed count are kept only when some gold was earned;
            // offlineEarnings is written either way.
            if (collectedGold > 0)
            {
                Instance.tempData.passedLevelCount = passedLevelCount;
                Instance.persistentData.enemyData.enemyLevel = enemyLevel;
                Instance.persistentData.enemyData.enemySubLevel = enemySubLevel;
            }

            Debug.Log("Offline Earnings: " + collectedGold + " EnemyLevel: " + enemyLevel + " EnemySubLevel: " + enemySubLevel);

            if (collectedGold > 0 && Instance.persistentData.persistentPlayerData.tutorialState >= TutorialState.Welcome3)
            {
                // Invoke calls the method by name after one second, so renaming ShowWelcomeScreen
                // breaks this call without a compile error.
                Invoke("ShowWelcomeScreen", 1.0f);
            }
        }

        void ShowWelcomeScreen()
        {
            UiController.Instance.ShowWelcomeScreen();
        }

        /// <summary>
        /// Runs the same kill loop with no time budget and no one-second floor. It sums kill times
        /// until the gold cap is reached and returns the sum, or 0 when no weapon is on the
        /// platform. The sum is in the units of remainingIdleDuration above, which is a tenth of
        /// real idle seconds.
        /// </summary>
        public float CalculateTimeForOfflineEarningLimit()
        {
            var cumulativeGoldLimit = CalculateEnemyGold(Instance.persistentData.enemyData.enemyLevel, Instance.staticData.enemyData.packCount) * 20d;
            var calculateFurtherBossFight = true;
            var enemyLevel = Instance.persistentData.enemyData.enemyLevel;
            var enemySubLevel = Instance.persistentData.enemyData.enemySubLevel;
            var packCount = Instance.staticData.enemyData.packCount;
            var timeToBeatBoss = Instance.staticData.enemyData.timeToBeatBoss;
            var weaponDps = GetTotalWeaponDps();
            double collectedGold = 0d;

            var totalTime = 0f;
            while (collectedGold < cumulativeGoldLimit && weaponDps > 0)
            {
                bool isBossLevel = enemySubLevel == packCount;
                var killTime = (float) (CalculateEnemyHealth(enemyLevel, enemySubLevel) / weaponDps);
                var killedEnemyGold = CalculateEnemyGold(enemyLevel, enemySubLevel);
                if (isBossLevel && killTime > timeToBeatBoss)
                {
                    calculateFurtherBossFight = false;
                }

                //Update level if necessary
                if (calculateFurtherBossFight)
                    enemySubLevel++;

                if (enemySubLevel > packCount)
                {
                    if (calculateFurtherBossFight)
                    {
                        enemyLevel += 1;
                        enemySubLevel = 1;
                    }
                }

                totalTime += killTime;
                collectedGold += killedEnemyGold;
            }

            return totalTime;
        }

        public void Save()
        {
            BinaryFormatter bf = new BinaryFormatter();
            // Writes the whole persistent state with BinaryFormatter to the path that
            // LoadPersistentData reads.
            FileStream stream = File.Open(Application.persistentDataPath + "/gameData.json", FileMode.OpenOrCreate);
            bf.Serialize(stream, Instance.persistentData);
            stream.Close();
        }

        /// <summary>
        /// Sums DPS over platform weapons only. GetWeaponDamage already multiplies by rateOfFire,
        /// so dividing by it leaves baseWeaponDps × baseWeaponModifier^typeId ×
        /// weaponsDamageMultiplier per weapon. An active speed boost halves the divisor, which
        /// doubles that value.
        /// </summary>
        public float GetTotalWeaponDps()
        {
            float dps = 0;
            foreach (var weaponInstance in Instance.persistentData.WeaponsDict)
            {
                if (weaponInstance.Value.IsOnPlatform())
                {
                    WeaponData weaponData = Instance.staticData.GetWeaponDataByTypeId(weaponInstance.Value.typeId);
                    var speedMultiplier = Instance.persistentData.playerData.speedBoostDuration > 0 ? 0.5f : 1f;
                    dps += (float) (GetWeaponDamage(weaponInstance.Value.typeId) / (weaponData.rateOfFire * speedMultiplier));
                }
            }

            return dps;
        }

        /// <summary>
        /// Returns the weapon in the first occupied merge slot in list order, or null when every
        /// merge slot is empty; the slot's weapon id must exist in WeaponsDict.
        /// </summary>
        public WeaponInstance GetFirstWeapon()
        {
            foreach (SlotInstance slotInstance in Instance.persistentData.MergeSlots)
            {
                if (slotInstance.weaponInstanceId != -1)
                {
                    return Instance.persistentData.WeaponsDict[slotInstance.weaponInstanceId];
                }
            }

            return null;
        }

        /// <summary>
        /// Lists the static levels of weapons off the platform when isMergeArea is true and on it
        /// when false, each followed by a comma, e.g. "1, 3, ".
        /// </summary>
        public string GetWeaponLevels(bool isMergeArea)
        {
            string str = "";
            foreach (var weaponInstance in Instance.persistentData.WeaponsDict)
            {
                if (isMergeArea != weaponInstance.Value.IsOnPlatform())
                {
                    WeaponData weaponData = Instance.staticData.GetWeaponDataByTypeId(weaponInstance.Value.typeId);
                    str += weaponData.level + ", ";
                }
            }

            return str;
        }


        /// <summary>
        /// The price grows by weaponCostModifier for each copy of this type already bought; with
        /// none bought it equals the base cost.
        /// </summary>
        public double GetWeaponInstanceCost(int typeId)
        {
            return GetWeaponBaseCost(typeId) * Mathf.Pow(Instance.staticData.miscData.weaponCostModifier, Instance.persistentData.WeaponsStoreDict[typeId].boughtCount);
        }

        /// <summary>
        /// The base price grows by baseWeaponCostModifier per typeId, so typeId 0 costs exactly
        /// baseWeaponCost.
        /// </summary>
        public double GetWeaponBaseCost(int typeId)
        {
            var parameters = Instance.staticData.miscData;
            return parameters.baseWeaponCost * Mathf.Pow(parameters.baseWeaponCostModifier, typeId);
        }

        /// <summary>
        /// Indexes the static weapons array by typeId, so it relies on each array position matching
        /// its weapon's typeId.
        /// </summary>
        public double GetWeaponDamage(int typeId)
        {
            var parameters = Instance.staticData.miscData;
            return parameters.baseWeaponDps * Mathf.Pow(parameters.baseWeaponModifier, typeId) * Instance.persistentData.playerData.weaponsDamageMultiplier *
                   Instance.staticData.weapons[typeId].rateOfFire;
        }

        public int GetWeaponCrystalCost(int typeId)
        {
            return 5;
        }

        public float GetPlayerDamage()
        {
            return GetTotalWeaponDps() * Instance.staticData.playerData.damageModifier + Instance.staticData.playerData.baseWeaponDamage;
        }

        public double CalculateEnemyHealthByCurrentLevel()
        {
            var enemyData = Instance.persistentData.enemyData;
            return CalculateEnemyHealth(enemyData.enemyLevel, enemyData.enemySubLevel);
        }

        /// <summary>
        /// Passes packCount as the sub-level so the boss coefficient applies at the current level.
        /// </summary>
        public double CalculateBossHealth()
        {
            var enemyData = Instance.persistentData.enemyData;
            var staticDataEnemyData = Instance.staticData.enemyData;
            return CalculateEnemyHealth(enemyData.enemyLevel, staticDataEnemyData.packCount);
        }

        /// <summary>
        /// The boss is the sub-level equal to packCount and is scaled by bossCoef. Levels 1 to 5
        /// grow linearly, e.g. level 1 gives 550 and level 5 gives 950 before bossCoef; from level
        /// 6 the other formula takes over.
        /// </summary>
        private double CalculateEnemyHealth(int level, int subLevel)
        {
            var staticDataEnemyData = Instance.staticData.enemyData;
            float bossCoef = subLevel == staticDataEnemyData.packCount ? staticDataEnemyData.bossCoef : 1f;
            double health;
            if (level < 6)
            {
                health = (450 + 100 * level) * bossCoef;
            }
            else
            {
                health = (500000f * Mathf.Pow(1.083f, level - 1) + 0.3f * Mathf.Pow(level, 3f) - 499000f) / 15 * bossCoef;    
            }
            
            return health;
        }

        public double CalculateEnemyGold(int level, int subLevel)
        {
            // The A/B group for rewardFormula picks one of two tunings. At level 1, group 0 gives
            // 1500 per enemy and 11250 for the boss, and any other group gives 390 and 17940.
            bool hasRewardFormula = Garnodor.Analytics.GetGroupForABTest("rewardFormula") != 0;

            var staticDataEnemyData = Instance.staticData.enemyData;
            bool isBossLevel = subLevel == staticDataEnemyData.packCount;

            var defaultCoef = hasRewardFormula ? 1300f : 1500f;
            var coef = defaultCoef * Mathf.Pow(1.072f, level - 1);
            return isBossLevel ? (hasRewardFormula ? 13.8f : 7.5f) * coef : (hasRewardFormula ? 0.3f : 1f) * coef;
        }

        public void AddGoldWithMultiplier(int multiplier)
        {
            // Grants the current level's boss gold times multiplier, whatever the current
            // sub-level.
            var goldEarned = CalculateEnemyGold(Instance.persistentData.enemyData.enemyLevel, Instance.staticData.enemyData.packCount);
            UpdateGold(goldEarned * multiplier);
        }

        public void UpdateGold(double gold)
        {
            // Negative values spend gold. The spawn button refresh and GoldChanged both come after
            // the change, so listeners read the new total.
            Instance.persistentData.playerData.playerGold += gold;
            GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().UpdateSpawnButton();
            EventManager.TriggerEvent(EventName.GoldChanged);
        }

        public void UpdateCrystal(int crystal)
        {
            Instance.persistentData.inventoryData.playerCrystal += crystal;
            EventManager.TriggerEvent(EventName.CrystalChanged);
        }

        public void UpdateMaxMergeLevel(int mergeLevel)
        {
            // The per-prestige maximum is overwritten as given, while the lifetime maximum is
            // changed only when the new value is higher.
            Instance.persistentData.playerData.maxMergeLevel = mergeLevel;
            if (Instance.persistentData.persistentPlayerData.lifetimeMaxWeaponLevel < mergeLevel)
            {
                Instance.persistentData.persistentPlayerData.lifetimeMaxWeaponLevel = mergeLevel;
            }
        }

        public void CalculateWeaponDamageMultiplierForPrestige()
        {
            // Resets to 1 and then multiplies in one factor per prestige, so repeated calls do not
            // compound. Past the array's end the last factor repeats: with factors [1.5, 2, 3] and
            // 5 prestiges the result is 1.5 × 2 × 3 × 3 × 3 = 81, and with 0 prestiges it stays 1.
            Instance.persistentData.playerData.weaponsDamageMultiplier = 1;
            var multiplierIndex = Mathf.Min(Instance.persistentData.persistentPlayerData.prestigeCount - 1, Instance.staticData.playerData.weaponsDamageMultiplierPerPrestige.Length - 1);
            for (int i = 0; i < Instance.persistentData.persistentPlayerData.prestigeCount; i++)
            {
                Instance.persistentData.playerData.weaponsDamageMultiplier *= Instance.staticData.playerData.weaponsDamageMultiplierPerPrestige[Mathf.Min(i, multiplierIndex)];
            }
        }

        public float CalculatePrestigeBonusPercentage()
        {
            // Returns the factor that one more prestige would add in the loop above, as a rounded
            // percent: with factors [1.5, 2, 3] and 0 prestiges it gives 50.
            var multiplierIndex = Mathf.Min(Instance.persistentData.persistentPlayerData.prestigeCount, Instance.staticData.playerData.weaponsDamageMultiplierPerPrestige.Length - 1);
            return Mathf.Round((Instance.staticData.playerData.weaponsDamageMultiplierPerPrestige[multiplierIndex] - 1f) * 100);
        }
    }
}
