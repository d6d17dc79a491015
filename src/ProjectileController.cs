/*
 * Moves a projectile in a straight line at 50 units per second while shrinking it, after a
 * start-up that hides its meshes and glow for one frame.
 */
using System.Collections;
using UnityEngine;

namespace mobi.garnodor
{
    public class ProjectileController : MonoBehaviour
    {
        private static readonly Vector3[] Targets =
        {
            new Vector3(0, 3.5f, 30),
            new Vector3(0, 3.5f, 30),
            new Vector3(0, 3.5f, 30),
        };

        private Vector3 chosenTarget;
        public double Damage;
        private ParticleSystem glowParticleSystem;

        public ProjectileHitType HitType;
        private float initialScale;
        public bool IsPlayer;
        private Transform projectileTransform;
        public bool RotateArrow;

        private IEnumerator Start()
        {
            glowParticleSystem = GetComponentInChildren<ParticleSystem>();
            if (glowParticleSystem) glowParticleSystem.gameObject.SetActive(false);

            projectileTransform = transform;
            projectileTransform.localScale = Vector3.one;
            // localScale was just set to one, so initialScale is always 1 here.
            initialScale = projectileTransform.localScale.x;

            chosenTarget = Targets[Random.Range(0, Targets.Length)];

            //fix for scaling:
            var meshRenderers = GetComponentsInChildren<MeshRenderer>();
            foreach (var meshRenderer in meshRenderers) meshRenderer.enabled = false;
            yield return null;
            if (glowParticleSystem) glowParticleSystem.gameObject.SetActive(true);
            foreach (var meshRenderer in GetComponentsInChildren<MeshRenderer>()) meshRenderer.enabled = true;
            yield return null;
        }

        private void Update()
        {
            // Player shots travel along forward, which PlayerAnimationController aims with LookAt;
            // other projectiles travel along their own up axis.
            projectileTransform.Translate(
                50 * Time.deltaTime * (IsPlayer ? projectileTransform.forward : projectileTransform.up), Space.World);
            var scale = projectileTransform.localScale.x;
            // Shrinks by three times the start scale per second, so from 1 it reaches the 0.01
            // floor after about 0.33 s and stays there.
            scale -= initialScale * 3f * Time.deltaTime;
            if (scale < 0.01f) scale = 0.01f;
            projectileTransform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
