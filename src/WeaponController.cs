/*
 * Controls one weapon model placed in a slot. It fires on a timer while it sits on a platform
 * slot, and the player can drag it between slots by mouse or touch. A press stores the start
 * point, and OnMouseDrag starts a drag only once the pointer has moved past a viewport threshold.
 * While the drag lasts, Update moves the model along a horizontal plane and ray-casts for a slot
 * under the pointer. OnMouseUp then deletes the weapon (dropped on the trash button), returns it,
 * moves it to an empty slot, swaps it with another weapon, or merges two weapons of equal level.
 * Slot-weapon links are kept both on the scene objects and in GameDataController's persistent
 * dictionaries. UpdateData supplies the instance and static data that dropping and firing read.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using mobi.garnodor.data;
using mobi.garnodor.ui;

namespace mobi.garnodor
{
    public class WeaponController : MonoBehaviour
    {
        private static readonly int Shoot1 = Animator.StringToHash("Shoot");
        /// <summary>
        /// Minimum distance, as measured by Utils.CalculateViewportDistance, between the press
        /// point and the current pointer before a drag starts; shorter moves count as a tap.
        /// </summary>
        private static readonly float DragThreshold = 0.035f;

        private Animator                animator;
        private Vector3                 distanceFromCamera;
        private float                   distanceY;
        private bool                    dragging;
        private GameObject              fxMerge;
        private GameDataController      gd;
        private Vector2                 initialDragMousePosition;
        /// <summary>
        /// When true, presses and drops over UI still reach this weapon, so a tutorial overlay does
        /// not block it.
        /// </summary>
        public  bool                    IsTargetOfTutorial;
        private LevelGenerator          levelGenerator;
        private TextMeshPro             levelText;
        private Camera                  mainCamera;
        private bool                    mouseDown;
        private Plane                   plane;
        /// <summary>
        /// Slot transform under the pointer; Update refreshes it each frame of a drag and OnMouseUp
        /// reads it. It is null when no slot is hit.
        /// </summary>
        private Transform               targetSlot;
        private Renderer                renderer;
        public  WeaponInstance          WeaponInstanceData;
        public  WeaponData              WeaponStaticData;

        private void Start()
        {
            // Must be set before the SetWeaponDrag call below, which changes this renderer's
            // shadow mode.
            renderer=GetComponentInChildren<SkinnedMeshRenderer>();
            
            // A single merge effect shared by all weapons: the first child of the object tagged
            // MergeFx.
            fxMerge = GameObject.FindGameObjectWithTag("MergeFx").transform.GetChild(0).gameObject;
            gd      = GameDataController.Instance;

            SetWeaponDrag(false);
            mouseDown  = false;
            mainCamera = Camera.main;

            if (mainCamera != null)
            {
                var p = mainCamera.transform.position;
                distanceY         = p.y;
                // Because distanceY equals the camera height, y becomes 3. A camera at (0, 20,
                // -10) gives (0, 3, -10), so the drag plane lies at height 3. Without a main
                // camera the point stays zero and the plane lies at height 0.
                distanceFromCamera=new Vector3(p.x,p.y-distanceY+3, p.z);
            }

            plane          = new Plane(Vector3.up, distanceFromCamera);
            levelGenerator = GameObject.FindGameObjectWithTag("GameController").GetComponent<LevelGenerator>();
            animator       = transform.GetComponentInChildren<Animator>();

            transform.GetChild(0).Find("ROOT").localPosition = Vector3.zero;

            StartFiring();
        }

        private void OnMouseDown()
        {
            // Records the press only when it is not over UI, unless this weapon is the tutorial
            // target.
            if (Utils.IsTouchOverUi() && !IsTargetOfTutorial)
                return;

            mouseDown = true;
            initialDragMousePosition = Input.mousePosition;
        }

        private void OnMouseDrag()
        {
            if (Utils.IsTouchOverUi() && !IsTargetOfTutorial)
            {
                mouseDown = false;
                return;
            }
            // A drag starts once per press: it needs a recorded press, no drag already running,
            // and a move past the threshold.
            if (!mouseDown || dragging || IsUnderDragThreshold()) return;

            levelGenerator.HighlightAvailableSlots();
            SetWeaponDrag(true);

            // Fixed orientation while dragging. The parent is not changed, so only the world
            // position moves until the drop.
            transform.rotation = Quaternion.Euler(0f, 320f, 0f);
            // Clears any old target; Update sets the current one from the next frame on.
            targetSlot         = null;
        }

        private bool IsUnderDragThreshold()
        {
            // Both points are converted to viewport space, so the threshold does not depend on
            // screen resolution.
            var currentViewPoint = Camera.main.ScreenToViewportPoint(Input.mousePosition);
            var initialViewPoint = Camera.main.ScreenToViewportPoint(initialDragMousePosition);
            var viewportDistance = Utils.CalculateViewportDistance(currentViewPoint, initialViewPoint, Screen.width,
                Screen.height);

            return viewportDistance < DragThreshold;
        }

        private void SetWeaponDrag(bool isDragging)
        {
            dragging = isDragging;
            gd.tempData.isWeaponDragging = isDragging;
            renderer.shadowCastingMode = (isDragging) ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.On;
        }

        private void OnMouseUp()
        {
            // The drag ends and the highlights are cleared before any branch, so every outcome,
            // including early returns, leaves no slot highlighted.
            SetWeaponDrag(false);
            
            levelGenerator.ClearSlotHighlights();
            
            
            // On a drop over UI, the weapon is deleted only if one of the UI raycast hits is named
            // TrashButton; any other UI element sends it back to its slot.
            if (Utils.IsTouchOverUi() && !IsTargetOfTutorial)
            {
                var results     = new List<RaycastResult>();
                var pointerData = new PointerEventData(EventSystem.current)
                {
                    position = Input.mousePosition
                };
                EventSystem.current.RaycastAll(pointerData, results);

                foreach (var result in results)
                {
                    if (result.gameObject.name.Equals("TrashButton"))
                    {
                        DeleteWeapon();
                        return;
                    }
                }

                ReturnToSlot();
                return;
            }

            // The first release opens the crate and saves, even on a plain tap with no drag.
            if (WeaponInstanceData.isCrateOpened == false)
            {
                WeaponInstanceData.isCrateOpened = true;
                animator                         = transform.GetComponentInChildren<Animator>();
                gd.Save();
            }

            // A tap never sets targetSlot, because only Update during a drag does, so a tap ends
            // here.
            if (targetSlot == null)
            {
                ReturnToSlot();
                return;
            }

            var persistentData = gd.persistentData;
            var target         = targetSlot.GetComponent<SlotController>();
            var current        = transform.GetComponentInParent<SlotController>();
            var currentSlot    = transform.GetComponentInParent<SlotController>().SlotInstanceData;

            // Dropping back on its own slot only snaps the weapon back.
            if (target == current)
            {
                ReturnToSlot();
                return;
            }

            if (target && target.SlotInstanceData.IsEmpty())
                PlaceWeaponToEmptySlot(target, currentSlot, persistentData);
            else if (target)
            {
                var weaponOnTargetSlot = target.SlotInstanceData.weaponInstanceId;
                var onMerge            = IsWeaponOnMerge(target);

                var isMergeable = true;
                // A weapon missing from the dictionary counts as mergeable. An unopened crate on
                // the target blocks both merging and swapping, and the dragged weapon returns.
                if (persistentData.WeaponsDict.ContainsKey(weaponOnTargetSlot))
                    isMergeable = persistentData.WeaponsDict[weaponOnTargetSlot].isCrateOpened;
                // -1 marks an empty slot. A slot that is already mid-merge is locked against
                // drops.
                if (weaponOnTargetSlot != -1
                    && weaponOnTargetSlot != WeaponInstanceData.instanceId
                    && isMergeable
                    && !target.IsMerging)
                {
                    var targetTypeId = persistentData.WeaponsDict[weaponOnTargetSlot].typeId;

                    var staticData = gd.staticData;
                    var targetLevel = staticData.weapons[targetTypeId].level;

                    // A merge needs a merge-slot target, equal levels, and a level below the
                    // number of weapon types. With 10 types, two level-10 weapons fail the last
                    // test and are swapped instead. Equal weapons dropped on a platform slot are
                    // also swapped.
                    if (onMerge && targetLevel == WeaponStaticData.level
                                && targetLevel < staticData.weapons.Length)
                        StartCoroutine(MergeWeapons(current, weaponOnTargetSlot, targetTypeId, target));
                    else
                        SwapWeapons(target, currentSlot, weaponOnTargetSlot);
                }
                else
                    ReturnToSlot();
            }
            else
                ReturnToSlot();

            // The spawn button is refreshed right away after every drop that reaches this point.
            // For a merge this happens before the coroutine has finished, so MergeWeapons
            // refreshes it again at its end.
            targetSlot = null;
            levelGenerator.GetComponent<GameController>().UpdateSpawnButton();
        }

        /// <summary>
        /// Exchanges two weapons: each model is reparented to the other slot's placement point and
        /// zeroed there, and the slot and weapon ids are rewritten in both directions before
        /// saving.
        /// </summary>
        private void SwapWeapons(SlotController target, SlotInstance current, int weaponOnTargetSlot)
        {
            transform.SetParent(target.transform.Find("PlacementPosition"));

            // The other weapon is reparented under the PlacementPosition of the slot being left.
            var currentSlotModel = gd.persistentData.SlotsDict[current.instanceId].model;
            gd.persistentData.WeaponsDict[weaponOnTargetSlot].model
                .transform.SetParent(currentSlotModel.transform.Find("PlacementPosition"));

            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            gd.persistentData.WeaponsDict[weaponOnTargetSlot].model.transform.localPosition = Vector3.zero;
            gd.persistentData.WeaponsDict[weaponOnTargetSlot].model.transform.localRotation = Quaternion.identity;

            gd.persistentData.WeaponsDict[weaponOnTargetSlot].slotId = current.instanceId;
            current.weaponInstanceId                                 = weaponOnTargetSlot;

            WeaponInstanceData.slotId     = target.StaticSlotData.instanceId;
            target.SlotInstanceData.weaponInstanceId = WeaponInstanceData.instanceId;

            gd.persistentData.WeaponsDict[weaponOnTargetSlot]
                .model.GetComponent<WeaponController>().WeaponInstanceData.slotId = current.instanceId;
            gd.Save();
        }

        private static bool IsWeaponOnPlatform(Component targetSlot)
        {
            // Slots are told apart only by their layer: PlatformSlot here and MergeSlot below.
            return targetSlot.gameObject.layer == LayerMask.NameToLayer("PlatformSlot");
        }

        private static bool IsWeaponOnMerge(Component targetSlot)
        {
            return targetSlot.gameObject.layer == LayerMask.NameToLayer("MergeSlot");
        }

        /// <summary>
        /// The parent never changes during a drag, so zeroing the local position puts the model
        /// back on its own slot's placement point.
        /// </summary>
        private void ReturnToSlot()
        {
            transform.localPosition = Vector3.zero;
            if (IsWeaponOnMerge(transform))
            {
                transform.localScale    = Vector3.one;
                transform.localRotation = Quaternion.identity;
            }
            else
            {
                transform.localRotation = Quaternion.identity;
            }
            targetSlot              = null;
        }

        private void DeleteWeapon()
        {
            // -1 marks the slot empty. The weapon's dictionary entry is dropped and its object
            // destroyed; this method does not call Save.
            transform.GetComponentInParent<SlotController>().SlotInstanceData.weaponInstanceId = -1;
            gd.persistentData.WeaponsDict.Remove(WeaponInstanceData.instanceId);
            Destroy(gameObject);
        }

        private void PlaceWeaponToEmptySlot(SlotController targetSlot, SlotInstance currentSlot,
            PersistentData persistentData)
        {
            Debug.Log("PlaceWeaponToEmptySlot");
            var target               = targetSlot.SlotInstanceData;
            var oldSlotId       = currentSlot.instanceId;
            // The old slot is cleared both on the instance passed in and on its entry in
            // SlotsDict.
            currentSlot.weaponInstanceId                   = -1;
            persistentData.SlotsDict[oldSlotId].weaponInstanceId = -1;

            // this.targetSlot is the transform hit by Update; the parameter with the same name is
            // that slot's SlotController.
            var targetTransform = this.targetSlot.Find("PlacementPosition");
            transform.SetParent(targetTransform);
            if (IsWeaponOnMerge(targetTransform))
            {
                transform.localScale    = Vector3.one;
                transform.localRotation = Quaternion.identity;
            }
            else
            {
                transform.localRotation = Quaternion.identity;
                // In the Placement2 tutorial step, dropping on a non-merge slot spawns a crate and
                // moves the tutorial on.
                if (gd.persistentData.persistentPlayerData.tutorialState == TutorialState.Placement2)
                {
                    levelGenerator.SpawnCrate();
                    UiController.Instance.ShowAndAdvanceTutorialScreen();
                }
            }
            transform.localPosition = Vector3.zero;

            target.AssignToSlot(WeaponInstanceData.instanceId);

            // The slot id is written both to this controller's data and to the dictionary entry
            // for this weapon.
            WeaponInstanceData.slotId                                = target.instanceId;
            persistentData.WeaponsDict[WeaponInstanceData.instanceId].slotId = target.instanceId;
            gd.Save();
        }

        /// <summary>
        /// Plays a merge and replaces the two weapons with one of the next type. Both slots are
        /// locked, the dragged model is placed on the target, and labels and colliders are hidden.
        /// After one frame, a screen or sound is played. The two models move apart and back
        /// together, their data is removed, and LevelGenerator creates the merged weapon in the
        /// target slot. The merged model pulses in scale, then both old objects are destroyed and
        /// the slots are unlocked.
        /// </summary>
        private IEnumerator<WaitForEndOfFrame> MergeWeapons(SlotController curSlot,
            int weaponOnTargetSlot, int weaponTypeId, SlotController targetSlot)
        {
            // Blocks other drops onto both slots until the end of the coroutine.
            targetSlot.IsMerging = true;
            curSlot.IsMerging = true;

            fxMerge.SetActive(false);

            var targetTransform = gd.persistentData.WeaponsDict[weaponOnTargetSlot].model.transform;

            // Both models and the effect start at the target's position, so the side-by-side
            // motion below is symmetric.
            transform.position      = targetTransform.position;
            fxMerge.transform.position = targetTransform.position;

            var t             = 0f;
            var targetStartPosX = targetTransform.position.x;
            var curStartPosX    = transform.position.x;

            // Merging two type-3 weapons creates type 4 and a merge level of 5; the stored maximum
            // is raised, and the new-level screen shown, only when 5 exceeds it.
            var newMergeLevel      = weaponTypeId + 2;
            var newLevelMerge      = false;

            if (newMergeLevel > gd.persistentData.playerData.maxMergeLevel)
            {
                gd.UpdateMaxMergeLevel(newMergeLevel);
                gd.persistentData.playerData.maxMergeLevel = newMergeLevel;
                newLevelMerge                              = true;
            }


            targetTransform.Find("WeaponTextContainer").gameObject.SetActive(false);
            transform.Find("WeaponTextContainer").gameObject.SetActive(false);

            // With colliders off, neither model can be pressed or dragged during the animation.
            targetTransform.GetComponentInChildren<BoxCollider>().enabled = false;
            transform.GetComponentInChildren<BoxCollider>().enabled       = false;

            yield return null;

            if (newLevelMerge)
            {
                UiController.Instance.ShowNewMergeScreen();
                AnalyticsWrapper.LogEvent("newLevelMerge", null);
            }
            else
            {
                AudioController.Instance.Play(SfxType.Merge, 0.2f, 1f);
            }

            while (t < 1f)
            {
                var deltaT = 5f * Time.deltaTime;
                // Each leg advances t by 5 × deltaTime, so at 60 fps it grows about 0.083 per
                // frame and a leg lasts about 12 frames. Position is computed before t grows, so
                // the last frame uses a t just below 1.
                targetTransform.position = new Vector3(targetStartPosX - Utils.EaseOutQuad(0, 2, t),
                    targetTransform.position.y, targetTransform.position.z);
                transform.position = new Vector3(curStartPosX + Utils.EaseOutQuad(0, 2, t),
                    transform.position.y, transform.position.z);
                t += deltaT;

                yield return null;
            }

            // The return leg starts from wherever the first leg stopped, not from the original
            // positions.
            targetStartPosX = targetTransform.position.x;
            curStartPosX    = transform.position.x;

            t = 0f;
            while (t < 1f)
            {
                var deltaT = 5f * Time.deltaTime;
                targetTransform.position = new Vector3(targetStartPosX + Utils.EaseOutQuad(0, 2, t),
                    targetTransform.position.y, targetTransform.position.z);
                transform.position = new Vector3(curStartPosX - Utils.EaseOutQuad(0, 2, t),
                    transform.position.y, transform.position.z);
                t += deltaT;

                yield return null;
            }

            var curSlotId = curSlot.SlotInstanceData.instanceId;

            // This weapon's slot is emptied and both weapons' entries are removed before
            // LevelGenerator creates the merged weapon.
            gd.persistentData.SlotsDict[curSlotId].weaponInstanceId = -1;
            gd.persistentData.WeaponsDict.Remove(weaponOnTargetSlot);
            curSlot.SlotInstanceData.weaponInstanceId = -1;
            gd.persistentData.WeaponsDict.Remove(WeaponInstanceData.instanceId);

            // XP is awarded for the new type id, weaponTypeId + 1.
            PlayerLevelHelper.Instance.GainMergeXp(weaponTypeId+1,newLevelMerge);
            
            var mergedWeapon = levelGenerator.MergeWeapons(targetSlot.SlotInstanceData.instanceId, weaponTypeId + 1);

            // The old models are only hidden here; they stay alive until the scale pulse has
            // finished.
            foreach (var r in targetTransform.GetComponentsInChildren<Renderer>())
                r.enabled = false;

            foreach (var r in transform.GetComponentsInChildren<Renderer>())
                r.enabled = false;

            fxMerge.SetActive(true);
            t = 1f;
            // At 10 × deltaTime per frame, the pulse goes from 1 up past 1.5 and back in a few
            // frames at 60 fps. The closing loop ends slightly below 1, so the scale is set
            // exactly to one afterwards.
            while (t < 1.5f)
            {
                var deltaT = 10f * Time.deltaTime;
                t       += deltaT;
                mergedWeapon.transform.localScale     = new Vector3(t, t, t);
                yield return null;
            }

            while (t > 1f)
            {
                var deltaT = 10f * Time.deltaTime;
                t       -= deltaT;
                mergedWeapon.transform.localScale     = new Vector3(t, t, t);
                yield return null;
            }

            mergedWeapon.transform.localScale = Vector3.one;

            // The slots are unlocked before this object is destroyed, which ends the coroutine.
            Destroy(targetTransform.gameObject);
            levelGenerator.GetComponent<GameController>().UpdateSpawnButton();
            targetSlot.IsMerging = false;
            curSlot.IsMerging = false;
            Destroy(gameObject);
        }

        private void Update()
        {
            // Does nothing unless a drag is running; all per-frame drag tracking happens here.
            if (!dragging) return;

            var ray = mainCamera.ScreenPointToRay(Input.mousePosition);

            // The plane raycast fails when the ray is parallel to the plane or points away from
            // it; the model then stays where it is and no target is kept.
            if (!plane.Raycast(ray, out var distance))
            {
                targetSlot = null;
                return;
            }

            transform.position = ray.GetPoint(distance);

            // Only the two slot layers are tested, so the dragged model and other scene objects
            // cannot become a target.
            if (!Physics.Raycast(ray, out var hit, Mathf.Infinity,
                LayerMask.GetMask("MergeSlot", "PlatformSlot")))
            {
                targetSlot = null;
                return;
            }

            targetSlot = hit.transform != null ? hit.transform : null;
        }

        private void StartFiring()
        {
            StartCoroutine(FireRoutine());
        }

        private IEnumerator<WaitForSeconds> FireRoutine()
        {
            // A random delay of 0 to 1 second means weapons created together do not all fire on
            // the same frame.
            yield return new WaitForSeconds(Random.value);

            while (true)
            {
                Shoot();

                var playerData = gd.persistentData.playerData;
                // A speed boost halves the interval, so a rateOfFire of 1.2 gives 0.6 seconds. The
                // timer keeps running while the weapon is dragged or on a merge slot; Shoot simply
                // does nothing there.
                var speed = playerData.speedBoostDuration > 0f ? .5f : 1f;
                yield return new WaitForSeconds(WeaponStaticData.rateOfFire * speed);
            }
        }

        private void Shoot()
        {
            // Only a weapon parented under a platform slot and not being dragged animates a shot.
            // The doubled animation speed under a boost matches the halved interval.
            if (IsWeaponOnPlatform(transform.parent) && !dragging)
            {
                var playerData = gd.persistentData.playerData;
                var animSpeed = playerData.speedBoostDuration > 0f ? 2f : 1f;
                animator.speed = animSpeed;
                animator.SetTrigger(Shoot1);
            }
        }

        public double CalculateDamage()
        {
            // Damage comes from GameDataController by the weapon's type id, not from this
            // controller's static data.
            return gd.GetWeaponDamage(WeaponInstanceData.typeId);
        }

        public void UpdateData(WeaponInstance weaponInstance, WeaponData staticDataWeapon, Vector3 initialPosition)
        {
            WeaponInstanceData = weaponInstance;
            WeaponStaticData   = staticDataWeapon;

            levelText      = transform.GetComponentInChildren<TextMeshPro>();
            // The level label is filled from the static data passed in here, so it changes only
            // when UpdateData is called.
            levelText.text = staticDataWeapon.level.ToString();
        }
    }
}
