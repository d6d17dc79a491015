/*
 * Makes a weapon fire. On Start it adds its own audio source and, if the first clip of its
 * Animator has no events, adds a SpawnProjectile event at 0.066 s. SpawnProjectile copies the
 * weapon's Arrow object as a free projectile that takes its damage from the parent
 * WeaponController.
 */
using UnityEngine;

namespace mobi.garnodor
{
    public class WeaponAnimationController : MonoBehaviour
    {
        private static bool _animAdded;
        private Animator animator;

        private AudioSource audioSource;

        public GameObject ProjectilePrefab;
        public bool RotateArrowPrefab;

        private void Start()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.clip = AudioController.Instance.AudioArray[SfxType.WeaponShoot1];
            animator = GetComponent<Animator>();
            // The clip comes from the animator's controller, so this check keeps another weapon
            // that shares the controller from adding a second event.
            if (!HasEvent())
                AddEvent(0, 0.066f, "SpawnProjectile", 0);
        }

        private bool HasEvent()
        {
            return animator.runtimeAnimatorController.animationClips[0].events.Length != 0;
        }

        private void AddEvent(int clipIndex, float time, string functionName, float floatParameter)
        {
            var animationEvent =
                new AnimationEvent {functionName = functionName, floatParameter = floatParameter, time = time};
            animator.runtimeAnimatorController.animationClips[clipIndex].AddEvent(animationEvent);
        }

        public void SpawnProjectile()
        {
            AudioController.Instance.Play(audioSource, 0.1f);

            var projectileSpawnPos = transform.Find("ROOT/BASE/BOLT/Arrow");
            var projectile = Instantiate(projectileSpawnPos.gameObject);

            if (projectileSpawnPos != null)
            {
                projectile.AddComponent<ProjectileController>();
                projectile.GetComponent<ProjectileController>().Damage =
                    transform.GetComponentInParent<WeaponController>().CalculateDamage();
                projectile.GetComponent<ProjectileController>().RotateArrow = RotateArrowPrefab;
                projectile.GetComponent<ProjectileController>().HitType = ProjectileHitType.Weapon;
                // A trigger collider plus a kinematic, gravity-free Rigidbody lets the copy raise
                // trigger events while only ProjectileController's Translate moves it.
                projectile.AddComponent<BoxCollider>();
                projectile.GetComponent<BoxCollider>().isTrigger = true;
                projectile.GetComponent<BoxCollider>().size = new Vector3(1f, 4f, 1f);
                var rb = projectile.AddComponent<Rigidbody>();
                rb.useGravity = false;
                rb.isKinematic = true;
                rb.angularDrag = 0f;
                projectile.layer = LayerMask.NameToLayer("Projectile");
            }

            projectile.transform.position = projectileSpawnPos.position;
            // The rotation comes from the Arrow's first child rather than from the Arrow itself.
            projectile.transform.rotation = projectileSpawnPos.GetChild(0).rotation;

            // Copies each child's world pose from the live Arrow so the copy matches the animated
            // pose at the moment of firing.
            for (var i = 0; i < projectile.transform.childCount; i++)
            {
                projectile.transform.GetChild(i).position = projectileSpawnPos.GetChild(i).position;
                projectile.transform.GetChild(i).rotation = projectileSpawnPos.GetChild(i).rotation;
            }
        }
    }
}
