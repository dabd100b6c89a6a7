// Stand-in for the engine (UnityEngine): cameras. Camera.main is the enabled camera tagged MainCamera. A camera
// renders nothing; it is a pinhole (60 degrees of vertical view, near plane 0.3, far 1000) over the whole
// screen, for the rays and points the game asks of it.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal const float FieldOfView = 60f, Near = 0.3f, Far = 1000f;

        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        public int cullingMask { get; set; } = -1;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>Half the view's height at distance 1.</summary>
        internal static float TanHalf { get { return (float)Math.Tan(FieldOfView * Mathf.Deg2Rad / 2f); } }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        /// <summary>The ray from the camera through the screen point, starting on the near plane.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            Vector3 local = new Vector3((v.x * 2f - 1f) * TanHalf * aspect, (v.y * 2f - 1f) * TanHalf, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * Near, dir);
        }

        /// <summary>Where a world point falls on the view: 0..1 across and up, z its depth in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(p.x / (p.z * TanHalf * aspect) / 2f + 0.5f, p.y / (p.z * TanHalf) / 2f + 0.5f, p.z);
        }
    }
}
