// Stand-in for UnityEngine.Camera: an orthographic camera over the fixed Screen; point conversions are real, nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has SolidColor and Depth clear flags.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();
        private Matrix4x4? customWorldToCamera;

        public Camera() { cameras.Add(this); }

        // The first live, enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c == null);
                return cameras.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
            }
        }

        // Set only while a camera renders; nothing renders headless.
        public static Camera current { get { return null; } }

        public float orthographicSize { get; set; } = 5f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        /// <summary>
        /// Read-only here and taken from Screen; Unity's aspect can also be set.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public Matrix4x4 worldToCameraMatrix
        {
            get { return customWorldToCamera ?? Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, -1f)).inverse; }
            set { customWorldToCamera = value; }
        }

        public void ResetWorldToCameraMatrix() { customWorldToCamera = null; }

        public void CopyFrom(Camera other)
        {
            orthographicSize = other.orthographicSize;
            clearFlags = other.clearFlags;
            cullingMask = other.cullingMask;
            customWorldToCamera = other.customWorldToCamera;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        /// <summary>
        /// Both conversions treat the camera as orthographic, whereas a Unity camera is perspective
        /// unless set otherwise.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var local = new Vector3((position.x - 0.5f) * 2f * orthographicSize * aspect, (position.y - 0.5f) * 2f * orthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z); }
        private Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
    }
}
