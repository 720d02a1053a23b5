// Stand-in for UnityEngine.Camera: Camera.main and a pinhole projection from the camera's transform, fieldOfView and the screen size.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main => Array.Find(FindObjectsByType<Camera>(FindObjectsSortMode.None), c => c.enabled && c.CompareTag("MainCamera"));

        private float Aspect => (float)Screen.width / Screen.height;

        private float HalfHeight => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>The ray from the near plane through a screen point (pixels from the bottom-left corner).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var local = new Vector3((2f * pos.x / Screen.width - 1f) * HalfHeight * Aspect, (2f * pos.y / Screen.height - 1f) * HalfHeight, 1f);
            Vector3 direction = transform.rotation * local;
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }

        /// <summary>The screen point (pixels) of a world position; z is its depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(
                (local.x / (local.z * HalfHeight * Aspect) + 1f) * 0.5f * Screen.width,
                (local.y / (local.z * HalfHeight) + 1f) * 0.5f * Screen.height,
                local.z);
        }
    }
}
