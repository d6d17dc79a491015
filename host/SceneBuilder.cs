// The game's scene and prefabs, built in code as the Unity scene would hold them (reference: scene.md):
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
        /// <summary>
        /// Used by Commands to map world positions to the screen points that pointer input takes.
        /// </summary>
        public Camera Camera;
        public RectTransform Canvas;
        public GameObject Hud;
        public GameController GameController;
        public EnemyController Enemy;
        public UiController Ui;
        public DpsMeterController DpsMeter;
        public Button TrashButton;
        /// <summary>
        /// Commands.Frames polls these four containers after each frame to gather floating texts.
        /// </summary>
        public ScrollingTextContainer ErrorTexts, GoldTexts, PlayerHitTexts, WeaponHitTexts;

        // A screen point with only sky behind it (no UI, no collider): a tap there is a tap shot.
        public Vector2 SkyPoint = new Vector2(250f, 1800f);
    }

    /// <summary>
    /// Builds the entire object graph in code and returns the handles that Commands needs. Build
    /// keeps its working state in two static fields, so builds must not overlap.
    /// </summary>
    public static class SceneBuilder
    {
        // The canvas is screen space: UI positions are screen pixels, origin bottom-left.
        const float W = 1125f, H = 2436f, CX = W / 2f, CY = H / 2f;

        /// <summary>
        /// Top-level objects, created inactive and in creation order. Build activates them in this
        /// order only at its end, after all components are wired.
        /// </summary>
        static List<GameObject> roots;
        /// <summary>
        /// Sprite source for every Image and for the SpriteSwapper sprites. Build replaces it each
        /// time.
        /// </summary>
        static SpriteAtlas art;

        // Engine.Reset, Build and the scene load: the app as it starts.
        public static Scene Start(string saveDir)
        {
            // Order: the engine is reset, the objects are built and activated, and then the scene
            // load is signalled.
            Engine.Reset(saveDir);
            Scene scene = Build();
            Engine.LoadScene();
            return scene;
        }

        public static Scene Build()
        {
            // Fresh lists each build, so a second Start does not activate objects left from the
            // first.
            roots = new List<GameObject>();
            art = new SpriteAtlas();
            Scene s = new Scene();
            // The prefab holder is never added to roots. Build's final activation loop leaves it
            // and every template under it inactive.
            Transform prefabs = Inactive(new GameObject("Prefabs")).transform;

            // Top-level objects in the order of scene.md §1.9 (creation order is Awake order; activated in this order).
            s.Camera = Root<Camera>("Main Camera");
            Root<EventSystem>("EventSystem").gameObject.AddComponent<StandaloneInputModule>();
            Root<AnalyticsWrapper>("AnalyticsWrapper");
            Root<GameDataController>("GameDataController");
            s.GameController = Root<GameController>("GameController");
            // LevelGenerator sits on the GameController object; BuildPrefabs fills its prefab
            // fields.
            LevelGenerator levelGenerator = s.GameController.gameObject.AddComponent<LevelGenerator>();
            Root<PlayerLevelHelper>("PlayerLevelHelper");
            AudioController audio = Root<AudioController>("AudioController");
            RewardManager rewards = Root<RewardManager>("RewardManager");
            AtlasRepository atlases = Root<AtlasRepository>("AtlasRepository");
            Root<Ad>("Ad");
            Root<InAppPurchases>("InAppPurchases");
            Root<NotificationController>("NotificationController");
            s.Enemy = Root<EnemyController>("Enemy");
            PlayerAnimationController player = Root<PlayerAnimationController>("Player");
            // Root returns the Transform that every GameObject already has, so no component is
            // added for MergeFx.
            GameObject mergeFx = Root<Transform>("MergeFx").gameObject;
            // Made with Rect rather than Root, so it is made inactive and added to roots here by
            // hand, after every Root object.
            RectTransform canvas = s.Canvas = Rect("Canvas", null, CX, CY, W, H);
            roots.Add(Inactive(canvas.gameObject));

            s.Camera.gameObject.tag = "MainCamera";
            // Placed high and behind the player at z 11, looking down toward the enemy at z 30.
            s.Camera.transform.position = new Vector3(0f, 38f, -34f);
            s.Camera.transform.LookAt(new Vector3(0f, 4f, 10f));
            // The music source: the first AudioSource on the object, there before AudioController.Awake.
            AudioSource music = audio.gameObject.AddComponent<AudioSource>();
            music.clip = Clip("BGM");
            music.loop = true;
            // One clip per SfxType value, each named after its value.
            audio.AudioArray = new AudioDictionary();
            foreach (SfxType type in Enum.GetValues(typeof(SfxType)))
                audio.AudioArray[type] = Clip(type.ToString());
            atlases.ScreenAtlas = new SpriteAtlas();
            atlases.WeaponsAtlas = new SpriteAtlas();
            atlases.UiAtlas = new SpriteAtlas();

            s.GameController.gameObject.tag = "GameController";
            BuildPrefabs(levelGenerator, prefabs);
            BuildEnemy(s.Enemy);
            player.transform.position = new Vector3(0f, 0f, 11f);
            // The 0.3 s shot clip fires the Shoot event at 0.1 s. The controller maps the
            // PlayerShoot trigger to a state and clip of the same name.
            AnimationClip shoot = new AnimationClip("PlayerShoot", 0.3f);
            shoot.AddEvent(new AnimationEvent { functionName = "Shoot", time = 0.1f });
            player.gameObject.AddComponent<Animator>().runtimeAnimatorController =
                new RuntimeAnimatorController("Idle", ("PlayerShoot", "PlayerShoot", shoot));
            player.ProjectilePrefab = PlayerProjectile(prefabs);
            mergeFx.tag = "MergeFx";
            // The merge effect starts inactive under the MergeFx object.
            Inactive(Obj("FX_Merge", mergeFx.transform)).AddComponent<ParticleSystem>();

            // The canvas, in drawing order: HUD, Blocker, the screens, the hand, the error text.
            canvas.gameObject.AddComponent<Canvas>();
            canvas.gameObject.AddComponent<GraphicRaycaster>();
            // A single prefab shared by all four floating-text containers.
            GameObject floatingText = FloatingTextPrefab(prefabs);
            BuildHud(s, canvas, floatingText);
            // A full-canvas raycast target: when active, it catches every press over the HUD below
            // it.
            Image blocker = Img("Blocker", canvas, CX, CY, W, H, true);
            blocker.color = new Color(0f, 0f, 0f, 0f);
            // Fully transparent in colour; any drawing comes from the named shader.
            blocker.material = new Material(Shader.Find("UI/TutorialMask"));
            RectTransform uiRoot = Rect("UiController", canvas, CX, CY, W, H);
            s.Ui = uiRoot.gameObject.AddComponent<UiController>();
            // Starts inactive. The UiController and the tutorial screen hold the same object.
            s.Ui.Blocker = Inactive(blocker.gameObject);
            BuildScreens(s, uiRoot, prefabs, rewards);
            // A zero-size rect, so the hand layer itself never takes hits.
            RectTransform hand = Rect("HandController", canvas, 0f, 0f);
            HandController handController = hand.gameObject.AddComponent<HandController>();
            handController.CanvasTransform = canvas;
            // The static hand starts hidden; the tap animation image stays active and runs a 0.3 s
            // Tap state.
            Inactive(Img("Hand", hand, 0f, 0f, 120f, 120f).gameObject);
            Img("TapAnim", hand, 0f, 0f, 120f, 120f).gameObject.AddComponent<Animator>().runtimeAnimatorController = Controller(("Tap", 0.3f));
            // Created last among the canvas children, so error texts draw above the screens and
            // the hand.
            s.ErrorTexts = Floating("ErrorText", canvas, CX, 1300f, floatingText);
            s.ErrorTexts.gameObject.AddComponent<ErrorTextController>();

            // Objects that were made inactive inside these trees stay inactive; only the roots are
            // switched on here.
            foreach (GameObject root in roots)
                root.SetActive(true);
            return s;
        }

        // ---- gameplay ----

        static void BuildPrefabs(LevelGenerator level, Transform prefabs)
        {
            // One controller with a 0.5 s Shoot state, shared by all fifty weapons.
            RuntimeAnimatorController weaponAnimator = Controller(("Shoot", 0.5f));
            level.Weapons = new GameObject[50];
            // Entry i is the prefab for weapon level i + 1, named Weapon1 to Weapon50.
            for (int i = 0; i < level.Weapons.Length; i++)
                level.Weapons[i] = Weapon(i + 1, prefabs, weaponAnimator);
            // Each slot prefab is named after its physics layer.
            level.MergeSlotPrefab = Slot("MergeSlot", prefabs);
            level.PlatformSlotPrefab = Slot("PlatformSlot", prefabs);
            RuntimeAnimatorController crateAnimator = Controller(("Open", 1f));
            // Both crate prefabs share one controller with a 1 s Open state.
            level.Crate1Prefab = Crate("Crate1", prefabs, crateAnimator);
            level.Crate2Prefab = Crate("Crate2", prefabs, crateAnimator);
            // Spawned without a parent, so its pose here is where it appears (in sight, above the enemy); missed at x 24.9.
            GameObject chest = level.GiftChestPrefab = Obj("GiftChest", prefabs, new Vector3(-12f, 16f, 31f));
            chest.AddComponent<GiftChestController>();
            // A 3-unit cube that gives the tap ray something to hit on the chest.
            chest.AddComponent<BoxCollider>().size = new Vector3(3f, 3f, 3f);
            Obj("Chest", Obj("Container", chest.transform).transform).AddComponent<MeshRenderer>();
        }

        // Root (WeaponController, kinematic body) / Model (animator, pick collider on Default) / ROOT/BASE/BOLT/Arrow.
        static GameObject Weapon(int level, Transform prefabs, RuntimeAnimatorController animator)
        {
            // The root has the controller and a kinematic body. The model carries the animator and
            // the collider that picking rays hit.
            GameObject root = Obj("Weapon" + level, prefabs);
            root.AddComponent<WeaponController>();
            Kinematic(root);
            GameObject model = Obj("Model", root.transform);
            model.AddComponent<Animator>().runtimeAnimatorController = animator;
            model.AddComponent<WeaponAnimationController>();
            // 2.5 × 3 × 2.5, raised by 1.5, so it spans 0 to 3 above the model origin.
            // Commands.Drag presses at its centre.
            BoxCollider pick = model.AddComponent<BoxCollider>();
            pick.size = new Vector3(2.5f, 3f, 2.5f);
            pick.center = new Vector3(0f, 1.5f, 0f);
            // A nested chain of empty transforms, ROOT/BASE/BOLT, with the arrow at its end.
            Transform bolt = Obj("BOLT", Obj("BASE", Obj("ROOT", model.transform).transform).transform).transform;
            // The arrow sits 1.5 units up inside that chain.
            GameObject arrow = Obj("Arrow", bolt, new Vector3(0f, 1.5f, 0f));
            arrow.AddComponent<MeshRenderer>();
            // The projectile flies along this child's up: the weapon's forward, toward the enemy.
            GameObject head = Obj("Head", arrow.transform);
            // A 90° turn about x maps the child's local up onto the parent's forward.
            head.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            head.AddComponent<MeshRenderer>();
            Obj("Mesh", model.transform).AddComponent<SkinnedMeshRenderer>();
            // The floating level label carries its own rotation controller.
            GameObject label = Obj("WeaponTextContainer", root.transform);
            label.AddComponent<WeaponTextRotationController>();
            // Shows the level number as plain text.
            Obj("Text", label.transform).AddComponent<TextMeshPro>().text = level.ToString();
            Obj("Flag", label.transform).AddComponent<MeshRenderer>();
            return root;
        }

        // The drag ray's target: root on the slot layer with SlotController and collider, no collider below it.
        static GameObject Slot(string layerName, Transform prefabs)
        {
            // The root alone holds the layer, controller and collider, so a ray on the slot layer
            // hits the root itself.
            GameObject root = Obj(layerName, prefabs);
            root.layer = LayerMask.NameToLayer(layerName);
            root.AddComponent<SlotController>();
            // A flat 3.5 × 0.5 × 3.5 pad.
            root.AddComponent<BoxCollider>().size = new Vector3(3.5f, 0.5f, 3.5f);
            // PlacementPosition shares the slot's layer.
            Obj("PlacementPosition", root.transform).layer = root.layer;
            // Highlight and Lock start inactive.
            Inactive(Obj("Highlight", root.transform));
            Inactive(Obj("Lock", root.transform));
            return root;
        }

        static GameObject Crate(string name, Transform prefabs, RuntimeAnimatorController animator)
        {
            GameObject root = Obj(name, prefabs);
            // Tagged Crate; Commands finds crates through their CrateController with
            // GetComponentInChildren.
            root.tag = "Crate";
            root.AddComponent<CrateController>();
            root.AddComponent<Animator>().runtimeAnimatorController = animator;
            BoxCollider box = root.AddComponent<BoxCollider>();
            box.size = new Vector3(2.5f, 2.5f, 2.5f);
            // The 2.5-unit box is raised by 1.25, so it rests on the crate origin.
            box.center = new Vector3(0f, 1.25f, 0f);
            // The sparkle effect starts inactive.
            Inactive(Obj("fxCrateSparkles", root.transform)).AddComponent<ParticleSystem>();
            Obj("Mesh", root.transform).AddComponent<SkinnedMeshRenderer>();
            return root;
        }

        static GameObject PlayerProjectile(Transform prefabs)
        {
            GameObject root = Obj("PlayerProjectile", prefabs);
            // The projectile is a kinematic trigger on the Projectile layer; its collision is done
            // by overlap, not physics response.
            root.layer = LayerMask.NameToLayer("Projectile");
            root.AddComponent<ProjectileController>();
            root.AddComponent<BoxCollider>().isTrigger = true;
            Kinematic(root);
            Obj("Glow", root.transform).AddComponent<ParticleSystem>();
            Obj("Mesh", root.transform).AddComponent<MeshRenderer>();
            return root;
        }

        static void BuildEnemy(EnemyController enemy)
        {
            GameObject go = enemy.gameObject;
            go.tag = "Enemy";
            // At z 30 in front of the camera, 3 units up; the models below are offset back to
            // ground level.
            go.transform.position = new Vector3(0f, 3f, 30f);
            // Four 0.5 s states, Active0 to Active3, each started by the trigger of the same name.
            go.AddComponent<Animator>().runtimeAnimatorController =
                Controller(("Active0", 0.5f), ("Active1", 0.5f), ("Active2", 0.5f), ("Active3", 0.5f));
            // The target of every arrow and tap shot: on the root, thick along z, with a kinematic body.
            BoxCollider box = go.AddComponent<BoxCollider>();
            // A trigger box 8 wide, 10 tall and 3 deep.
            box.isTrigger = true;
            box.size = new Vector3(8f, 10f, 3f);
            Kinematic(go);
            // The -3 offset cancels the root's height, so the models stand at world y 0.
            GameObject models = Obj("Enemy Models", go.transform, new Vector3(0f, -3f, 0f));
            // 44 enemy models, EnemyModel0 to EnemyModel43, all created inactive.
            for (int i = 0; i < 44; i++)
                Inactive(Obj("EnemyModel" + i, models.transform)).AddComponent<SkinnedMeshRenderer>();
            // The explosion effect starts inactive.
            Inactive(Obj("FX_Explosion_Rubble", go.transform)).AddComponent<ParticleSystem>();
        }

        // ---- HUD: buttons at the top and bottom edges, clear of where the slots, the enemy and the chest appear ----

        static void BuildHud(Scene s, RectTransform canvas, GameObject floatingText)
        {
            // The HUD covers the whole canvas. The top rows sit near y 2370 and 2230, the buy row
            // near 190, and the enemy readouts in the middle column from 2260 down to 2030.
            RectTransform hud = Rect("HUD", canvas, CX, CY, W, H);
            s.Hud = hud.gameObject;
            GameController game = s.GameController;
            // These lambdas read s.Ui when clicked, not now. That is why they work even though
            // Build assigns s.Ui only after BuildHud returns.
            Button gold = Btn("GoldButton", hud, 190f, 2370f, 320f, 100f, () => s.Ui.ShowCurrencyStoreScreenWithGoldTab());
            game.GoldText = Text("GoldText", gold.transform, 190f, 2370f);
            Button crystal = Btn("CrystalButton", hud, 520f, 2370f, 260f, 100f, () => s.Ui.ShowCurrencyStoreScreenWithCrystalTab());
            game.CrystalText = Text("CrystalText", crystal.transform, 520f, 2370f);
            Btn("SettingsButton", hud, 1040f, 2370f, 120f, 120f, () => s.Ui.OnSettingsButtonClicked());
            game.CharacterButton = Btn("CharacterButton", hud, 100f, 2230f, 160f, 160f, () => s.Ui.OnPlayerAvatarClicked());
            game.LevelText = Text("LevelText", game.CharacterButton.transform, 100f, 2230f);
            game.XpImage = Img("XpImage", game.CharacterButton.transform, 100f, 2150f, 146f, 20f);
            Button boost = Btn("SpeedBoostButton", hud, 870f, 2230f, 140f, 140f, () => s.Ui.OnSpeedBoostButtonClicked());
            // A fixed "x2" label with no localization term.
            game.SpeedBoostText = Text("SpeedBoostText", boost.transform, 870f, 2230f, null, "x2");
            game.SpeedBoostDurationText = Text("SpeedBoostDurationText", boost.transform, 870f, 2180f, "TimeLeftMinutesSeconds");
            // The spin button is a GameButton. Its texts are read by show through Texts on this
            // object.
            GameButton spin = Btn<GameButton>("DailySpinButton", hud, 1040f, 2230f, 140f, 140f, () => s.Ui.OnDailySpinButtonClicked());
            Text("ReadyLabel", spin.transform, 1040f, 2230f, null, "READY");
            Text("DurationText", spin.transform, 1040f, 2180f, "NextSpinHoursMinutes");
            spin.gameObject.AddComponent<SpinButtonController>();
            // Damage texts start at "0" until the game writes them.
            game.TapDamageText = Text("TapDamageText", hud, 160f, 1650f, null, "0");
            game.WeaponsDpsText = Text("WeaponsDpsText", hud, 160f, 1600f, null, "0");
            // A zero-size rect holding the DPS meter.
            s.DpsMeter = Rect("DpsMeter", hud, 160f, 1550f).gameObject.AddComponent<DpsMeterController>();
            s.DpsMeter.DpsMeterText = Text("DpsMeterText", s.DpsMeter.transform, 160f, 1550f, null, "0");

            // The buy button sits at bottom centre.
            game.BuyWeaponButton = Btn("BuyWeaponButton", hud, CX, 190f, 420f, 220f, () => s.Ui.OnSpawnWeaponButtonClicked());
            game.BuyWeaponCostText = Text("BuyWeaponCostText", game.BuyWeaponButton.transform, CX, 150f);
            // The weapon name below the buy button is localized with the WeaponLevelName term.
            game.BuyWeaponNameText = Text("BuyWeaponNameText", game.BuyWeaponButton.transform, CX, 240f, "WeaponLevelName");
            // The drop target for deleting a weapon: WeaponController looks for this name under the pointer.
            game.DeleteWeaponButton = s.TrashButton = Btn("TrashButton", hud, CX, 190f, 420f, 220f, null);
            Inactive(s.TrashButton.gameObject);
            game.WeaponStoreButton = Btn("WeaponStoreButton", hud, 960f, 190f, 220f, 220f, () => s.Ui.OnWeaponStoreButtonClicked());
            game.WeaponStoreButton.gameObject.AddComponent<WeaponStoreButtonController>();
            // FreeBg at the end of the Panel/StoreIcon chain is the object that show checks by
            // path to report a free store item.
            Img("FreeBg", Rect("StoreIcon", Rect("Panel", game.WeaponStoreButton.transform, 960f, 190f), 960f, 190f), 1010f, 260f, 80f, 50f);

            EnemyController enemy = s.Enemy;
            enemy.CurBossLevelText = Text("CurBossLevelText", hud, CX, 2260f, "WaveNumber");
            enemy.EnemyNameText = Text("EnemyNameText", hud, CX, 2190f, "EnemyName0");
            enemy.EnemyHealthBar = Img("EnemyHealthBar", hud, CX, 2130f, 500f, 40f);
            enemy.EnemyHealthText = Text("EnemyHealthText", hud, CX, 2130f);
            enemy.PackProgressText = Text("PackProgressText", hud, CX, 2080f);
            enemy.BossTimeBar = Img("BossTimeBar", hud, CX, 2030f, 400f, 30f);
            enemy.BossTimerText = Text("BossTimerText", enemy.BossTimeBar.transform, CX, 2030f);
            // CallBoss and LeaveFight share one rect; CallBoss starts inactive.
            enemy.CallBossButton = Btn("CallBossButton", hud, 930f, 1800f, 240f, 100f, () => s.Enemy.OnCallBossClicked());
            Inactive(enemy.CallBossButton.gameObject).AddComponent<CallBossButtonController>();
            enemy.LeaveFightButton = Btn("LeaveFightButton", hud, 930f, 1800f, 240f, 100f, () => s.Enemy.OnLeaveFightClicked());
            enemy.CurAvatar = Rect("CurAvatar", hud, 200f, 2080f).gameObject;
            // Eleven avatar images, Avatar0 to Avatar10, all starting hidden.
            for (int i = 0; i < 11; i++)
                Inactive(Img("Avatar" + i, enemy.CurAvatar.transform, 200f, 2080f, 100f, 100f).gameObject);
            // Each container is stored both on the enemy, which fills it, and on the Scene, which
            // Commands polls.
            s.GoldTexts = enemy.FloatingGoldTextContainer = Floating("FloatingGoldText", hud, CX, 1750f, floatingText);
            s.PlayerHitTexts = enemy.FloatingPlayerTextContainer = Floating("FloatingPlayerText", hud, 470f, 1600f, floatingText);
            s.WeaponHitTexts = enemy.FloatingWeaponTextContainer = Floating("FloatingWeaponText", hud, 660f, 1600f, floatingText);
        }

        /// <summary>
        /// A zero-size rect holding a container that spawns copies of the given prefab.
        /// </summary>
        static ScrollingTextContainer Floating(string name, Transform parent, float x, float y, GameObject prefab)
        {
            ScrollingTextContainer container = Rect(name, parent, x, y).gameObject.AddComponent<ScrollingTextContainer>();
            container.TextPrefab = prefab;
            return container;
        }

        /// <summary>
        /// Floating-text template. Collect in Commands reads the Text child through
        /// GetComponentInChildren.
        /// </summary>
        static GameObject FloatingTextPrefab(Transform prefabs)
        {
            RectTransform item = Rect("FloatingText", prefabs, 0f, 0f);
            item.gameObject.AddComponent<FloatingTextController>();
            item.gameObject.AddComponent<CanvasGroup>();
            Text("Text", item, 0f, 0f);
            return item.gameObject;
        }

        // ---- the 15 screens: children of UiController, each inactive with a CanvasGroup; Tutorial last (drawn on top) ----

        static void BuildScreens(Scene s, RectTransform root, Transform prefabs, RewardManager rewards)
        {
            // Creation order is sibling order, so later screens draw on top; OpenScreens in
            // Commands lists them from the last one backward.
            SettingsScreenController settings = Screen<SettingsScreenController>(root, "SettingsScreen");
            // Sound and music use the same slider layout at two heights.
            settings.SoundSlider = Slider("SoundSlider", settings.transform, 1500f, () => settings.ToggleSound());
            settings.MusicSlider = Slider("MusicSlider", settings.transform, 1350f, () => settings.ToggleMusic());
            settings.LanguageDropdown = Rect("LanguageDropdown", settings.transform, CX, 1200f, 500f, 100f).gameObject.AddComponent<TMP_Dropdown>();
            // The listener ignores the new value, so the handler reads the dropdown itself.
            settings.LanguageDropdown.onValueChanged.AddListener(v => settings.OnLanguageValueChanged());
            Btn("MediationTestSuiteButton", settings.transform, CX, 1050f, 500f, 100f, () => settings.OnMediationTestSuiteButtonClicked());
            // Calls the shared InAppPurchases instance, not a method on the screen.
            Btn("RestorePurchasesButton", settings.transform, CX, 900f, 500f, 100f, () => InAppPurchases.Instance.RestorePurchases());

            DailySpinScreenController spin = Screen<DailySpinScreenController>(root, "DailySpinScreen");
            // One curve from (0,0) to (1,1) that starts with slope 2 and ends flat, so it slows
            // toward the end.
            spin.AnimationCurves = new List<AnimationCurve> { new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(1f, 1f, 0f, 0f)) };
            RectTransform spinMode = Rect("SpinModeContainer", spin.transform, CX, CY);
            spin.SpinModeContainer = spinMode.gameObject;
            // The spinner sits above the spin button, inside the spin-mode container.
            Rect("Wheel", Rect("Spinner", spinMode, CX, 1400f, 800f, 800f), CX, 1400f, 800f, 800f);
            spin.SpinButton = Btn("SpinButton", spinMode, CX, 800f, 400f, 140f, () => spin.OnSpinButtonPressed());
            RectTransform claimMode = Rect("ClaimRewardModeContainer", spin.transform, CX, CY);
            // The claim view starts inactive, so the spin view is shown first.
            spin.ClaimRewardModeContainer = Inactive(claimMode.gameObject);
            spin.RewardVisualContainer = Img("RewardVisualContainer", claimMode, CX, 1400f, 500f, 500f);
            spin.RewardVisual = Img("RewardVisual", spin.RewardVisualContainer.transform, CX, 1400f, 300f, 300f);
            spin.RewardText = Text("RewardText", claimMode, CX, 1100f);
            Btn("ClaimButton", claimMode, CX, 800f, 400f, 140f, () => spin.OnClaimRewardButtonClicked());
            // Template for a wheel slice. Its amount text gets Localize with no term, because the
            // code sets the value.
            RectTransform slice = Rect("GiftSlice", prefabs, 0f, 0f);
            Img("GiftVisual", slice, 0f, 100f, 120f, 120f);
            Text("AmountText", slice, 0f, 0f, "");
            spin.GiftSlicePrefab = slice.gameObject;

            // Character screen: level and XP readouts, lifetime stats, and the prestige labels and
            // button.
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
            // The tap-to-prestige labels and the prerequisite labels share the same heights.
            character.TapToPrestigeLabel1 = Text("TapToPrestigeLabel1", c, CX, 1300f, null, "TAP TO PRESTIGE");
            character.TapToPrestigeLabel2 = Text("TapToPrestigeLabel2", c, CX, 1240f, "PrestigeTapBoost");
            character.PrerequisiteLabel1 = Text("PrerequisiteLabel1", c, CX, 1300f, "PrestigeNextBoost");
            character.PrerequisiteLabel2 = Text("PrerequisiteLabel2", c, CX, 1240f, "PrestigeRequiredLevel");
            character.PrerequisiteLabel3 = Text("PrerequisiteLabel3", c, CX, 1180f, "PrestigeBoostHint");
            character.PrestigeButton = Btn("PrestigeButton", c, CX, 1000f, 400f, 140f, () => character.OnPrestigeButtonClicked());

            // Speed boost screen: remaining-time bar and text, and a watch-ad button.
            SpeedBoostScreenController boost = Screen<SpeedBoostScreenController>(root, "SpeedBoostScreen");
            boost.RemainingDurationFill = Img("RemainingDurationFill", boost.transform, CX, 1400f, 700f, 40f);
            boost.RemainingDurationText = Text("RemainingDurationText", boost.transform, CX, 1300f, "SpeedBoostTimeLeft");
            Btn("WatchAdButton", boost.transform, CX, 1000f, 400f, 140f, () => boost.OnSpeedBoostWithAdButtonClicked());

            // The screen is also stored on the UiController, which uses it directly.
            WeaponStoreScreenController store = s.Ui.WeaponStoreScreen = Screen<WeaponStoreScreenController>(root, "WeaponStoreScreen");
            store.Container = Rect("Container", store.transform, CX, 1300f, 1000f, 1500f);
            store.WeaponStoreItemPrefab = WeaponStoreItemPrefab(prefabs);

            // Welcome screen: offline duration, earnings and waves passed.
            WelcomeScreenController welcome = Screen<WelcomeScreenController>(root, "WelcomeScreen");
            welcome.OfflineDurationText = Text("OfflineDurationText", welcome.transform, CX, 1500f, "OfflineDuration");
            welcome.OfflineEarningsText = Text("OfflineEarningsText", welcome.transform, CX, 1400f);
            welcome.PassedLevelText = Text("PassedLevelText", welcome.transform, CX, 1300f, "OfflineWavesPassed");

            // Free upgrade screen: current and upgraded weapon images and levels, with watch-ad
            // and no-thanks buttons.
            FreeUpgradeScreenController upgrade = Screen<FreeUpgradeScreenController>(root, "FreeUpgradeScreen");
            upgrade.CurrentLevelWeapon = Img("CurrentLevelWeapon", upgrade.transform, 350f, 1450f, 250f, 250f);
            upgrade.UpgradedLevelWeapon = Img("UpgradedLevelWeapon", upgrade.transform, 775f, 1450f, 250f, 250f);
            upgrade.CurrentLevelText = Text("CurrentLevelText", upgrade.transform, 350f, 1280f, "FreeUpgradeCurrentLevel");
            upgrade.UpgradedLevelText = Text("UpgradedLevelText", upgrade.transform, 775f, 1280f, "FreeUpgradeUpgradedLevel");
            Btn("WatchAdButton", upgrade.transform, CX, 1050f, 400f, 140f, () => upgrade.OnWatchAdButtonClicked());
            Btn("NoThanksButton", upgrade.transform, CX, 880f, 400f, 100f, () => upgrade.OnCloseButtonClicked());

            // Stored on the RewardManager, which reaches the daily reward screen through this
            // field.
            DailyRewardScreenController daily = rewards.DailyRewardScreen = Screen<DailyRewardScreenController>(root, "DailyRewardScreen");
            daily.Container = Rect("Container", daily.transform, CX, 1300f, 1000f, 1500f);
            // Three templates with the same layout, each named after its use.
            daily.CurrentRewardPrefab = DailyRewardItemPrefab("CurrentReward", prefabs);
            daily.EarnedRewardPrefab = DailyRewardItemPrefab("EarnedReward", prefabs);
            daily.UnearnedRewardPrefab = DailyRewardItemPrefab("UnearnedReward", prefabs);

            // Claim reward screen: reward image, texts, and claim and watch-ad buttons.
            ClaimRewardScreenController claim = Screen<ClaimRewardScreenController>(root, "ClaimRewardScreen");
            claim.RewardVisual = Img("RewardVisual", claim.transform, CX, 1450f, 300f, 300f);
            claim.RewardText = Text("RewardText", claim.transform, CX, 1250f);
            claim.IncreasedRewardText = Text("IncreasedRewardText", claim.transform, CX, 1150f);
            Btn("ClaimButton", claim.transform, CX, 950f, 400f, 140f, () => claim.OnClaimRewardButtonClicked());
            Btn("WatchAdButton", claim.transform, CX, 780f, 400f, 140f, () => claim.OnWatchAdButtonClicked());

            // New merge screen: two merged images, an effect, and the name and DPS texts.
            NewMergeScreenController merge = Screen<NewMergeScreenController>(root, "NewMergeScreen");
            merge.MergedVisual1 = Img("MergedVisual1", merge.transform, CX - 200f, 1450f, 250f, 250f).rectTransform;
            merge.MergedVisual2 = Img("MergedVisual2", merge.transform, CX + 200f, 1450f, 250f, 250f).rectTransform;
            merge.Effect = Img("Effect", merge.transform, CX, 1450f, 400f, 400f).gameObject;
            merge.NameText = Text("NameText", merge.transform, CX, 1200f);
            merge.DpsText = Text("DpsText", merge.transform, CX, 1120f);

            CurrencyStoreScreenController currency = Screen<CurrencyStoreScreenController>(root, "CurrencyStoreScreen");
            // Crystal starts selected and gold does not. Both tabs join one ToggleGroup on the
            // screen.
            currency.GoldButton = Tab("GoldTab", currency.transform, 350f, false, currency.OnGoldToggleChanged);
            currency.CrystalButton = Tab("CrystalTab", currency.transform, 775f, true, currency.OnCrystalToggleChanged);
            currency.GoldButton.group = currency.CrystalButton.group = currency.gameObject.AddComponent<ToggleGroup>();
            currency.GoldPanel = Rect("GoldPanel", currency.transform, CX, 1200f, 1000f, 1200f);
            currency.GoldPanelContainer = Rect("Container", currency.GoldPanel, CX, 1200f, 1000f, 1200f);
            // Both panels have a "Title" text and a "Container" rect. show therefore lists
            // repeated controls as NAME#N, and click uses the same numbering.
            Text("Title", currency.GoldPanel, CX, 1780f, null, "GOLD PACKS");
            currency.CrystalPanel = Rect("CrystalPanel", currency.transform, CX, 1200f, 1000f, 1200f);
            currency.CrystalPanelContainer = Rect("Container", currency.CrystalPanel, CX, 1200f, 1000f, 1200f);
            Text("Title", currency.CrystalPanel, CX, 1780f, null, "CRYSTAL PACKS");
            currency.CurrencyStoreItemPrefab = CurrencyStoreItemPrefab(prefabs);

            // Rate game screen: rate and later buttons.
            RateGameScreenController rate = Screen<RateGameScreenController>(root, "RateGameScreen");
            Btn("RateButton", rate.transform, CX, 1100f, 400f, 140f, () => rate.OnRateButtonClicked());
            Btn("LaterButton", rate.transform, CX, 930f, 400f, 140f, () => rate.OnRateLaterButtonClicked());

            // Neither prestige screen nor the tutorial gets the standard close button.
            PrestigeConfirmationScreen confirm = Screen<PrestigeConfirmationScreen>(root, "PrestigeConfirmationScreen", false);
            // The description's term is set, so Text added a LocalizationParamsManager, and the
            // screen takes it from the label.
            confirm.DescriptionParamsManager = Text("DescriptionText", confirm.transform, CX, 1400f, "PrestigeConfirmDescription")
                .GetComponent<LocalizationParamsManager>();
            confirm.PrestigeButton = Btn<GameButton>("PrestigeButton", confirm.transform, CX, 1100f, 400f, 140f,
                () => confirm.OnPrestigeConfirmationButtonClicked());
            confirm.ContinueGameButton = Btn<GameButton>("ContinueGameButton", confirm.transform, CX, 930f, 400f, 140f,
                () => confirm.OnCloseButtonClicked());
            // Both confirmation buttons start inactive.
            Inactive(confirm.PrestigeButton.gameObject);
            Inactive(confirm.ContinueGameButton.gameObject);

            PrestigeDoneScreen done = Screen<PrestigeDoneScreen>(root, "PrestigeDoneScreen", false);
            done.DescriptionParamsManager = Text("DescriptionText", done.transform, CX, 1400f, "PrestigeDoneDescription")
                .GetComponent<LocalizationParamsManager>();
            done.CloseButton = Btn<GameButton>("CloseButton", done.transform, CX, 1000f, 400f, 140f, () => done.OnCloseButtonClicked());
            // The close button exists but starts non-interactable; show marks it "(off)".
            done.CloseButton.interactable = false;

            TutorialScreenController tutorial = Screen<TutorialScreenController>(root, "TutorialScreen", false);
            // The tutorial shares the canvas Blocker and the canvas transform.
            tutorial.Blocker = s.Ui.Blocker;
            tutorial.CanvasTransform = s.Canvas;
            RectTransform description = Rect("DescriptionContainer", tutorial.transform, CX, 1700f, 900f, 300f);
            // Reflection by field name: these names must match the controller's private fields
            // exactly, or Set throws while building.
            Set(tutorial, "DescriptionContainer", description.gameObject);
            Set(tutorial, "TutorialText", Text("TutorialText", description, CX, 1700f, ""));
            // The tutorial's OK button calls OnTutorialCompleted.
            Set(tutorial, "OkButton", Btn("OkButton", tutorial.transform, CX, 1450f, 300f, 120f, () => tutorial.OnTutorialCompleted()).gameObject);
            RectTransform hands = Rect("Hands", tutorial.transform, 0f, 0f);
            // Both tutorial hands start hidden.
            Set(tutorial, "Hand1", Inactive(Img("Hand1", hands, 0f, 0f, 120f, 120f).gameObject));
            Set(tutorial, "Hand2", Inactive(Img("Hand2", hands, 0f, 0f, 120f, 120f).gameObject));
        }

        /// <summary>
        /// Each screen covers the full canvas, gets a CanvasGroup and its controller, and
        /// optionally a close button at the top right. It is made inactive only after everything is
        /// added.
        /// </summary>
        static T Screen<T>(RectTransform root, string name, bool closeButton = true) where T : BaseScreenController
        {
            RectTransform rt = Rect(name, root, CX, CY, W, H);
            rt.gameObject.AddComponent<CanvasGroup>();
            T screen = rt.gameObject.AddComponent<T>();
            if (closeButton)
                Btn("CloseButton", rt, 1000f, 1950f, 120f, 120f, () => screen.OnCloseButtonClicked());
            Inactive(rt.gameObject);
            return screen;
        }

        // A 0..1 whole-number slider with its on/off icon (SpriteSwapper) beside it.
        static Slider Slider(string name, Transform parent, float y, UnityAction toggle)
        {
            // The icon name swaps "Slider" for "Icon": SoundSlider gets SoundIcon, with the
            // sprites SoundIconOn and SoundIconOff.
            Image icon = Img(name.Replace("Slider", "Icon"), parent, 300f, y, 100f, 100f);
            SpriteSwapper swapper = icon.gameObject.AddComponent<SpriteSwapper>();
            Set(swapper, "EnabledSprite", art.GetSprite(icon.name + "On"));
            // The disabled sprite is also the icon's starting sprite.
            Set(swapper, "DisabledSprite", icon.sprite = art.GetSprite(icon.name + "Off"));
            Slider slider = Rect(name, parent, 700f, y, 400f, 80f).gameObject.AddComponent<Slider>();
            // With whole numbers on the 0 to 1 range, the value is 0 or 1.
            slider.wholeNumbers = true;
            // Listeners run in the order added: the screen's toggle first, then the icon swap. The
            // icon shows "on" only for value 1.
            slider.onValueChanged.AddListener(v => toggle());
            slider.onValueChanged.AddListener(v => swapper.SetEnabled(v > 0.5f));
            return slider;
        }

        static TabButton Tab(string name, Transform parent, float x, bool on, UnityAction<bool> changed)
        {
            // An image with raycast on, so the tab is hit-testable.
            TabButton tab = Img(name, parent, x, 1900f, 400f, 120f, true).gameObject.AddComponent<TabButton>();
            // isOn is set before the listener is added, so the starting state does not call the
            // handler.
            tab.isOn = on;
            tab.onValueChanged.AddListener(changed);
            // The label is the tab name without "Tab": "Gold" and "Crystal".
            Text("Label", tab.transform, x, 1900f, null, name.Replace("Tab", ""));
            return tab;
        }

        // ---- item prefabs (their buttons call the item's own controller: Instantiate points the listener at the copy) ----

        static GameObject WeaponStoreItemPrefab(Transform prefabs)
        {
            // Store row template.
            RectTransform item = Rect("WeaponStoreItem", prefabs, 0f, 0f, 1000f, 200f);
            WeaponStoreItemController controller = item.gameObject.AddComponent<WeaponStoreItemController>();
            controller.WeaponVisual = Img("WeaponVisual", item, -400f, 0f, 150f, 150f);
            controller.NameText = Text("NameText", item, -150f, 50f, "WeaponLevelName");
            controller.DpsText = Text("DpsText", item, -150f, 0f);
            controller.RateOfFireText = Text("RateOfFireText", item, -150f, -50f);
            controller.CritChanceText = Text("CritChanceText", item, 50f, 0f);
            controller.CritMultiplierText = Text("CritMultiplierText", item, 50f, -50f);
            // The purchase and watch buttons share one position.
            controller.PurchaseButton = Btn("PurchaseButton", item, 350f, 0f, 250f, 120f, controller.OnPurchaseWeaponClicked);
            controller.CostText = Text("CostText", controller.PurchaseButton.transform, 370f, 0f);
            controller.CostIcon = Img("CostIcon", controller.PurchaseButton.transform, 270f, 0f, 50f, 50f);
            // The controller's WatchButton field holds the button's Image, not the Button.
            controller.WatchButton = Btn("WatchButton", item, 350f, 0f, 250f, 120f, controller.OnWatchAdButtonClicked).GetComponent<Image>();
            // The free badge sits at the row's top right.
            controller.FreeIcon = Img("FreeIcon", item, 450f, 70f, 80f, 40f);
            return item.gameObject;
        }

        static GameObject CurrencyStoreItemPrefab(Transform prefabs)
        {
            // Currency pack template: gold and crystal backgrounds, an image, an amount, and a buy
            // button.
            RectTransform item = Rect("CurrencyStoreItem", prefabs, 0f, 0f, 300f, 400f);
            CurrencyStoreItemController controller = item.gameObject.AddComponent<CurrencyStoreItemController>();
            controller.GoldBg = Img("GoldBg", item, 0f, 0f, 300f, 400f);
            controller.CrystalBg = Img("CrystalBg", item, 0f, 0f, 300f, 400f);
            controller.Visual = Img("Visual", item, 0f, 60f, 200f, 200f);
            controller.AmountText = Text("AmountText", item, 0f, -80f);
            // The buy button is made inline; its cost text is placed under it.
            controller.CostText = Text("CostText", Btn("BuyPackButton", item, 0f, -160f, 250f, 80f, controller.OnPurchaseItemClicked).transform, 0f, -160f);
            return item.gameObject;
        }

        static GameObject DailyRewardItemPrefab(string name, Transform prefabs)
        {
            // One layout used for the current, earned and unearned day templates, told apart only
            // by name.
            RectTransform item = Rect(name, prefabs, 0f, 0f, 180f, 220f);
            DailyRewardItemController controller = item.gameObject.AddComponent<DailyRewardItemController>();
            controller.DayText = Text("DayText", item, 0f, 80f);
            controller.RewardVisual = Img("RewardVisual", item, 0f, 0f, 120f, 120f);
            controller.RewardText = Text("RewardText", item, 0f, -80f, "");
            return item.gameObject;
        }

        // ---- small helpers ----

        static T Root<T>(string name) where T : Component
        {
            // Made inactive at once and queued in roots, so Awake order follows the order of Root
            // calls.
            GameObject go = new GameObject(name);
            roots.Add(Inactive(go));
            // An existing component is reused, as with Transform, and is never added twice.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>
        /// Keeps the local pose: the object is parented without keeping its world position, then
        /// placed at localPosition.
        /// </summary>
        static GameObject Obj(string name, Transform parent, Vector3 localPosition = default(Vector3))
        {
            GameObject go = new GameObject(name);
            // New objects are active themselves but take the state of their parent; those under
            // Prefabs stay inactive.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>
        /// Returns its argument so it can be nested in expressions.
        /// </summary>
        static GameObject Inactive(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// The body is moved only by code, with no gravity.
        /// </summary>
        static void Kinematic(GameObject go)
        {
            Rigidbody body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
        }

        /// <summary>
        /// 22050 samples at 44100 Hz, mono: each clip is 0.5 s long.
        /// </summary>
        static AudioClip Clip(string name) => AudioClip.Create(name, 22050, 1, 44100, false);

        // An animator controller with the default state Idle; each trigger starts the state (and clip) of its name.
        static RuntimeAnimatorController Controller(params (string name, float length)[] states)
        {
            // Each row gives the state and its trigger the same name, with a clip of the given
            // length.
            var rows = new (string, string, AnimationClip)[states.Length];
            for (int i = 0; i < states.Length; i++)
                rows[i] = (states[i].name, states[i].name, new AnimationClip(states[i].name, states[i].length));
            return new RuntimeAnimatorController("Idle", rows);
        }

        // A UI object at a screen-pixel position, with a size for hit tests (0 x 0: never hit).
        static RectTransform Rect(string name, Transform parent, float x, float y, float w = 0f, float h = 0f)
        {
            // Sets the world position, not the anchored position. Under the screen-space canvas
            // this equals the screen pixel.
            RectTransform rt = new GameObject(name).AddComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.position = new Vector3(x, y, 0f);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        // Only buttons and the Blocker catch the pointer; other graphics let it through to the world.
        static Image Img(string name, Transform parent, float x, float y, float w, float h, bool raycast = false)
        {
            // Every image looks up a sprite by its own object name.
            Image image = Rect(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
            image.sprite = art.GetSprite(name);
            image.raycastTarget = raycast;
            return image;
        }

        // A text; with a term ("" for one the code sets) it also gets Localize and a LocalizationParamsManager for its {[parameters]}.
        static TextMeshProUGUI Text(string name, Transform parent, float x, float y, string term = null, string text = "")
        {
            // Every text is 300 × 60 and never takes a raycast, so presses pass through to the
            // button or world below.
            TextMeshProUGUI label = Rect(name, parent, x, y, 300f, 60f).gameObject.AddComponent<TextMeshProUGUI>();
            label.raycastTarget = false;
            label.text = text;
            // A null term means plain text. An empty term adds Localize without a Term for
            // code-set text. Any other term is assigned. In both term cases a
            // LocalizationParamsManager is added.
            if (term != null)
            {
                label.gameObject.AddComponent<LocalizationParamsManager>();
                Localize localize = label.gameObject.AddComponent<Localize>();
                if (term.Length > 0)
                    localize.Term = term;
            }
            return label;
        }

        // Scene buttons get a delegate of their own (a persistent call): a RemoveListener of the same method
        // on the same button at run time (the tutorial does this) leaves it in place, as in Unity.
        static T Btn<T>(string name, Transform parent, float x, float y, float w, float h, UnityAction click) where T : Button
        {
            // The button sits on a raycast image of the same size, which is what pointer hits land
            // on.
            T button = Img(name, parent, x, y, w, h, true).gameObject.AddComponent<T>();
            // A null click, as for TrashButton, leaves the button with no listener.
            if (click != null)
                button.onClick.AddListener(click);
            return button;
        }

        /// <summary>
        /// The plain Button form of the generic helper.
        /// </summary>
        static Button Btn(string name, Transform parent, float x, float y, float w, float h, UnityAction click) =>
            Btn<Button>(name, parent, x, y, w, h, click);

        // For [SerializeField] private fields, which the scene sets and code cannot.
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
