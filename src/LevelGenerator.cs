/*
 * Builds the castle scene from saved data and spawns weapons and crates into merge slots. Start
 * creates the platform and merge slot models, locks those above the player level and re-creates
 * saved weapons. It then adds crates for time spent offline and starts two endless timers, one for
 * crates and one for gift chests. Gold, crystal and ad purchases, merges and crates all end in
 * SpawnWeaponAt or SpawnCrateAt. Those two record the instance in WeaponsDict and in its slot,
 * then save. Slot highlights and unlocks compare the player level with each slot's static level.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using mobi.garnodor.data;
using mobi.garnodor.screen;
using mobi.garnodor.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace mobi.garnodor
{
    public class LevelGenerator : MonoBehaviour
    {
        public GameObject Crate1Prefab;

        /// <summary>
        /// Used instead of Crate1Prefab when a periodic crate wins the crateUpgradeChance roll.
        /// </summary>
        public GameObject Crate2Prefab;

        /// <summary>
        /// Scratch list reused by FindEmptySlot; it is cleared on each call, so it only holds the
        /// latest call's candidates.
        /// </summary>
        private List<int> emptySlots;

        private GameController gameController;

        private GameDataController gd;

        public GameObject GiftChestPrefab;

        public GameObject MergeSlotPrefab;

        public GameObject PlatformSlotPrefab;

        public Button SpawnButton;

        /// <summary>
        /// Indexed by weapon type id, with the same index SpawnWeaponAt uses for
        /// gd.staticData.weapons, so the two must line up.
        /// </summary>
        public GameObject[] Weapons;

        /// <summary>
        /// Order matters: slot models must exist before weapons are parented to them, and before
        /// offline crates search for empty slots and use a slot's PlacementPosition.
        /// </summary>
        private void Start()
        {
            emptySlots = new List<int>();
            gd = GameDataController.Instance;
            gameController = GetComponent<GameController>();
            InitCastle();
            SpawnOfflineCrates();
            StartCoroutine(SpawnPeriodicCrateRoutine());
            StartCoroutine(SpawnPeriodicGiftChestRoutine());
        }

        /// <summary>
        /// Each loop waits a random time between the configured min and max, then adds a gift chest
        /// if the tutorial has reached EnemyPack; earlier ticks still wait but spawn nothing.
        /// </summary>
        private IEnumerator SpawnPeriodicGiftChestRoutine()
        {
            var miscData = gd.staticData.miscData;
            while (true)
            {
                float delay = Random.Range(miscData.giftChestSpawnTimeMin, miscData.giftChestSpawnTimeMax);
                yield return new WaitForSeconds(delay);
                if (gd.persistentData.persistentPlayerData.tutorialState >= TutorialState.EnemyPack)
                    Instantiate(GiftChestPrefab);
            }
        }

        /// <summary>
        /// Gives one crate per full offlineCrateSpawnPeriod of modified offline time, capped at the
        /// merge slot count, and none before the EnemyPack tutorial step. Example: 650 offline with
        /// a period of 120 gives floor(5.4) = 5; with 4 merge slots, 4. A crate that finds no free
        /// slot is not placed.
        /// </summary>
        private void SpawnOfflineCrates()
        {
            if (gd.persistentData.persistentPlayerData.tutorialState < TutorialState.EnemyPack) return;
            var count = Mathf.FloorToInt((float)(gd.tempData.modifiedOfflineDuration /
                                                 gd.staticData.miscData.offlineCrateSpawnPeriod));
            count = Mathf.Min(count, gd.persistentData.MergeSlots.Count);
            for (var i = 0; i < count; i++) SpawnCrate();
        }

        /// <summary>
        /// Slots are placed before weapons because each weapon is parented under a slot model's
        /// PlacementPosition.
        /// </summary>
        public void InitCastle()
        {
            PlaceSlots();
            PlaceWeapons();

            gameController.UpdateSpawnButton();
        }

        /// <summary>
        /// The first crate comes one full period after Start; the period is read again on each
        /// loop, so a new crateSpawnPeriod applies from the next wait.
        /// </summary>
        private IEnumerator SpawnPeriodicCrateRoutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(
                    gd.staticData.miscData.crateSpawnPeriod);

                if (gd.persistentData.persistentPlayerData.tutorialState >= TutorialState.EnemyPack)
                    SpawnCrate();
            }
        }

        public void SpawnCrate()
        {
            var maxLevel = gd.persistentData.playerData.maxMergeLevel;
            // Crate level is the largest of maxLevel/2-2, 1 and maxLevel-13, minus one to make it
            // a zero-based type index. Example: maxLevel 10 gives max(3,1,-3)-1 = 2; maxLevel 30
            // gives max(13,1,17)-1 = 16. maxLevel/2 is integer division.
            var level = Mathf.Max(Mathf.FloorToInt(maxLevel / 2 - 2), 1, maxLevel - 13) - 1;
            // periodic is passed as true here, so crates from the timer, the offline catch-up and
            // the F key can all roll for the upgraded crate. With no free slot nothing is placed,
            // but the spawn button is still refreshed.
            SpawnWeapon(level, true, true, true);

            var gameController = GameObject.FindGameObjectWithTag("GameController")
                .GetComponent<GameController>();
            gameController.UpdateSpawnButton();
        }

        /// <summary>
        /// Keyboard shortcuts: F spawns a crate, and keypad 1 to 0 spawn types 0 to 9 into a free
        /// slot, shifted by a held modifier. Example: LeftAlt with Keypad3 gives type 2 + 30 = 32.
        /// </summary>
        private void Update()
        {
            // Only the first held modifier counts, checked in the order LeftControl, RightControl,
            // LeftAlt, Space.
            var lvl = 0;
            if (Input.GetKey(KeyCode.LeftControl)) lvl = 10;
            else if (Input.GetKey(KeyCode.RightControl)) lvl = 20;
            else if (Input.GetKey(KeyCode.LeftAlt)) lvl = 30;
            else if (Input.GetKey(KeyCode.Space)) lvl = 40;
            if (Input.GetKeyDown(KeyCode.F)) SpawnCrate();
            // Keypad1 alone passes withCrate true, so it spawns a closed crate of that type rather
            // than an open weapon.
            if (Input.GetKeyDown(KeyCode.Keypad1)) SpawnWeapon(0 + lvl, true, true);
            if (Input.GetKeyDown(KeyCode.Keypad2)) SpawnWeapon(1 + lvl, true);
            if (Input.GetKeyDown(KeyCode.Keypad3)) SpawnWeapon(2 + lvl, true);
            if (Input.GetKeyDown(KeyCode.Keypad4)) SpawnWeapon(3 + lvl, true);
            if (Input.GetKeyDown(KeyCode.Keypad5)) SpawnWeapon(4 + lvl, true);
            if (Input.GetKeyDown(KeyCode.Keypad6)) SpawnWeapon(5 + lvl, true);
            if (Input.GetKeyDown(KeyCode.Keypad7)) SpawnWeapon(6 + lvl, true);
            if (Input.GetKeyDown(KeyCode.Keypad8)) SpawnWeapon(7 + lvl, true);
            if (Input.GetKeyDown(KeyCode.Keypad9)) SpawnWeapon(8 + lvl, true);
            if (Input.GetKeyDown(KeyCode.Keypad0)) SpawnWeapon(9 + lvl, true);
        }

        /// <summary>
        /// Returns silently when gold is short. The price and the bought count are applied only
        /// after a weapon or crate was actually placed.
        /// </summary>
        public void SpawnWeaponWithGold(int typeId, string source)
        {
            var coinValue = gd.GetWeaponInstanceCost(typeId);
            if (gd.persistentData.playerData.playerGold < coinValue) return;
            var state = gd.persistentData.persistentPlayerData.tutorialState;
            AudioController.Instance.Play(SfxType.Purchased);
            // The first two purchase tutorial steps put a type 0 weapon into the fixed slot ids
            // 100 and 101, skipping the free-slot search. The price charged is still that of
            // typeId.
            if (state == TutorialState.PurchaseWeapon1)
                SpawnWeaponAt(100, 0, true);
            else if (state == TutorialState.PurchaseWeapon2)
                SpawnWeaponAt(101, 0, true);
            else if (state == TutorialState.PurchaseFromStore)
            {
                // The tutorial screen advances before the spawn attempt, whatever that attempt
                // returns.
                UiController.Instance.ShowAndAdvanceTutorialScreen();
                if (!SpawnWeapon(typeId, true))
                {
                    ErrorTextController.Instance.ShowError(ScriptLocalization.ErrorNoSpace);
                    return;
                }
            }
            else if (!SpawnWeapon(typeId, true))
            {
                ErrorTextController.Instance.ShowError(ScriptLocalization.ErrorNoSpace);
                return;
            }

            var analyticsData = new Dictionary<string, object>
            {
                ["source"] = source,
                ["purchaseMethod"] = "gold",
                ["weaponLevel"] = typeId + 1
            };
            AnalyticsWrapper.LogEvent("weaponPurchased", analyticsData);

            // Charged only here; every failed spawn path above returns before any gold is taken.
            gd.UpdateGold(-coinValue);
            SaveSpawnedWeapon(typeId);
        }

        /// <summary>
        /// Same flow as the gold purchase but without tutorial branches or error text: with no free
        /// slot it just returns uncharged.
        /// </summary>
        public void SpawnWeaponWithCrystal(int typeId)
        {
            var crystalValue = gd.GetWeaponCrystalCost(typeId);

            if (gd.persistentData.inventoryData.playerCrystal < crystalValue) return;
            if (!SpawnWeapon(typeId, true)) return;

            var analyticsData = new Dictionary<string, object>
            {
                ["purchaseMethod"] = "crystal",
                ["weaponLevel"] = typeId + 1
            };
            AnalyticsWrapper.LogEvent("weaponPurchased", analyticsData);

            gd.UpdateCrystal(-crystalValue);
            SaveSpawnedWeapon(typeId);
        }

        /// <summary>
        /// No cost is checked or taken. It also skips SaveSpawnedWeapon, so boughtCount for this
        /// type stays unchanged and the spawn button is not refreshed here.
        /// </summary>
        public void SpawnWeaponWithAd(int typeId)
        {
            if (!SpawnWeapon(typeId, true)) return;

            var analyticsData = new Dictionary<string, object>
            {
                ["purchaseMethod"] = "ad",
                ["weaponLevel"] = typeId + 1
            };
            AnalyticsWrapper.LogEvent("weaponPurchased", analyticsData);

            gd.Save();
        }

        private void SaveSpawnedWeapon(int typeId)
        {
            // typeId must be a key of WeaponsStoreDict, or the indexer throws before the save.
            gd.persistentData.WeaponsStoreDict[typeId].boughtCount++;
            gd.Save();

            var gameController = GameObject.FindGameObjectWithTag("GameController")
                .GetComponent<GameController>();
            gameController.UpdateSpawnButton();
        }

        // Adds all the initial slots, both merge and platform
        private void PlaceSlots()
        {
            // Both counts come from the last entry of each per-level array, so slots for all
            // levels are built now; the player level only decides which ones start locked.
            var level = gd.persistentData.playerData.playerLevel;
            var nPlatformSlots =
                gd.staticData.miscData.platformSlotPerLevel[gd.staticData.miscData.platformSlotPerLevel.Length - 1];
            var nMergeSlots =
                gd.staticData.miscData.mergeSlotPerLevel[gd.staticData.miscData.mergeSlotPerLevel.Length - 1];

            for (var i = 0; i < nPlatformSlots; i++)
            {
                var slotData = gd.staticData.platformSlots[i];
                // Static posY becomes world z. Platform slots sit at y 0 and merge slots at y -5.
                var p = new Vector3(slotData.posX, 0, slotData.posY);
                var go = Instantiate(PlatformSlotPrefab, p, Quaternion.identity);

                var placementPos = go.transform.Find("PlacementPosition");
                // Each placement point is turned toward (0, 1.5, 30), so anything parented to it
                // faces that point.
                placementPos.LookAt(new Vector3(0, 1.5f, 30));
                go.transform.Find("Highlight").localPosition = new Vector3(
                    slotData.highlightPosX, 2, slotData.highlightPosY);

                // SlotsDict must hold every static instanceId, and PlatformSlots must list at
                // least nPlatformSlots entries in the same order as staticData.platformSlots.
                go.GetComponent<SlotController>().SlotInstanceData = gd.persistentData.SlotsDict[slotData.instanceId];
                go.GetComponent<SlotController>().StaticSlotData = slotData;
                gd.persistentData.PlatformSlots[i].model = go;

                // Slots at or below the player level stay open. Higher ones show their Lock object
                // and lose their collider so raycasts miss them, until UpdateSlots reverses this.
                if (slotData.level <= level) continue;
                var lockObj = go.transform.Find("Lock");
                lockObj.gameObject.SetActive(true);
                go.GetComponent<BoxCollider>().enabled = false;
            }

            for (var i = 0; i < nMergeSlots; i++)
            {
                var data = gd.staticData.mergeSlots[i];
                var p = new Vector3(data.posX, -5, data.posY);
                var go = Instantiate(MergeSlotPrefab, p, Quaternion.identity);

                go.GetComponent<SlotController>().SlotInstanceData = gd.persistentData.SlotsDict[data.instanceId];
                go.GetComponent<SlotController>().StaticSlotData = data;
                gd.persistentData.MergeSlots[i].model = go;

                if (data.level <= level) continue;
                var lockObj = go.transform.Find("Lock");
                lockObj.gameObject.SetActive(true);
                go.GetComponent<BoxCollider>().enabled = false;
            }
        }

        // Adds all initial weapons
        private void PlaceWeapons()
        {
            // Each saved entry is rebuilt with newWeapon false, so its stored id is reused.
            // SpawnWeaponAt also marks it opened, so a crate saved unopened comes back as a weapon
            // of its type.
            foreach (var weaponInstance in gd.persistentData.WeaponsDict)
                SpawnWeaponAt(weaponInstance.Value.slotId, weaponInstance.Value.typeId, false, false,
                    weaponInstance.Value.instanceId);
        }

        // The Unity instance id is only unique within a session: a saved weapon may hold it already.
        private int NewInstanceId(GameObject model)
        {
            // Counts upward from the Unity id until a free key is found. Example: id -1234, with
            // -1234 and -1233 already taken, gives -1232.
            var instanceId = model.GetInstanceID();
            while (gd.persistentData.WeaponsDict.ContainsKey(instanceId))
                instanceId++;
            return instanceId;
        }

        public GameObject SpawnWeaponAt(WeaponInstance instance)
        {
            return SpawnWeaponAt(instance.slotId, instance.typeId, false, false, instance.instanceId);
        }

        /// <summary>
        /// With newWeapon false, instanceId must be a key already in WeaponsDict. New weapons use
        /// a key that WeaponsDict does not hold yet.
        /// </summary>
        public GameObject SpawnWeaponAt(int slotId, int typeId = 0, bool newWeapon = false,
            bool withCrate = false, int instanceId = -1)
        {
            // slotId must be a SlotsDict key whose model was set by PlaceSlots.
            var slot = gd.persistentData.SlotsDict[slotId];

            var weapon = Instantiate(Weapons[typeId],
                slot.model.transform.Find("PlacementPosition"));
            weapon.layer = weapon.transform.parent.gameObject.layer;

            WeaponInstance weaponInstance;
            if (newWeapon)
                weaponInstance = new WeaponInstance
                {
                    instanceId = NewInstanceId(weapon),
                    model = weapon,
                    isCrateOpened = !withCrate,
                    slotId = slotId,
                    typeId = typeId
                };
            else
            {
                weaponInstance = gd.persistentData.WeaponsDict[instanceId];
                weaponInstance.isCrateOpened = true;
                weaponInstance.model = weapon;
            }

            var weaponController = weapon.GetComponent<WeaponController>();
            var weaponStaticData = gd.staticData.weapons[typeId];

            weaponController.UpdateData(weaponInstance, weaponStaticData,
                slot.model.transform.Find("PlacementPosition").position);
            // Added only for new weapons, and only after UpdateData. An existing id is already a
            // key, and Dictionary.Add would throw on the duplicate.
            if (newWeapon)
                gd.persistentData.WeaponsDict.Add(weaponInstance.instanceId, weaponInstance);

            weapon.name = "WeaponInSlot";
            // Zero local y keeps the weapon on the placement point. Scale is set to 1 here, then
            // the spawn animation drops it to 0 and grows it back.
            weapon.transform.localPosition =
                new Vector3(weapon.transform.localPosition.x, 0, weapon.transform.localPosition.z);
            weapon.transform.localScale = Vector3.one;

            gd.persistentData.SlotsDict[slotId].AssignToSlot(weaponInstance.instanceId);
            gd.Save();
            StartCoroutine(AnimateWeaponSpawnRoutine(weapon));

            return weapon;
        }

        /// <summary>
        /// Grows the object from 0 to full size at 5 per second, about 0.2 s, and clamps the last
        /// step to exactly 1. Example: at 60 fps each frame adds about 0.083.
        /// </summary>
        private IEnumerator AnimateWeaponSpawnRoutine(GameObject go)
        {
            go.transform.localScale = Vector3.zero;
            var targetScale = 1f;
            var curScale = 0f;

            while (curScale < targetScale)
            {
                curScale += 5f * Time.deltaTime;
                if (curScale > targetScale) curScale = targetScale;
                go.transform.localScale = new Vector3(curScale, curScale, curScale);
                yield return null;
            }
        }

        public GameObject MergeWeapons(int slotId, int typeId)
        {
            // The slot is not checked for emptiness here; the caller picks it.
            return SpawnWeaponAt(slotId, typeId, true);
        }

        /// <summary>
        /// Returns false only when FindEmptySlot finds no open, unlocked merge slot or its search
        /// throws. Otherwise it places a crate or a weapon there and returns true.
        /// </summary>
        private bool SpawnWeapon(int typeId = 0, bool newWeapon = false, bool withCrate = false,
            bool periodic = false)
        {
            var empty = FindEmptySlot();
            if (empty != -1)
            {
                if (withCrate)
                {
                    SpawnCrateAt(empty, typeId, periodic);
                    AudioController.Instance.Play(SfxType.CrateSpawn);
                }
                else
                {
                    SpawnWeaponAt(empty, typeId, newWeapon);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A crate is stored in WeaponsDict like a weapon, with isCrateOpened false and the typeId
        /// it will hold. Its CrateController gets the same instance.
        /// </summary>
        private void SpawnCrateAt(int slotIndex, int typeId, bool periodic = false)
        {
            var slot = gd.persistentData.SlotsDict[slotIndex];
            // Only periodic crates can be upgraded. Example: with crateUpgradeChance 0.1, about
            // one in ten uses Crate2Prefab.
            var isUpgradedCrate = periodic &&
                                  Random.value < GameDataController.Instance.staticData.miscData.crateUpgradeChance;

            //the first merge must be with prefab1, so that the tutorial doesn't break.
            if (gd.persistentData.persistentPlayerData.tutorialState == TutorialState.Placement2)
                isUpgradedCrate = false;

            var crate = Instantiate(isUpgradedCrate ? Crate2Prefab : Crate1Prefab,
                slot.model.transform.Find("PlacementPosition"));
            crate.layer = crate.transform.parent.gameObject.layer;

            var crateInstance = new WeaponInstance
            {
                instanceId = NewInstanceId(crate),
                isCrateOpened = false,
                slotId = slotIndex,
                typeId = typeId
            };

            crate.GetComponent<CrateController>().Instance = crateInstance;
            crate.GetComponent<CrateController>().IsUpgradedCrate = isUpgradedCrate;

            // The indexer overwrites an existing key instead of throwing, and NewInstanceId has
            // already chosen a key that is not in use.
            gd.persistentData.WeaponsDict[crateInstance.instanceId] = crateInstance;

            gd.persistentData.SlotsDict[slotIndex].AssignToSlot(crateInstance.instanceId);
            gd.Save();
        }

        /// <summary>
        /// Picks a random merge slot that is both empty and unlocked at the player level. Returns
        /// -1 when there is none, or when any lookup in the search throws.
        /// </summary>
        public int FindEmptySlot()
        {
            try
            {
                var mergeSlots = gd.persistentData.MergeSlots;
                emptySlots.Clear();
                var level = gd.persistentData.playerData.playerLevel;
                foreach (var slot in mergeSlots)
                {
                    var data = gd.staticData.GetMergeSlotDataById(slot.instanceId);
                    if (slot.IsEmpty() && data.level <= level) emptySlots.Add(slot.instanceId);
                }

                if (emptySlots.Count == 0) return -1;
                // The integer Random.Range excludes its upper bound, so the index runs from 0 to
                // Count - 1.
                return emptySlots[Random.Range(0, emptySlots.Count)];
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Unlocks only slots whose static level equals the current player level, undoing
        /// PlaceSlots' lock. Because only an exact match counts, it relies on being run once per
        /// level step, as LevelUp does.
        /// </summary>
        public void UpdateSlots()
        {
            var level = gd.persistentData.playerData.playerLevel;
            var nPlatformSlots =
                gd.staticData.miscData.platformSlotPerLevel[gd.staticData.miscData.platformSlotPerLevel.Length - 1];
            var nMergeSlots =
                gd.staticData.miscData.mergeSlotPerLevel[gd.staticData.miscData.mergeSlotPerLevel.Length - 1];
            var areNewSlotsAdded = false;

            for (var i = 0; i < nPlatformSlots; i++)
            {
                if (gd.staticData.platformSlots[i].level != level) continue;
                areNewSlotsAdded = true;
                var lockObj = gd.persistentData.PlatformSlots[i].model.transform.Find("Lock");
                lockObj.gameObject.SetActive(false);
                gd.persistentData.PlatformSlots[i].model.GetComponent<BoxCollider>().enabled = true;
            }

            for (var i = 0; i < nMergeSlots; i++)
            {
                if (gd.staticData.mergeSlots[i].level != level) continue;
                areNewSlotsAdded = true;
                var lockObj = gd.persistentData.MergeSlots[i].model.transform.Find("Lock");
                lockObj.gameObject.SetActive(false);
                gd.persistentData.MergeSlots[i].model.GetComponent<BoxCollider>().enabled = true;
            }

            if (areNewSlotsAdded)
                gd.Save();
        }

        /// <summary>
        /// A slot's Highlight shows once the player level reaches the slot's level, whether or not
        /// it holds a weapon; ClearSlotHighlights hides them all again.
        /// </summary>
        public void HighlightAvailableSlots()
        {
            foreach (var slot in gd.persistentData.PlatformSlots)
            {
                var isAvailable = IsPlatformSlotAvailable(slot.instanceId);
                slot.model.transform.Find("Highlight").gameObject.SetActive(isAvailable);
            }

            foreach (var slot in gd.persistentData.MergeSlots)
            {
                var isAvailable = IsMergeSlotAvailable(slot.instanceId);
                slot.model.transform.Find("Highlight").gameObject.SetActive(isAvailable);
            }
        }

        public void ClearSlotHighlights()
        {
            foreach (var slot in gd.persistentData.PlatformSlots)
                slot.model.transform.Find("Highlight").gameObject.SetActive(false);

            foreach (var slot in gd.persistentData.MergeSlots)
                slot.model.transform.Find("Highlight").gameObject.SetActive(false);
        }

        private bool IsPlatformSlotAvailable(int instanceId)
        {
            var data = gd.staticData.GetPlatformSlotDataById(instanceId);
            return gd.persistentData.playerData.playerLevel >= data.level;
        }

        private bool IsMergeSlotAvailable(int instanceId)
        {
            var data = gd.staticData.GetMergeSlotDataById(instanceId);
            return gd.persistentData.playerData.playerLevel >= data.level;
        }
    }
}
