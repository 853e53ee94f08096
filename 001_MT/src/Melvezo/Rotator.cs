/*
 * Adds Speed times the frame's delta time to the local Euler angles every frame, so Speed is in
 * degrees per second per axis. For example, Speed (0,90,0) turns the object a quarter turn around
 * Y each second.
 */
using UnityEngine;


namespace Melvezo
{
    /// <summary>
    /// rotates an object.
    /// </summary>
    [AddComponentMenu("SUF/Rotator")]
    public class Rotator: MonoBehaviour
    {
        public Vector3 Speed;

        private Transform tr;

        void Awake()
        {
            tr = GetComponent<Transform>();
        }

        void Update()
        {
            var euler = tr.localRotation.eulerAngles;
            euler += Speed * Time.deltaTime;
            tr.localRotation = Quaternion.Euler(euler);
        }
    }
}
