// The game's scene and prefabs, built in code as the Unity scene would hold them (see the README):
// objects are made inactive, their components added and wired, UI handlers added, then activated.
using System;
using System.Collections.Generic;
using System.Reflection;
using I2.Loc;
using mobi.garnodor;
using mobi.garnodor.data;
using mobi.garnodor.screen;
using mobi.garnodor.ui;
using mobi.garnodor.util;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Host
{
    // What the commands and the tests reach directly; everything else is found through these.
    public class Scene
    {
        public static Scene Current;

        public Camera Camera;
        public RectTransform Canvas;
        public GameObject Hud;
        public GameObject Blocker;
        public GameObject Prefabs;
        public GameController GameController;
        public LevelGenerator LevelGenerator;
        public EnemyController Enemy;
        public PlayerAnimationController Player;
        public UiController Ui;
        public HandController Hand;
        public DpsMeterController DpsMeter;
        public Button TrashButton;
        public ScrollingTextContainer ErrorTexts;
        public ScrollingTextContainer GoldTexts;
        public ScrollingTextContainer PlayerHitTexts;
        public ScrollingTextContainer WeaponHitTexts;

        // A screen point with only sky behind it (no UI, no collider): a tap there is a tap shot.
        public Vector2 SkyPoint = new Vector2(250f, 1800f);
    }

    public static class SceneBuilder
    {
        const float W = 1125f, H = 2436f, CX = W / 2f, CY = H / 2f;

        static List<GameObject> roots;
        static SpriteAtlas art;
        static AudioClip[] clips;

        // Engine.Reset, Build, the scene load and a few frames: the app as it starts.
        public static Scene Start(string saveDir, int frames = 3)
        {
            Engine.Reset(saveDir);
            Scene scene = Build();
            Engine.LoadScene();
            for (int i = 0; i < frames; i++)
            {
                Engine.Frame();
            }
            return scene;
        }

        public static Scene Build()
        {
            roots = new List<GameObject>();
            art = new SpriteAtlas();
            Scene s = new Scene();
            Scene.Current = s;

            // Top-level objects, in the order scene.md §1.9 needs for Awake (creation order) and activation.
            GameObject cameraGo = Root("Main Camera");
            GameObject eventSystemGo = Root("EventSystem");
            GameObject analyticsGo = Root("AnalyticsWrapper");
            GameObject dataGo = Root("GameDataController");
            GameObject gameGo = Root("GameController");
            GameObject levelHelperGo = Root("PlayerLevelHelper");
            GameObject audioGo = Root("AudioController");
            GameObject rewardGo = Root("RewardManager");
            GameObject atlasGo = Root("AtlasRepository");
            GameObject adGo = Root("Ad");
            GameObject iapGo = Root("InAppPurchases");
            GameObject notificationGo = Root("NotificationController");
            GameObject enemyGo = Root("Enemy");
            GameObject playerGo = Root("Player");
            GameObject mergeFxGo = Root("MergeFx");
            RectTransform canvas = Rect("Canvas", null, CX, CY, W, H);
            canvas.gameObject.SetActive(false);
            roots.Add(canvas.gameObject);
            s.Canvas = canvas;
            s.Prefabs = new GameObject("Prefabs");
            s.Prefabs.SetActive(false);
            Transform prefabs = s.Prefabs.transform;

            // Systems.
            cameraGo.tag = "MainCamera";
            s.Camera = cameraGo.AddComponent<Camera>();
            cameraGo.transform.position = new Vector3(0f, 38f, -34f);
            cameraGo.transform.LookAt(new Vector3(0f, 4f, 10f));
            eventSystemGo.AddComponent<EventSystem>();
            eventSystemGo.AddComponent<StandaloneInputModule>();
            analyticsGo.AddComponent<AnalyticsWrapper>();
            dataGo.AddComponent<GameDataController>();
            levelHelperGo.AddComponent<PlayerLevelHelper>();
            clips = new AudioClip[Enum.GetValues(typeof(SfxType)).Length];
            AudioSource music = audioGo.AddComponent<AudioSource>();
            music.clip = AudioClip.Create("BGM", 44100 * 60, 2, 44100, false);
            music.loop = true;
            AudioController audio = audioGo.AddComponent<AudioController>();
            audio.AudioArray = new AudioDictionary();
            foreach (SfxType type in Enum.GetValues(typeof(SfxType)))
            {
                audio.AudioArray[type] = AudioClip.Create(type.ToString(), 22050, 1, 44100, false);
            }
            RewardManager rewards = rewardGo.AddComponent<RewardManager>();
            AtlasRepository atlases = atlasGo.AddComponent<AtlasRepository>();
            atlases.ScreenAtlas = new SpriteAtlas();
            atlases.WeaponsAtlas = new SpriteAtlas();
            atlases.UiAtlas = new SpriteAtlas();
            adGo.AddComponent<Ad>();
            iapGo.AddComponent<InAppPurchases>();
            notificationGo.AddComponent<NotificationController>();

            // Gameplay objects.
            gameGo.tag = "GameController";
            s.GameController = gameGo.AddComponent<GameController>();
            s.LevelGenerator = gameGo.AddComponent<LevelGenerator>();
            BuildPrefabs(s.LevelGenerator, prefabs);
            s.Enemy = BuildEnemy(enemyGo);
            playerGo.transform.position = new Vector3(0f, 0f, 11f);
            s.Player = playerGo.AddComponent<PlayerAnimationController>();
            AnimationClip shoot = new AnimationClip("PlayerShoot", 0.3f);
            shoot.AddEvent(new AnimationEvent { functionName = "Shoot", time = 0.1f });
            Animate(playerGo, "Idle", ("PlayerShoot", shoot));
            s.Player.ProjectilePrefab = PlayerProjectile(prefabs);
            mergeFxGo.tag = "MergeFx";
            Inactive(Obj("FX_Merge", mergeFxGo.transform)).AddComponent<ParticleSystem>();

            // The canvas: HUD, Blocker, screens, hand and error text, in drawing order.
            canvas.gameObject.AddComponent<Canvas>();
            canvas.gameObject.AddComponent<GraphicRaycaster>();
            GameObject floatingText = FloatingTextPrefab(prefabs);
            BuildHud(s, canvas, floatingText);
            Image blocker = Img("Blocker", canvas, CX, CY, W, H, true);
            blocker.color = new Color(0f, 0f, 0f, 0f);
            blocker.material = new Material(Shader.Find("UI/TutorialMask"));
            s.Blocker = Inactive(blocker.gameObject);
            RectTransform uiRoot = Rect("UiController", canvas, CX, CY, W, H);
            s.Ui = uiRoot.gameObject.AddComponent<UiController>();
            s.Ui.Blocker = s.Blocker;
            BuildScreens(s, uiRoot, canvas, prefabs, rewards);
            BuildHand(s, canvas);
            RectTransform errorText = Rect("ErrorText", canvas, CX, 1300f, 900f, 100f);
            s.ErrorTexts = errorText.gameObject.AddComponent<ScrollingTextContainer>();
            s.ErrorTexts.TextPrefab = floatingText;
            errorText.gameObject.AddComponent<ErrorTextController>();

            foreach (GameObject root in roots)
            {
                root.SetActive(true);
            }
            return s;
        }

        // ---- gameplay ----

        static void BuildPrefabs(LevelGenerator level, Transform prefabs)
        {
            AnimationClip shootClip = new AnimationClip("Shoot", 0.5f);
            RuntimeAnimatorController weaponController = new RuntimeAnimatorController("Idle", ("Shoot", "Shoot", shootClip));
            level.Weapons = new GameObject[50];
            for (int i = 0; i < level.Weapons.Length; i++)
            {
                level.Weapons[i] = Weapon(i + 1, prefabs, weaponController);
            }
            level.MergeSlotPrefab = Slot("MergeSlot", prefabs);
            level.PlatformSlotPrefab = Slot("PlatformSlot", prefabs);
            RuntimeAnimatorController crateController = Controller("Idle", ("Open", 1f));
            level.Crate1Prefab = Crate("Crate1", prefabs, crateController);
            level.Crate2Prefab = Crate("Crate2", prefabs, crateController);

            // Spawned without a parent, so its pose here is where it appears; it drifts right and is missed at x 24.9.
            GameObject chest = Obj("GiftChest", prefabs, new Vector3(-12f, 16f, 31f));
            chest.AddComponent<GiftChestController>();
            chest.AddComponent<BoxCollider>().size = new Vector3(3f, 3f, 3f);
            Obj("Chest", Obj("Container", chest.transform).transform).AddComponent<MeshRenderer>();
            level.GiftChestPrefab = chest;
        }

        // Root (WeaponController, kinematic body) / Model (animator, pick collider on Default) / ROOT/BASE/BOLT/Arrow.
        static GameObject Weapon(int level, Transform prefabs, RuntimeAnimatorController controller)
        {
            GameObject root = Obj("Weapon" + level, prefabs);
            root.AddComponent<WeaponController>();
            Kinematic(root);
            GameObject model = Obj("Model", root.transform);
            model.AddComponent<Animator>().runtimeAnimatorController = controller;
            model.AddComponent<WeaponAnimationController>();
            BoxCollider pick = model.AddComponent<BoxCollider>();
            pick.size = new Vector3(2.5f, 3f, 2.5f);
            pick.center = new Vector3(0f, 1.5f, 0f);
            Transform bolt = Obj("BOLT", Obj("BASE", Obj("ROOT", model.transform).transform).transform).transform;
            GameObject arrow = Obj("Arrow", bolt, new Vector3(0f, 1.5f, 0f));
            arrow.AddComponent<MeshRenderer>();
            // The projectile flies along this child's up: the weapon's forward, toward the enemy.
            GameObject head = Obj("Head", arrow.transform);
            head.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            head.AddComponent<MeshRenderer>();
            Obj("Mesh", model.transform).AddComponent<SkinnedMeshRenderer>();
            GameObject label = Obj("WeaponTextContainer", root.transform);
            label.AddComponent<WeaponTextRotationController>();
            Obj("Text", label.transform).AddComponent<TextMeshPro>().text = level.ToString();
            Obj("Flag", label.transform).AddComponent<MeshRenderer>();
            return root;
        }

        static GameObject Slot(string layerName, Transform prefabs)
        {
            GameObject root = Obj(layerName + "Slot", prefabs);
            root.name = layerName;
            root.layer = LayerMask.NameToLayer(layerName);
            root.AddComponent<SlotController>();
            root.AddComponent<BoxCollider>().size = new Vector3(3.5f, 0.5f, 3.5f);
            Obj("PlacementPosition", root.transform).layer = root.layer;
            Inactive(Obj("Highlight", root.transform));
            Inactive(Obj("Lock", root.transform));
            return root;
        }

        static GameObject Crate(string name, Transform prefabs, RuntimeAnimatorController controller)
        {
            GameObject root = Obj(name, prefabs);
            root.tag = "Crate";
            root.AddComponent<CrateController>();
            root.AddComponent<Animator>().runtimeAnimatorController = controller;
            BoxCollider box = root.AddComponent<BoxCollider>();
            box.size = new Vector3(2.5f, 2.5f, 2.5f);
            box.center = new Vector3(0f, 1.25f, 0f);
            Inactive(Obj("fxCrateSparkles", root.transform)).AddComponent<ParticleSystem>();
            Obj("Mesh", root.transform).AddComponent<SkinnedMeshRenderer>();
            return root;
        }

        static GameObject PlayerProjectile(Transform prefabs)
        {
            GameObject root = Obj("PlayerProjectile", prefabs);
            root.layer = LayerMask.NameToLayer("Projectile");
            root.AddComponent<ProjectileController>();
            BoxCollider box = root.AddComponent<BoxCollider>();
            box.isTrigger = true;
            Kinematic(root);
            Obj("Glow", root.transform).AddComponent<ParticleSystem>();
            Obj("Mesh", root.transform).AddComponent<MeshRenderer>();
            return root;
        }

        static EnemyController BuildEnemy(GameObject enemyGo)
        {
            enemyGo.tag = "Enemy";
            enemyGo.transform.position = new Vector3(0f, 3f, 30f);
            EnemyController enemy = enemyGo.AddComponent<EnemyController>();
            Animate(enemyGo, "Idle", Controller("Idle", ("Active0", 0.5f), ("Active1", 0.5f), ("Active2", 0.5f), ("Active3", 0.5f)));
            // The target of every arrow and tap shot: thick along z, on the root, with a kinematic body.
            BoxCollider box = enemyGo.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(8f, 10f, 3f);
            Kinematic(enemyGo);
            GameObject models = Obj("Enemy Models", enemyGo.transform, new Vector3(0f, -3f, 0f));
            for (int i = 0; i < 44; i++)
            {
                Inactive(Obj("EnemyModel" + i, models.transform)).AddComponent<SkinnedMeshRenderer>();
            }
            Inactive(Obj("FX_Explosion_Rubble", enemyGo.transform)).AddComponent<ParticleSystem>();
            return enemy;
        }

        // ---- HUD ----

        static void BuildHud(Scene s, RectTransform canvas, GameObject floatingText)
        {
            RectTransform hud = Rect("HUD", canvas, CX, CY, W, H);
            s.Hud = hud.gameObject;
            GameController game = s.GameController;
            UiController ui() => s.Ui;

            Button gold = Btn("GoldButton", hud, 190f, 2370f, 320f, 100f, () => ui().ShowCurrencyStoreScreenWithGoldTab());
            game.GoldText = Text("GoldText", gold.transform, 190f, 2370f);
            Button crystal = Btn("CrystalButton", hud, 520f, 2370f, 260f, 100f, () => ui().ShowCurrencyStoreScreenWithCrystalTab());
            game.CrystalText = Text("CrystalText", crystal.transform, 520f, 2370f);
            Btn("SettingsButton", hud, 1040f, 2370f, 120f, 120f, () => ui().OnSettingsButtonClicked());

            game.CharacterButton = Btn("CharacterButton", hud, 100f, 2230f, 160f, 160f, () => ui().OnPlayerAvatarClicked());
            game.LevelText = Text("LevelText", game.CharacterButton.transform, 100f, 2230f);
            game.XpImage = Img("XpImage", game.CharacterButton.transform, 100f, 2150f, 146f, 20f);
            Button boost = Btn("SpeedBoostButton", hud, 870f, 2230f, 140f, 140f, () => ui().OnSpeedBoostButtonClicked());
            game.SpeedBoostText = Text("SpeedBoostText", boost.transform, 870f, 2230f, null, "x2");
            game.SpeedBoostDurationText = Text("SpeedBoostDurationText", boost.transform, 870f, 2180f, "TimeLeftMinutesSeconds");
            GameButton spin = Btn<GameButton>("DailySpinButton", hud, 1040f, 2230f, 140f, 140f, () => ui().OnDailySpinButtonClicked());
            Text("ReadyLabel", spin.transform, 1040f, 2230f, null, "READY");
            Text("DurationText", spin.transform, 1040f, 2180f, "NextSpinHoursMinutes");
            spin.gameObject.AddComponent<SpinButtonController>();

            game.TapDamageText = Text("TapDamageText", hud, 160f, 1650f, null, "0");
            game.WeaponsDpsText = Text("WeaponsDpsText", hud, 160f, 1600f, null, "0");
            RectTransform dps = Rect("DpsMeter", hud, 160f, 1550f, 200f, 50f);
            s.DpsMeter = dps.gameObject.AddComponent<DpsMeterController>();
            s.DpsMeter.DpsMeterText = Text("DpsMeterText", dps, 160f, 1550f, null, "0");

            game.BuyWeaponButton = Btn("BuyWeaponButton", hud, CX, 190f, 420f, 220f, () => ui().OnSpawnWeaponButtonClicked());
            game.BuyWeaponCostText = Text("BuyWeaponCostText", game.BuyWeaponButton.transform, CX, 150f);
            game.BuyWeaponNameText = Text("BuyWeaponNameText", game.BuyWeaponButton.transform, CX, 240f, "WeaponLevelName");
            // The drop target for deleting a weapon: only its name matters to WeaponController.
            s.TrashButton = Btn("TrashButton", hud, CX, 190f, 420f, 220f, null);
            game.DeleteWeaponButton = s.TrashButton;
            Inactive(s.TrashButton.gameObject);
            game.WeaponStoreButton = Btn("WeaponStoreButton", hud, 960f, 190f, 220f, 220f, () => ui().OnWeaponStoreButtonClicked());
            game.WeaponStoreButton.gameObject.AddComponent<WeaponStoreButtonController>();
            Img("FreeBg", Rect("StoreIcon", Rect("Panel", game.WeaponStoreButton.transform, 960f, 190f), 960f, 190f), 1010f, 260f, 80f, 50f);

            // The enemy's HUD.
            EnemyController enemy = s.Enemy;
            enemy.CurBossLevelText = Text("CurBossLevelText", hud, CX, 2260f, "WaveNumber");
            enemy.EnemyNameText = Text("EnemyNameText", hud, CX, 2190f, "EnemyName0");
            enemy.EnemyHealthBar = Img("EnemyHealthBar", hud, CX, 2130f, 500f, 40f);
            enemy.EnemyHealthText = Text("EnemyHealthText", hud, CX, 2130f);
            enemy.PackProgressText = Text("PackProgressText", hud, CX, 2080f);
            enemy.BossTimeBar = Img("BossTimeBar", hud, CX, 2030f, 400f, 30f);
            enemy.BossTimerText = Text("BossTimerText", enemy.BossTimeBar.transform, CX, 2030f);
            enemy.CallBossButton = Btn("CallBossButton", hud, 930f, 1800f, 240f, 100f, () => s.Enemy.OnCallBossClicked());
            enemy.CallBossButton.gameObject.AddComponent<CallBossButtonController>();
            Inactive(enemy.CallBossButton.gameObject);
            enemy.LeaveFightButton = Btn("LeaveFightButton", hud, 930f, 1800f, 240f, 100f, () => s.Enemy.OnLeaveFightClicked());
            enemy.CurAvatar = Rect("CurAvatar", hud, 200f, 2080f).gameObject;
            for (int i = 0; i < 11; i++)
            {
                Inactive(Img("Avatar" + i, enemy.CurAvatar.transform, 200f, 2080f, 100f, 100f).gameObject);
            }
            s.GoldTexts = enemy.FloatingGoldTextContainer = Floating("FloatingGoldText", hud, CX, 1750f, floatingText);
            s.PlayerHitTexts = enemy.FloatingPlayerTextContainer = Floating("FloatingPlayerText", hud, 470f, 1600f, floatingText);
            s.WeaponHitTexts = enemy.FloatingWeaponTextContainer = Floating("FloatingWeaponText", hud, 660f, 1600f, floatingText);
        }

        static ScrollingTextContainer Floating(string name, Transform parent, float x, float y, GameObject prefab)
        {
            ScrollingTextContainer container = Rect(name, parent, x, y, 200f, 60f).gameObject.AddComponent<ScrollingTextContainer>();
            container.TextPrefab = prefab;
            return container;
        }

        static GameObject FloatingTextPrefab(Transform prefabs)
        {
            RectTransform item = Rect("FloatingText", prefabs, 0f, 0f, 200f, 60f);
            item.gameObject.AddComponent<FloatingTextController>();
            item.gameObject.AddComponent<CanvasGroup>();
            Text("Text", item, 0f, 0f);
            return item.gameObject;
        }

        static void BuildHand(Scene s, RectTransform canvas)
        {
            RectTransform hand = Rect("HandController", canvas, 0f, 0f);
            s.Hand = hand.gameObject.AddComponent<HandController>();
            s.Hand.CanvasTransform = canvas;
            Inactive(Img("Hand", hand, 0f, 0f, 120f, 120f).gameObject);
            Animate(Img("TapAnim", hand, 0f, 0f, 120f, 120f).gameObject, "Idle", Controller("Idle", ("Tap", 0.3f)));
        }

        // ---- screens (children of UiController, each inactive with a CanvasGroup) ----

        static void BuildScreens(Scene s, RectTransform root, RectTransform canvas, Transform prefabs, RewardManager rewards)
        {
            SettingsScreenController settings = Screen<SettingsScreenController>(root, "SettingsScreen");
            settings.SoundSlider = Slider("SoundSlider", settings.transform, 1500f, () => settings.ToggleSound(),
                Swapper("SoundIcon", settings.transform, 1500f));
            settings.MusicSlider = Slider("MusicSlider", settings.transform, 1350f, () => settings.ToggleMusic(),
                Swapper("MusicIcon", settings.transform, 1350f));
            settings.LanguageDropdown = Rect("LanguageDropdown", settings.transform, CX, 1200f, 500f, 100f).gameObject.AddComponent<TMP_Dropdown>();
            settings.LanguageDropdown.onValueChanged.AddListener(v => settings.OnLanguageValueChanged());
            Btn("MediationTestSuiteButton", settings.transform, CX, 1050f, 500f, 100f, settings.OnMediationTestSuiteButtonClicked);
            Btn("RestorePurchasesButton", settings.transform, CX, 900f, 500f, 100f, () => InAppPurchases.Instance.RestorePurchases());

            DailySpinScreenController spin = Screen<DailySpinScreenController>(root, "DailySpinScreen");
            spin.AnimationCurves = new List<AnimationCurve> { new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(1f, 1f, 0f, 0f)) };
            RectTransform spinMode = Rect("SpinModeContainer", spin.transform, CX, CY, W, H);
            spin.SpinModeContainer = spinMode.gameObject;
            Rect("Wheel", Rect("Spinner", spinMode, CX, 1400f, 800f, 800f), CX, 1400f, 800f, 800f);
            spin.SpinButton = Btn("SpinButton", spinMode, CX, 800f, 400f, 140f, spin.OnSpinButtonPressed);
            RectTransform claimMode = Rect("ClaimRewardModeContainer", spin.transform, CX, CY, W, H);
            spin.ClaimRewardModeContainer = Inactive(claimMode.gameObject);
            spin.RewardVisualContainer = Img("RewardVisualContainer", claimMode, CX, 1400f, 500f, 500f);
            spin.RewardVisual = Img("RewardVisual", spin.RewardVisualContainer.transform, CX, 1400f, 300f, 300f);
            spin.RewardText = Text("RewardText", claimMode, CX, 1100f);
            Btn("ClaimButton", claimMode, CX, 800f, 400f, 140f, spin.OnClaimRewardButtonClicked);
            RectTransform slice = Rect("GiftSlice", prefabs, 0f, 0f, 200f, 300f);
            Img("GiftVisual", slice, 0f, 100f, 120f, 120f);
            Text("AmountText", slice, 0f, 0f).gameObject.AddComponent<Localize>();
            spin.GiftSlicePrefab = slice.gameObject;

            CharacterScreenController character = Screen<CharacterScreenController>(root, "CharacterScreen");
            Transform c = character.transform;
            character.LevelText = Text("LevelText", c, CX, 1900f);
            character.CurrentXpText = Text("CurrentXpText", c, 350f, 1800f);
            character.LevelUpXpText = Text("LevelUpXpText", c, 800f, 1800f);
            character.PlayerXpFill = Img("PlayerXpFill", c, CX, 1740f, 700f, 40f);
            character.XpIndicator = Img("XpIndicator", character.PlayerXpFill.transform, 212f, 1740f, 20f, 60f);
            character.CurrentDamageBonusText = Text("CurrentDamageBonusText", c, CX, 1650f);
            character.LifetimeMaxWaveText = Text("LifetimeMaxWaveText", c, CX, 1580f);
            character.LifetimeMaxWeaponLevelText = Text("LifetimeMaxWeaponLevelText", c, CX, 1510f);
            character.PrestigeCountText = Text("PrestigeCountText", c, CX, 1440f);
            character.TapToPrestigeLabel1 = Text("TapToPrestigeLabel1", c, CX, 1300f, null, "TAP TO PRESTIGE");
            character.TapToPrestigeLabel2 = Text("TapToPrestigeLabel2", c, CX, 1240f, "PrestigeTapBoost");
            character.PrerequisiteLabel1 = Text("PrerequisiteLabel1", c, CX, 1300f, "PrestigeNextBoost");
            character.PrerequisiteLabel2 = Text("PrerequisiteLabel2", c, CX, 1240f, "PrestigeRequiredLevel");
            character.PrerequisiteLabel3 = Text("PrerequisiteLabel3", c, CX, 1180f, "PrestigeBoostHint");
            character.PrestigeButton = Btn("PrestigeButton", c, CX, 1000f, 400f, 140f, character.OnPrestigeButtonClicked);

            SpeedBoostScreenController boost = Screen<SpeedBoostScreenController>(root, "SpeedBoostScreen");
            boost.RemainingDurationFill = Img("RemainingDurationFill", boost.transform, CX, 1400f, 700f, 40f);
            boost.RemainingDurationText = Text("RemainingDurationText", boost.transform, CX, 1300f, "SpeedBoostTimeLeft");
            Btn("WatchAdButton", boost.transform, CX, 1000f, 400f, 140f, boost.OnSpeedBoostWithAdButtonClicked);

            WeaponStoreScreenController store = Screen<WeaponStoreScreenController>(root, "WeaponStoreScreen");
            store.Container = Rect("Container", store.transform, CX, 1300f, 1000f, 1500f);
            store.WeaponStoreItemPrefab = WeaponStoreItemPrefab(prefabs);
            s.Ui.WeaponStoreScreen = store;

            WelcomeScreenController welcome = Screen<WelcomeScreenController>(root, "WelcomeScreen");
            welcome.OfflineDurationText = Text("OfflineDurationText", welcome.transform, CX, 1500f, "OfflineDuration");
            welcome.OfflineEarningsText = Text("OfflineEarningsText", welcome.transform, CX, 1400f);
            welcome.PassedLevelText = Text("PassedLevelText", welcome.transform, CX, 1300f, "OfflineWavesPassed");

            FreeUpgradeScreenController upgrade = Screen<FreeUpgradeScreenController>(root, "FreeUpgradeScreen");
            upgrade.CurrentLevelWeapon = Img("CurrentLevelWeapon", upgrade.transform, 350f, 1450f, 250f, 250f);
            upgrade.UpgradedLevelWeapon = Img("UpgradedLevelWeapon", upgrade.transform, 775f, 1450f, 250f, 250f);
            upgrade.CurrentLevelText = Text("CurrentLevelText", upgrade.transform, 350f, 1280f, "FreeUpgradeCurrentLevel");
            upgrade.UpgradedLevelText = Text("UpgradedLevelText", upgrade.transform, 775f, 1280f, "FreeUpgradeUpgradedLevel");
            Btn("WatchAdButton", upgrade.transform, CX, 1050f, 400f, 140f, upgrade.OnWatchAdButtonClicked);
            Btn("NoThanksButton", upgrade.transform, CX, 880f, 400f, 100f, upgrade.OnCloseButtonClicked);

            DailyRewardScreenController daily = Screen<DailyRewardScreenController>(root, "DailyRewardScreen");
            daily.Container = Rect("Container", daily.transform, CX, 1300f, 1000f, 1500f);
            daily.CurrentRewardPrefab = DailyRewardItemPrefab("CurrentReward", prefabs);
            daily.EarnedRewardPrefab = DailyRewardItemPrefab("EarnedReward", prefabs);
            daily.UnearnedRewardPrefab = DailyRewardItemPrefab("UnearnedReward", prefabs);
            rewards.DailyRewardScreen = daily;

            ClaimRewardScreenController claim = Screen<ClaimRewardScreenController>(root, "ClaimRewardScreen");
            claim.RewardVisual = Img("RewardVisual", claim.transform, CX, 1450f, 300f, 300f);
            claim.RewardText = Text("RewardText", claim.transform, CX, 1250f);
            claim.IncreasedRewardText = Text("IncreasedRewardText", claim.transform, CX, 1150f);
            Btn("ClaimButton", claim.transform, CX, 950f, 400f, 140f, claim.OnClaimRewardButtonClicked);
            Btn("WatchAdButton", claim.transform, CX, 780f, 400f, 140f, claim.OnWatchAdButtonClicked);

            NewMergeScreenController merge = Screen<NewMergeScreenController>(root, "NewMergeScreen");
            merge.MergedVisual1 = Img("MergedVisual1", merge.transform, CX - 200f, 1450f, 250f, 250f).rectTransform;
            merge.MergedVisual2 = Img("MergedVisual2", merge.transform, CX + 200f, 1450f, 250f, 250f).rectTransform;
            merge.Effect = Img("Effect", merge.transform, CX, 1450f, 400f, 400f).gameObject;
            merge.NameText = Text("NameText", merge.transform, CX, 1200f);
            merge.DpsText = Text("DpsText", merge.transform, CX, 1120f);

            CurrencyStoreScreenController currency = Screen<CurrencyStoreScreenController>(root, "CurrencyStoreScreen");
            currency.GoldButton = Tab("GoldTab", currency.transform, 350f, false, currency.OnGoldToggleChanged);
            currency.CrystalButton = Tab("CrystalTab", currency.transform, 775f, true, currency.OnCrystalToggleChanged);
            currency.GoldPanel = Rect("GoldPanel", currency.transform, CX, 1200f, 1000f, 1200f);
            currency.GoldPanelContainer = Rect("Container", currency.GoldPanel, CX, 1200f, 1000f, 1200f);
            currency.CrystalPanel = Rect("CrystalPanel", currency.transform, CX, 1200f, 1000f, 1200f);
            currency.CrystalPanelContainer = Rect("Container", currency.CrystalPanel, CX, 1200f, 1000f, 1200f);
            Text("Title", currency.GoldPanel, CX, 1780f, null, "GOLD PACKS");
            Text("Title", currency.CrystalPanel, CX, 1780f, null, "CRYSTAL PACKS");
            currency.CurrencyStoreItemPrefab = CurrencyStoreItemPrefab(prefabs);

            RateGameScreenController rate = Screen<RateGameScreenController>(root, "RateGameScreen");
            Btn("RateButton", rate.transform, CX, 1100f, 400f, 140f, rate.OnRateButtonClicked);
            Btn("LaterButton", rate.transform, CX, 930f, 400f, 140f, rate.OnRateLaterButtonClicked);

            PrestigeConfirmationScreen confirm = Screen<PrestigeConfirmationScreen>(root, "PrestigeConfirmationScreen", false);
            confirm.DescriptionParamsManager = Text("DescriptionText", confirm.transform, CX, 1400f, "PrestigeConfirmDescription")
                .GetComponent<LocalizationParamsManager>();
            confirm.PrestigeButton = Btn<GameButton>("PrestigeButton", confirm.transform, CX, 1100f, 400f, 140f, confirm.OnPrestigeConfirmationButtonClicked);
            confirm.ContinueGameButton = Btn<GameButton>("ContinueGameButton", confirm.transform, CX, 930f, 400f, 140f, confirm.OnCloseButtonClicked);
            Inactive(confirm.PrestigeButton.gameObject);
            Inactive(confirm.ContinueGameButton.gameObject);

            PrestigeDoneScreen done = Screen<PrestigeDoneScreen>(root, "PrestigeDoneScreen", false);
            done.DescriptionParamsManager = Text("DescriptionText", done.transform, CX, 1400f, "PrestigeDoneDescription")
                .GetComponent<LocalizationParamsManager>();
            done.CloseButton = Btn<GameButton>("CloseButton", done.transform, CX, 1000f, 400f, 140f, done.OnCloseButtonClicked);
            done.CloseButton.interactable = false;

            // Last, so it draws over the store during the store steps.
            TutorialScreenController tutorial = Screen<TutorialScreenController>(root, "TutorialScreen", false);
            tutorial.Blocker = s.Blocker;
            tutorial.CanvasTransform = canvas;
            RectTransform description = Rect("DescriptionContainer", tutorial.transform, CX, 1700f, 900f, 300f);
            Set(tutorial, "DescriptionContainer", description.gameObject);
            Set(tutorial, "TutorialText", Text("TutorialText", description, CX, 1700f, ""));
            // A scene (persistent) listener: a delegate of its own, which the tutorial's RemoveListener(OnTutorialCompleted)
            // on its current target (often this button) must not remove.
            Set(tutorial, "OkButton", Btn("OkButton", tutorial.transform, CX, 1450f, 300f, 120f, () => tutorial.OnTutorialCompleted()).gameObject);
            RectTransform hands = Rect("Hands", tutorial.transform, 0f, 0f);
            Set(tutorial, "Hand1", Inactive(Img("Hand1", hands, 0f, 0f, 120f, 120f).gameObject));
            Set(tutorial, "Hand2", Inactive(Img("Hand2", hands, 0f, 0f, 120f, 120f).gameObject));
        }

        static T Screen<T>(RectTransform root, string name, bool closeButton = true) where T : BaseScreenController
        {
            RectTransform rt = Rect(name, root, CX, CY, W, H);
            rt.gameObject.AddComponent<CanvasGroup>();
            T screen = rt.gameObject.AddComponent<T>();
            if (closeButton)
            {
                Btn("CloseButton", rt, 1000f, 1950f, 120f, 120f, screen.OnCloseButtonClicked);
            }
            Inactive(rt.gameObject);
            return screen;
        }

        static Slider Slider(string name, Transform parent, float y, UnityAction toggle, SpriteSwapper icon)
        {
            Slider slider = Rect(name, parent, 700f, y, 400f, 80f).gameObject.AddComponent<Slider>();
            slider.minValue = 0f;
            slider.maxValue = 1f;
            slider.wholeNumbers = true;
            slider.onValueChanged.AddListener(v => toggle());
            slider.onValueChanged.AddListener(v => icon.SetEnabled(v > 0.5f));
            return slider;
        }

        static SpriteSwapper Swapper(string name, Transform parent, float y)
        {
            Image image = Img(name, parent, 300f, y, 100f, 100f);
            SpriteSwapper swapper = image.gameObject.AddComponent<SpriteSwapper>();
            Set(swapper, "EnabledSprite", art.GetSprite(name + "On"));
            Set(swapper, "DisabledSprite", art.GetSprite(name + "Off"));
            image.sprite = art.GetSprite(name + "Off");
            return swapper;
        }

        static TabButton Tab(string name, Transform parent, float x, bool on, UnityAction<bool> changed)
        {
            Image image = Img(name, parent, x, 1900f, 400f, 120f, true);
            TabButton tab = image.gameObject.AddComponent<TabButton>();
            tab.isOn = on;
            tab.onValueChanged.AddListener(changed);
            Text("Label", image.transform, x, 1900f, null, name.Replace("Tab", ""));
            return tab;
        }

        static GameObject WeaponStoreItemPrefab(Transform prefabs)
        {
            RectTransform item = Rect("WeaponStoreItem", prefabs, 0f, 0f, 1000f, 200f);
            WeaponStoreItemController controller = item.gameObject.AddComponent<WeaponStoreItemController>();
            controller.WeaponVisual = Img("WeaponVisual", item, -400f, 0f, 150f, 150f);
            controller.NameText = Text("NameText", item, -150f, 50f, "WeaponLevelName");
            controller.DpsText = Text("DpsText", item, -150f, 0f);
            controller.RateOfFireText = Text("RateOfFireText", item, -150f, -50f);
            controller.CritChanceText = Text("CritChanceText", item, 50f, 0f);
            controller.CritMultiplierText = Text("CritMultiplierText", item, 50f, -50f);
            controller.PurchaseButton = Btn("PurchaseButton", item, 350f, 0f, 250f, 120f, controller.OnPurchaseWeaponClicked);
            controller.CostText = Text("CostText", controller.PurchaseButton.transform, 370f, 0f);
            controller.CostIcon = Img("CostIcon", controller.PurchaseButton.transform, 270f, 0f, 50f, 50f);
            controller.WatchButton = Btn("WatchButton", item, 350f, 0f, 250f, 120f, controller.OnWatchAdButtonClicked).GetComponent<Image>();
            controller.FreeIcon = Img("FreeIcon", item, 450f, 70f, 80f, 40f);
            return item.gameObject;
        }

        static GameObject CurrencyStoreItemPrefab(Transform prefabs)
        {
            RectTransform item = Rect("CurrencyStoreItem", prefabs, 0f, 0f, 300f, 400f);
            CurrencyStoreItemController controller = item.gameObject.AddComponent<CurrencyStoreItemController>();
            controller.GoldBg = Img("GoldBg", item, 0f, 0f, 300f, 400f);
            controller.CrystalBg = Img("CrystalBg", item, 0f, 0f, 300f, 400f);
            controller.Visual = Img("Visual", item, 0f, 60f, 200f, 200f);
            controller.AmountText = Text("AmountText", item, 0f, -80f);
            Button buy = Btn("BuyPackButton", item, 0f, -160f, 250f, 80f, controller.OnPurchaseItemClicked);
            controller.CostText = Text("CostText", buy.transform, 0f, -160f);
            return item.gameObject;
        }

        static GameObject DailyRewardItemPrefab(string name, Transform prefabs)
        {
            RectTransform item = Rect(name, prefabs, 0f, 0f, 180f, 220f);
            DailyRewardItemController controller = item.gameObject.AddComponent<DailyRewardItemController>();
            controller.DayText = Text("DayText", item, 0f, 80f);
            controller.RewardVisual = Img("RewardVisual", item, 0f, 0f, 120f, 120f);
            controller.RewardText = Text("RewardText", item, 0f, -80f, "");
            return item.gameObject;
        }

        // ---- small helpers ----

        static GameObject Root(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        static GameObject Obj(string name, Transform parent, Vector3 localPosition = default(Vector3))
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        static GameObject Inactive(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        static void Kinematic(GameObject go)
        {
            Rigidbody body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
        }

        // An animator controller whose triggers each start the state (and clip) of the same name.
        static RuntimeAnimatorController Controller(string defaultState, params (string name, float length)[] states)
        {
            var rows = new (string, string, AnimationClip)[states.Length];
            for (int i = 0; i < states.Length; i++)
            {
                rows[i] = (states[i].name, states[i].name, new AnimationClip(states[i].name, states[i].length));
            }
            return new RuntimeAnimatorController(defaultState, rows);
        }

        static void Animate(GameObject go, string defaultState, params (string name, AnimationClip clip)[] states)
        {
            var rows = new (string, string, AnimationClip)[states.Length];
            for (int i = 0; i < states.Length; i++)
            {
                rows[i] = (states[i].name, states[i].name, states[i].clip);
            }
            Animate(go, defaultState, new RuntimeAnimatorController(defaultState, rows));
        }

        static void Animate(GameObject go, string defaultState, RuntimeAnimatorController controller)
        {
            go.AddComponent<Animator>().runtimeAnimatorController = controller;
        }

        // A UI object at a screen-pixel position (the canvas is screen space) with a size for hit tests.
        static RectTransform Rect(string name, Transform parent, float x, float y, float w = 0f, float h = 0f)
        {
            GameObject go = new GameObject(name);
            RectTransform rt = go.AddComponent<RectTransform>();
            if (parent != null)
            {
                rt.SetParent(parent, false);
            }
            rt.position = new Vector3(x, y, 0f);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        static Image Img(string name, Transform parent, float x, float y, float w, float h, bool raycast = false)
        {
            Image image = Rect(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
            image.sprite = art.GetSprite(name);
            image.raycastTarget = raycast;
            return image;
        }

        // A text; with a term it also gets Localize and a LocalizationParamsManager for its {[parameters]}.
        static TextMeshProUGUI Text(string name, Transform parent, float x, float y, string term = null, string text = "")
        {
            TextMeshProUGUI label = Rect(name, parent, x, y, 300f, 60f).gameObject.AddComponent<TextMeshProUGUI>();
            label.raycastTarget = false;
            label.text = text;
            if (term != null)
            {
                label.gameObject.AddComponent<LocalizationParamsManager>();
                Localize localize = label.gameObject.AddComponent<Localize>();
                if (term.Length > 0)
                {
                    localize.Term = term;
                }
            }
            return label;
        }

        static Button Btn(string name, Transform parent, float x, float y, float w, float h, UnityAction click)
        {
            return Btn<Button>(name, parent, x, y, w, h, click);
        }

        static T Btn<T>(string name, Transform parent, float x, float y, float w, float h, UnityAction click) where T : Button
        {
            Image image = Img(name, parent, x, y, w, h, true);
            T button = image.gameObject.AddComponent<T>();
            if (click != null)
            {
                button.onClick.AddListener(click);
            }
            return button;
        }

        // For [SerializeField] private fields, which the scene sets and code cannot.
        static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
