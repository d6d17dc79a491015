// Stand-in for Unity's UnityEngine.Camera (engine stand-in, no renderer): a perspective camera on the Screen, projecting world, viewport and screen points consistently.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] private float verticalFieldOfView = 60f;
        [SerializeField] private float nearClip = 0.3f;

        // The enabled camera on an active object tagged "MainCamera" (first in creation order).
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.Objects)
                {
                    if (!go || !go.activeInHierarchy || go.tag != "MainCamera")
                        continue;
                    var camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled)
                        return camera;
                }

                return null;
            }
        }

        private static float Aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        private float TanHalfFov
        {
            get { return (float)Math.Tan(verticalFieldOfView * Math.PI / 360.0); }
        }

        // Viewport (0..1 across the screen, origin bottom-left); z = distance along forward.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Physics.Rotate(transform.rotation, position - transform.position, true);
            var tan = TanHalfFov;
            return new Vector3(
                0.5f + 0.5f * local.x / (local.z * tan * Aspect),
                0.5f + 0.5f * local.y / (local.z * tan),
                local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        // From the near plane through the pixel (position.z is ignored).
        public Ray ScreenPointToRay(Vector3 position)
        {
            var tan = TanHalfFov;
            var local = new Vector3(
                (2f * position.x / Screen.width - 1f) * tan * Aspect,
                (2f * position.y / Screen.height - 1f) * tan,
                1f);
            var direction = Physics.Rotate(transform.rotation, local, false);
            var origin = transform.position + direction * nearClip;
            return new Ray(origin, Physics.Normalize(direction));
        }
    }
}
