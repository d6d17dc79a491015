/*
 * Runs a crate that grows in on spawn and opens when tapped. Opening plays the open animation and
 * sound, shows sparkles, asks LevelGenerator to spawn the crate's WeaponInstance, hides the mesh
 * and destroys the crate. An upgraded crate may first show a free-upgrade screen that receives
 * this crate. SpawnCrateNextFrame raises the weapon level and sets a flag that Update turns into
 * the opening routine on the next frame.
 */
using System.Collections;
using mobi.garnodor.data;
using UnityEngine;

namespace mobi.garnodor
{
    public class CrateController : MonoBehaviour
    {
        private Animator animator;

        private bool clicked;

        private ParticleSystem crateOpeningFx;

        public WeaponInstance Instance;

        public bool IsTargetOfTutorial = false;

        public bool IsUpgradedCrate = false;

        private LevelGenerator levelGenerator;

        private bool spawnCrateNextFrame;

        private static readonly int Open = Animator.StringToHash("Open");

        private IEnumerator Start()
        {
            levelGenerator = GameObject.FindGameObjectWithTag("GameController").GetComponent<LevelGenerator>();

            animator = GetComponent<Animator>();
            animator.speed = 0.7f;

            crateOpeningFx = transform.Find("fxCrateSparkles").GetComponent<ParticleSystem>();

            // Grows uniformly from 0 to the original x scale at 10 units per second; a scale of 1
            // takes about 0.1 s.
            var targetScale = transform.localScale.x;
            var curScale = 0f;
            while (curScale < targetScale)
            {
                curScale += 10f * Time.deltaTime;
                if (curScale > targetScale)
                    curScale = targetScale;

                transform.localScale = new Vector3(curScale, curScale, curScale);
                yield return null;
            }

            yield return null;
        }

        private void Update()
        {
            if (spawnCrateNextFrame)
            {
                spawnCrateNextFrame = false;
                StartCoroutine(SpawnWeaponRoutine());
            }
        }

        private void OnMouseDown()
        {
            // The tutorial's target crate still responds when the touch is over UI.
            if (!IsTargetOfTutorial && Utils.IsTouchOverUi())
                return;

            if (clicked)
                return;

            // Set before branching, so further taps are ignored even while the upgrade screen is
            // open.
            clicked = true;

            var extraLevelReward = 0;
            if (IsUpgradedCrate)
            {
                // The integer overload excludes the upper bound, so this yields 2, 3 or 4.
                var minExtraLevel = Random.Range(2, 5);
                var destinationWeaponLevel = Instance.typeId + 1;

                // Example: maxMergeLevel 10 and typeId 6 give destination 7, so the cap is 3, and
                // a roll of 4 becomes 3. At or above the cap the result is 0 or less, and the
                // crate opens directly.
                extraLevelReward = Mathf.Min(
                    GameDataController.Instance.persistentData.playerData.maxMergeLevel - destinationWeaponLevel,
                    minExtraLevel);
            }

            if (extraLevelReward > 0)
                UiController.Instance.ShowFreeUpgradeScreen(extraLevelReward, this);
            else
                StartCoroutine(SpawnWeaponRoutine());

            if (GameDataController.Instance.persistentData.persistentPlayerData.tutorialState ==
                TutorialState.CrateSpawn)
                UiController.Instance.ShowAndAdvanceTutorialScreen();
        }

        private IEnumerator SpawnWeaponRoutine()
        {
            animator.SetTrigger(Open);

            AudioController.Instance.Play(SfxType.CrateOpen, 0.2f);
            // Waits one frame so the state info below reflects the triggered Open state.
            yield return null;

            var totalAnimTime = animator.GetCurrentAnimatorStateInfo(0).length +
                                animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            // Sparkles appear a quarter of the way through, and the weapon spawns after the full
            // measured time.
            yield return new WaitForSeconds(totalAnimTime * 0.25f);

            crateOpeningFx.gameObject.SetActive(true);

            yield return new WaitForSeconds(totalAnimTime * 0.75f);

            levelGenerator.SpawnWeaponAt(Instance);

            gameObject.GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;

            // The hidden crate stays alive another half second before it is destroyed.
            yield return new WaitForSeconds(0.5f);
            Destroy(gameObject);
        }

        public void SpawnCrateNextFrame(int extraLevelReward)
        {
            // Mutates the shared WeaponInstance before it is handed to SpawnWeaponAt.
            Instance.typeId += extraLevelReward;
            spawnCrateNextFrame = true;
        }
    }
}
