/*
 * Manages the modal screens that are children of this object. Callers request a screen with
 * ShowScreen, which only queues it on a stack. Update shows the most recently queued screen once
 * no screen or only the tutorial is open, hiding the others and enabling a blocker. The tutorial
 * paths bypass the queue and show a screen at once. A coroutine also watches a game-data flag and
 * queues the rating screen eight seconds after it is set.
 */
using System.Collections;
using System.Collections.Generic;
using mobi.garnodor.data;
using mobi.garnodor.screen;
using mobi.garnodor.ui;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace mobi.garnodor
{
    public class UiController : MonoBehaviour
    {
        public static UiController Instance;

        public GameObject Blocker;
        private LevelGenerator levelGenerator;
        public WeaponStoreScreenController WeaponStoreScreen;

        /// <summary>
        /// Pending screens, shown newest first: if A then B are queued, B appears before A.
        /// </summary>
        private Stack<BaseScreenController> screenStack;

        /// <summary>
        /// Null means no screen is open; the tutorial screen counts as replaceable.
        /// </summary>
        private BaseScreenController currentScreen;

        private void Awake()
        {
            Instance = this;
            // Created in Awake so ShowScreen calls from other objects' Start methods find it.
            screenStack = new Stack<BaseScreenController>();
        }

        private void Start()
        {
            levelGenerator = GameObject.FindGameObjectWithTag("GameController").GetComponent<LevelGenerator>();
            WeaponStoreScreen.UpdateWithWeaponStoreItems();

            StartCoroutine(CheckRateScreenRoutine());
        }

        private IEnumerator CheckRateScreenRoutine()
        {
            while (true)
            {
                if (GameDataController.Instance.tempData.showRateScreen)
                {
                    // The flag is cleared before the wait, so the rating screen is queued once per
                    // request.
                    GameDataController.Instance.tempData.showRateScreen = false;
                    yield return new WaitForSeconds(8);
                    ShowScreen<RateGameScreenController>();
                }
                yield return new WaitForSeconds(1);
            }
        }

        private void Update()
        {
            // A queued screen may replace an open tutorial, but not any other open screen.
            if (currentScreen == null || currentScreen.GetType() == typeof(TutorialScreenController))
            {
                if (screenStack.Count > 0)
                {
                    var screen = screenStack.Pop();
                    ShowScreenInternal(screen);
                }
            }
        }

        #region Actions

        public void OnSpawnWeaponButtonClicked()
        {
            // Spawns five levels below the best merge, never below 0: maxMergeLevel 8 gives index
            // 3, and 4 gives 0.
            int index = Mathf.Max(0, GameDataController.Instance.persistentData.playerData.maxMergeLevel - 5);
            levelGenerator.SpawnWeaponWithGold(index, "mainScreen");
        }

        public void OnSettingsButtonClicked()
        {
            ShowScreen<SettingsScreenController>();
        }

        public void OnDailySpinButtonClicked()
        {
            ShowScreen<DailySpinScreenController>();
        }

        public void OnPlayerAvatarClicked()
        {
            ShowScreen<CharacterScreenController>();
        }

        public void OnSpeedBoostButtonClicked()
        {
            ShowScreen<SpeedBoostScreenController>();
        }


        public void OnWeaponStoreButtonClicked()
        {
            ShowScreen<WeaponStoreScreenController>();
        }

        public void ShowWelcomeScreen()
        {
            ShowScreen<WelcomeScreenController>();
        }

        public void ShowFreeUpgradeScreen(int extraLevelReward, CrateController crate)
        {
            // The controller returned is still hidden and only queued; its fields are set now and
            // it appears on a later frame.
            var controller = ShowScreen<FreeUpgradeScreenController>();
            controller.ExtraLevelReward = extraLevelReward;
            controller.Crate = crate;
            controller.UpdateWithData();
        }

        public void ShowDailyRewardScreen()
        {
            ShowScreen<DailyRewardScreenController>();
        }

        public void ShowClaimRewardScreen(RewardData rewardData)
        {
            ShowScreen<ClaimRewardScreenController>().UpdateWithData(rewardData);
        }

        public void ShowCurrencyStoreScreenWithGoldTab()
        {
            StartCoroutine(ActivateGoldTabRoutine(ShowCurrencyStoreScreen()));
        }

        public void ShowCurrencyStoreScreenWithCrystalTab()
        {
            ShowCurrencyStoreScreen();
        }

        /// <summary>
        /// Polls once per frame until Update has popped and activated the screen.
        /// </summary>
        private IEnumerator ActivateGoldTabRoutine(CurrencyStoreScreenController screen)
        {
            // The screen's OnEnable selects the crystal tab when it is shown, so the gold tab is
            // selected after that.
            while (!screen.gameObject.activeSelf)
                yield return null;
            screen.ActivateGoldPanel();
        }

        public void ShowNewMergeScreen()
        {
            ShowScreen<NewMergeScreenController>();
        }

        /// <summary>
        /// Shows the tutorial at once, bypassing the queue, then advances it.
        /// </summary>
        public void ShowAndAdvanceTutorialScreen()
        {
            currentScreen = null;
            var screen = GetComponentInChildren<TutorialScreenController>(true);
            ShowScreenInternal(screen);
            screen.OnTutorialCompleted();
        }

        #endregion

        #region Show Screens

        private CurrencyStoreScreenController ShowCurrencyStoreScreen()
        {
            var screen = ShowScreen<CurrencyStoreScreenController>();
            screen.UpdateWithStoreItems();
            return screen;
        }

        public T ShowScreen<T>() where T : BaseScreenController
        {
            // Includes inactive children, since screens stay disabled until shown.
            var screen = GetComponentInChildren<T>(true);
            // Duplicate requests are each queued, so the same screen can show twice in a row.
            screenStack.Push(screen);
            return screen;
        }

        private void ShowScreenInternal(BaseScreenController screen)
        {
            HideAllScreens();

            currentScreen = screen;

            // The blocker stays active while a screen is open; HideAllScreens turns it off.
            Blocker.SetActive(true);
            screen.gameObject.SetActive(true);
        }

        public void HideAllScreens()
        {
            currentScreen = null;
            Blocker.SetActive(false);
            for (int i = 0; i < transform.childCount; i++)
            {
                // Every child is disabled except the tutorial screen while the tutorial is at the
                // StoreButton step.
                if (!(GameDataController.Instance.persistentData.persistentPlayerData.tutorialState ==
                    TutorialState.StoreButton && transform.GetChild(i).GetComponent<TutorialScreenController>()))
                {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Shows the tutorial immediately without the queue and returns it so the caller can drive
        /// it.
        /// </summary>
        public TutorialScreenController ShowTutorialScreen()
        {
            var screen = GetComponentInChildren<TutorialScreenController>(true);
            ShowScreenInternal(screen);
            return screen;
        }
    }
}
