/*
 * Turns taps outside the UI into a shoot trigger on the player's Animator; Shoot fires a player
 * projectile from just ahead of the player toward a fixed point.
 */
using mobi.garnodor.data;
using UnityEngine;

namespace mobi.garnodor
{
    public class PlayerAnimationController : MonoBehaviour
    {
        private static readonly int PlayerShoot = Animator.StringToHash("PlayerShoot");
        private Animator animator;

        public GameObject ProjectilePrefab;
        private static readonly Vector3 ProjectilePos = new Vector3(0, 3.2f, 0.7f);

        private void Start()
        {
            animator = GetComponent<Animator>();
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0) && !Utils.IsTouchOverUi())
                animator.SetTrigger(PlayerShoot);
        }

        /// <summary>
        /// Each shot counts a tap and takes the current player damage. It is flagged IsPlayer, so
        /// ProjectileController moves it along the forward axis that LookAt points at (0, 3.5, 30).
        /// </summary>
        public void Shoot()
        {
            var gd = GameDataController.Instance;
            gd.tempData.tapCount++;
            AudioController.Instance.Play(SfxType.PlayerShoot1, 0.08f, Random.Range(0.9f, 1.1f));
            var projectile = Instantiate(ProjectilePrefab, ProjectilePos, Quaternion.identity);
            var projController = projectile.GetComponent<ProjectileController>();
            projController.Damage = gd.GetPlayerDamage();
            projController.HitType = ProjectileHitType.Player;
            projController.IsPlayer = true;
            projectile.transform.position = transform.position + ProjectilePos;
            projectile.transform.LookAt(new Vector3(0, 3.5f, 30));
        }
    }
}
