/*
 * Runs a step-by-step tutorial overlay driven by the persistent tutorialState value. SetTutorial
 * reads the current state and either shows a localized message with the OK button, or picks a
 * target object, animates a circular hole in the blocker's mask material around it and points a
 * hand sprite at it. Listeners added to target buttons, and a tap during TapExplanation, call
 * OnTutorialCompleted, which strips the tutorial components from the target and starts
 * NextTutorialRoutine; that routine advances the state two frames later and calls SetTutorial
 * again. The static TargetObject carries the current target from SetTutorial to the next cleanup.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using mobi.garnodor.data;
using mobi.garnodor.ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.screen
{
    public class TutorialScreenController : BaseScreenController
    {
        /// <summary>
        /// Canvas width that a scaleWithAspect mask radius is measured against in AnimateMask.
        /// </summary>
        private static readonly float ReferenceWidth = 1125f;

        /// <summary>
        /// Static, so its value outlives this screen being disabled and is shared by every
        /// instance; ClearTutorialComponentsOfTarget undoes whatever SetTutorial added to it.
        /// </summary>
        public static GameObject TargetObject;

        public GameObject Blocker;
        public RectTransform CanvasTransform;

        [SerializeField] private GameObject DescriptionContainer;
        private GameDataController gd;
        [SerializeField] private GameObject Hand1;
        [SerializeField] private GameObject Hand2;
        private Material maskMaterial;
        [SerializeField] private GameObject OkButton;
        [SerializeField] private TextMeshProUGUI TutorialText;
        private Localize tutorialLocalize;
        private Camera mainCamera;

        private void Awake()
        {
            maskMaterial = Blocker.GetComponent<Image>().material;
            tutorialLocalize = TutorialText.GetComponent<Localize>();
            mainCamera = Camera.main;
        }

        private void Start()
        {
            // gd is assigned only here, so Update and OnTutorialCompleted rely on Start having run
            // first.
            gd = GameDataController.Instance;
            maskMaterial = Blocker.GetComponent<Image>().material;
            mainCamera = Camera.main;
        }

        public void OnTutorialCompleted()
        {
            // Cleanup must run before TargetObject is overwritten below, or the previous target
            // would keep its Canvas, raycaster and listeners.
            ClearTutorialComponentsOfTarget();

            // Text-only steps set no target in SetTutorial, so TargetObject stays the OK button;
            // SetTutorial's check against OkButton then adds no Canvas to it.
            TargetObject = OkButton;

            var state = gd.persistentData.persistentPlayerData.tutorialState;
            var isFinished = false;

            // In StoreButton nothing more happens here; only the target cleanup above takes
            // effect.
            if (state != TutorialState.StoreButton)
            {
                if (state == TutorialState.Prestige2)
                {
                    gd.persistentData.persistentPlayerData.tutorialState = TutorialState.Finished;
                    isFinished = true;
                }

                if (state == TutorialState.TapExplanation)
                {
                    gd.persistentData.persistentPlayerData.tutorialState = TutorialState.MainTutorialFinished;
                }

                // The state is read again because the two branches above may have changed it.
                state = gd.persistentData.persistentPlayerData.tutorialState;

                // Example: in TapExplanation the state becomes MainTutorialFinished, this test
                // fails, isFinished is false and all screens are hidden; most other steps start
                // the coroutine and leave this screen open.
                if (state != TutorialState.MainTutorialFinished &&
                    state != TutorialState.TapExplanation &&
                    state < TutorialState.TotalSteps)
                {
                    StartCoroutine(NextTutorialRoutine());
                    return;
                }

                // When Prestige2 has just been finished and the coroutine is not started, the
                // screens are left as they are.
                if (isFinished == false)
                {
                    UiController.Instance.HideAllScreens();
                }
            }
        }

        private void ClearTutorialComponentsOfTarget()
        {
            // Unity's bool conversion also treats a destroyed object as missing.
            if (TargetObject)
            {
                // The raycaster is removed at once, before the Canvas, because a GraphicRaycaster
                // depends on a Canvas.
                if (TargetObject.GetComponent<GraphicRaycaster>())
                    DestroyImmediate(TargetObject.GetComponent<GraphicRaycaster>());
                if (TargetObject.GetComponent<Canvas>())
                    Destroy(TargetObject.GetComponent<Canvas>());

                // Only the runtime listeners this class added are removed; the target's other
                // listeners stay.
                if (TargetObject.GetComponent<Button>())
                {
                    TargetObject.GetComponent<Button>().onClick.RemoveListener(OnTutorialCompleted);
                    TargetObject.GetComponent<Button>().onClick.RemoveListener(ClearTutorialComponentsOfTarget);
                }

                if (TargetObject.GetComponent<WeaponController>())
                    TargetObject.GetComponent<WeaponController>().IsTargetOfTutorial = false;
            }
        }

        private void OnDisable()
        {
            // Moves the mask hole off screen so the blocker is whole the next time it is drawn.
            ClearMask();
        }

        private void Update()
        {
            // Any press of the left mouse button or a touch counts, wherever it lands, while the
            // state is TapExplanation.
            if (Input.GetMouseButtonDown(0) && gd.persistentData.persistentPlayerData.tutorialState == TutorialState.TapExplanation)
            {
                OnTutorialCompleted();
                HandController.Instance.HideHand();
            }
        }

        private IEnumerator NextTutorialRoutine()
        {
            // Reads the singleton directly instead of the gd field.
            var gd = GameDataController.Instance;

            // Wait 2 frames for all components to set their effects to platform. Such as statisfy, Button's OnClick() e.t.c
            yield return null; // Wait for next frame. Unity's function. So we have to hard code this
            yield return null;

            // Advances to the next enum member, so the steps run in declaration order of
            // TutorialState.
            gd.persistentData.persistentPlayerData.tutorialState++;

            // Reaching MainTutorialFinished or TotalSteps ends the run: the screen is not shown
            // again and no step is set up.
            if (gd.persistentData.persistentPlayerData.tutorialState != TutorialState.MainTutorialFinished &&
                gd.persistentData.persistentPlayerData.tutorialState < TutorialState.TotalSteps)
            {
                UiController.Instance.ShowTutorialScreen();
                SetTutorial();
            }
        }

        public void SetTutorial()
        {
            tutorialLocalize = TutorialText.GetComponent<Localize>();
            var curTutorialType = GameDataController.Instance.persistentData.persistentPlayerData.tutorialState;
            var dragMovementValue = Vector2.zero;
            var needToWaitOneFrame = false;

            var width = CanvasTransform.rect.width;
            var height = CanvasTransform.rect.height;

            // Every step starts from a clean overlay: no hands, no OK button and empty text.
            Hand1.SetActive(false);
            Hand2.SetActive(false);
            OkButton.SetActive(false);
            TutorialText.text = "";

            if (curTutorialType == TutorialState.Welcome1)
            {
                tutorialLocalize.SetTerm("TutorialWelcome1");
                OkButton.SetActive(true);
            }
            else if (curTutorialType == TutorialState.Welcome2)
            {
                tutorialLocalize.SetTerm("TutorialWelcome2");
                OkButton.SetActive(true);
            }
            else if (curTutorialType == TutorialState.PurchaseWeapon1)
            {
                Hand2.SetActive(true);

                // The weapon buy button is found through the object tagged GameController; its
                // click completes the step.
                TargetObject = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().BuyWeaponButton.gameObject;
                TargetObject.GetComponent<Button>().onClick.AddListener(OnTutorialCompleted);

                // A small hole, scaled with the canvas width, around the button.
                SetMask(GetTargetViewportPosition(TargetObject), 0.1f, true);
            }
            else if (curTutorialType == TutorialState.PurchaseWeapon2)
            {
                Hand2.SetActive(true);

                TargetObject = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().BuyWeaponButton.gameObject;
                TargetObject.GetComponent<Button>().onClick.AddListener(OnTutorialCompleted);

                SetMask(GetTargetViewportPosition(TargetObject), 0.1f, true);
            } else if (curTutorialType == TutorialState.MergeWeapons1){
                tutorialLocalize.SetTerm("TutorialMergeWeapons1");
                OkButton.SetActive(true);
            }
            else if (curTutorialType == TutorialState.MergeWeapons2)
            {
                // The first weapon is flagged so its controller can treat it as the tutorial
                // target, and it is dragged toward merge slot 1.
                TargetObject = GameDataController.Instance.GetFirstWeapon().model;
                TargetObject.GetComponent<WeaponController>().IsTargetOfTutorial = true;

                Hand1.SetActive(true);

                var target = GameDataController.Instance.persistentData.MergeSlots[1].model;
                var firstWeaponViewportPos = GetTargetViewportPosition(TargetObject);
                var targetSlotViewportPos = GetTargetViewportPosition(target);
                // The hole is centered halfway between weapon and slot and sized from their
                // distance, so both sit inside it.
                SetMask((firstWeaponViewportPos + targetSlotViewportPos) / 2, Utils.CalculateViewportDistance(firstWeaponViewportPos, targetSlotViewportPos, width, height));

                // Offset in viewport units (0 to 1 on each axis); MoveHandRoutine converts it to
                // canvas units.
                dragMovementValue = targetSlotViewportPos - firstWeaponViewportPos;
            }
            else if (curTutorialType == TutorialState.Placement1)
            {
                tutorialLocalize.SetTerm("TutorialPlacement1");
                OkButton.SetActive(true);
            }
            else if (curTutorialType == TutorialState.Placement2)
            {
                TargetObject = GameDataController.Instance.GetFirstWeapon().model;
                TargetObject.GetComponent<WeaponController>().IsTargetOfTutorial = true;

                Hand2.SetActive(true);

                var firstWeaponViewportPos = GetTargetViewportPosition(TargetObject);
                var targetSlotViewportPos = GetTargetViewportPosition(GameDataController.Instance.persistentData.PlatformSlots[1].model);

                SetMask((firstWeaponViewportPos + targetSlotViewportPos) / 2, Utils.CalculateViewportDistance(firstWeaponViewportPos, targetSlotViewportPos, width, height));

                dragMovementValue = targetSlotViewportPos - firstWeaponViewportPos;
            }
            else if (curTutorialType == TutorialState.CrateSpawn)
            {
                // Finds one object tagged Crate; the radius stays in viewport units since
                // scaleWithAspect is left false.
                TargetObject = GameObject.FindGameObjectWithTag("Crate");
                TargetObject.GetComponent<CrateController>().IsTargetOfTutorial = true;

                Hand2.SetActive(true);

                SetMask(GetTargetViewportPosition(TargetObject), 0.1f);
            }
            else if (curTutorialType == TutorialState.StoreButton)
            {
                Hand2.SetActive(true);

                TargetObject = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().WeaponStoreButton.gameObject;

                SetMask(GetTargetViewportPosition(TargetObject), 0.1f, true);
                // This step only cleans up on click, because OnTutorialCompleted does nothing in
                // StoreButton; the store screen moves the tutorial on. The cleanup also removes
                // this listener.
                TargetObject.GetComponent<Button>().onClick.AddListener(ClearTutorialComponentsOfTarget);
            }
            else if (curTutorialType == TutorialState.PurchaseFromStore)
            {
                // This step has no mask hole, and the hand is placed after
                // SetHandPositionRoutine's ten-frame wait rather than at once.
                needToWaitOneFrame = true;
                ClearMask();

                Hand2.SetActive(true);

                TargetObject = UiController.Instance.GetComponentInChildren<WeaponStoreScreenController>()
                                   .FirstItemForTutorial.GetComponent<WeaponStoreItemController>()
                                   .PurchaseButton.gameObject;
                // Close tutorial after purchased
                TargetObject.GetComponent<Button>().onClick.AddListener(OnTutorialCompleted);
            }
            else if (curTutorialType == TutorialState.TapExplanation)
            {
                // Uses the shared HandController instead of Hand1 or Hand2; Update completes this
                // step on the next tap.
                TargetObject = GameObject.FindGameObjectWithTag("Enemy");
                tutorialLocalize.SetTerm("TutorialTapExplanation");

                HandController.Instance.ShowHand(TargetObject, Vector2.zero, 0.2f);

                OkButton.SetActive(true);

                SetMask(GetTargetViewportPosition(TargetObject), 0.2f);
            }
            else if (curTutorialType == TutorialState.Prestige1)
            {
                tutorialLocalize.SetTerm("TutorialPrestige1");
                OkButton.SetActive(true);
            }
            else if (curTutorialType == TutorialState.Prestige2)
            {
                Hand2.SetActive(true);

                TargetObject = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().CharacterButton.gameObject;
                TargetObject.GetComponent<Button>().onClick.AddListener(OnTutorialCompleted);

                SetMask(GetTargetViewportPosition(TargetObject), 0.1f, true);
            }

            // A UI target gets its own Canvas with override sorting on the Foreground layer so it
            // is drawn above the blocker, plus a GraphicRaycaster so it still receives clicks;
            // existing components are reused.
            if (TargetObject != null &&
                TargetObject.GetComponent<RectTransform>() &&
                TargetObject != OkButton)
            {
                var canvas = TargetObject.GetComponent<Canvas>();
                if (canvas == null)
                {
                    canvas = TargetObject.AddComponent<Canvas>();
                    canvas.overrideSorting = true;
                    canvas.sortingLayerName = "Foreground";
                }

                var raycaster = TargetObject.GetComponent<GraphicRaycaster>();
                if (raycaster == null)
                    TargetObject.AddComponent<GraphicRaycaster>();
            }

            // Hand1 takes precedence; no step enables both hands, and the drag loop only starts
            // when an offset was set.
            if (Hand1.activeSelf)
            {
                if (needToWaitOneFrame)
                    StartCoroutine(SetHandPositionRoutine(Hand1));
                else
                    Hand1.GetComponent<RectTransform>().anchoredPosition = GetTargetScreenPosition(TargetObject);

                if (dragMovementValue.magnitude > 0)
                    StartCoroutine(MoveHandRoutine(Hand1, dragMovementValue, curTutorialType));
            }
            else if (Hand2.activeSelf)
            {
                if (needToWaitOneFrame)
                    StartCoroutine(SetHandPositionRoutine(Hand2));
                else
                    Hand2.GetComponent<RectTransform>().anchoredPosition = GetTargetScreenPosition(TargetObject);

                if (dragMovementValue.magnitude > 0)
                    StartCoroutine(MoveHandRoutine(Hand2, dragMovementValue, curTutorialType));
            }

            // The description box appears only when the text is not empty after the branch above;
            // steps that set no term keep the blank text from the reset.
            DescriptionContainer.SetActive(TutorialText.text.Equals("") == false);
        }

        private IEnumerator SetHandPositionRoutine(GameObject hand)
        {
            // Waits ten frames before reading the target's position.
            for (var i = 0; i < 10; i++)
                yield return null;

            hand.GetComponent<RectTransform>().anchoredPosition = GetTargetScreenPosition(TargetObject);
        }

        private IEnumerator MoveHandRoutine(GameObject hand, Vector2 target, TutorialState state)
        {
            // The viewport offset becomes canvas units, e.g. (0.2, -0.1) on a 1125 by 2436 canvas
            // gives (225, -243.6).
            target = GetViewportToScreenPosition(target);
            var initialPos = hand.GetComponent<RectTransform>().anchoredPosition;
            var mover = 0f;
            // Loops until the tutorial state changes; each pass takes about one second, since
            // mover grows by deltaTime up to 1.
            while (GameDataController.Instance.persistentData.persistentPlayerData.tutorialState == state)
            {
                mover += Time.deltaTime;
                if (mover > 1)
                {
                    mover = 1;
                }

                hand.GetComponent<RectTransform>().anchoredPosition =
                    Vector2.Lerp(initialPos, initialPos + target, mover);

                // At the end of a pass the hand jumps back to its start and mover restarts from 0.
                if (System.Math.Abs(mover - 1) < Mathf.Epsilon)
                {
                    hand.GetComponent<RectTransform>().anchoredPosition = initialPos;
                    mover = 0;
                }

                yield return null;
            }
        }

        private void SetMask(Vector3 pos, float size, bool scaleWithAspect = false)
        {
            // Runs as a coroutine so the radius shrinks over several frames.
            StartCoroutine(AnimateMask(pos, size, scaleWithAspect));
        }

        private Vector3 GetTargetViewportPosition(GameObject target)
        {
            // x and y are 0 to 1 across the main camera's view.
            return mainCamera.WorldToViewportPoint(target.transform.position);
        }

        private Vector3 GetTargetScreenPosition(GameObject target)
        {
            var viewportPos = GetTargetViewportPosition(target);
            // Scales viewport coordinates to canvas units, e.g. (0.5, 0.25) on a 1125 by 2436
            // canvas gives (562.5, 609).
            return new Vector2(CanvasTransform.rect.width * viewportPos.x,
                CanvasTransform.rect.height * viewportPos.y);
        }

        private Vector3 GetViewportToScreenPosition(Vector2 viewportPos)
        {
            // Same scaling as GetTargetScreenPosition, applied to any viewport vector such as a
            // drag offset.
            return new Vector2(CanvasTransform.rect.width * viewportPos.x,
                CanvasTransform.rect.height * viewportPos.y);
        }

        private IEnumerator AnimateMask(Vector3 pos, float viewportRadius, bool scaleWithAspect)
        {
            var centerPropertyId = Shader.PropertyToID("_Center");
            var radiusPropertyId = Shader.PropertyToID("_Radius");

            // The radius goes from startRadius to endRadius over 0.35 seconds of Time.time.
            var startTime = Time.time;
            var animDur = 0.35f;
            var endTime = startTime + animDur;

            // Viewport
            var endRadius = viewportRadius;

            var width = CanvasTransform.rect.width;
            var height = CanvasTransform.rect.height;

            // Example: radius 0.1 on a 2250-wide canvas gives 2250 * 0.1 / 1125 = 0.2; at 1125
            // wide it stays 0.1.
            if (scaleWithAspect)
            {
                // Screen
                endRadius = width * viewportRadius / ReferenceWidth;
            }

            // The center is set once, before the animation, through
            // Utils.OffsetPointToSquareAspect with the canvas size.
            var posTemp = Utils.OffsetPointToSquareAspect(pos, width, height);
            maskMaterial.SetVector(centerPropertyId, posTemp);

            // Starts from radius 2, a hole covering the whole view, and closes toward the target.
            var startRadius = 2f;
            maskMaterial.SetFloat(radiusPropertyId, startRadius);

            while (Time.time < endTime)
            {
                // The fraction runs from 0 toward 1 as the 0.35 seconds pass.
                var radiusTemp = Utils.SinLerp(startRadius, endRadius, (Time.time - startTime) / animDur);
                maskMaterial.SetFloat(radiusPropertyId, radiusTemp);
                yield return new WaitForEndOfFrame();
            }

            // The loop stops once time runs out, possibly before the fraction reaches 1, so the
            // final radius is set exactly here.
            maskMaterial.SetFloat(radiusPropertyId, endRadius);
        }

        private void ClearMask()
        {
            var centerPropertyId = Shader.PropertyToID("_Center");
            var radiusPropertyId = Shader.PropertyToID("_Radius");
            // Center far outside the view and radius 0, so no part of the blocker is cut away.
            var farPosition = new Vector4(-100f, -100f);
            maskMaterial.SetVector(centerPropertyId, farPosition);
            maskMaterial.SetFloat(radiusPropertyId, 0);
        }

        public override float BgAlphaCoef
        {
            // Overrides the base value 0.4, so the blocker is darkened half as much behind the
            // tutorial.
            get { return 0.2f; }
        }
    }
}
