/*
 * Shakes a camera by overriding its worldToCameraMatrix each frame with a view placed at a
 * sine-wave offset from the camera's real transform, so the transform itself is never moved. Shake
 * queues timed requests and turns shaking on. OnPreCull drops expired requests, merges the rest
 * per axis into one power and frequency, and writes the offset view matrix. When no requests
 * remain, or Cancel is called, Stop resets the camera to its normal matrix.
 */
using Melvezo;
using MT;
using System.Collections.Generic;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public class ShakeRequest
    {
        public float StartTime;
        public float Duration;
        public Vector3 Frequency;
        public Vector3 Power;
    }

    [SerializeField] Camera targetCamera;

    private Matrix4x4 applyMatrix;

    private bool shakeEnabled;
    private List<ShakeRequest> shakeRequests = new List<ShakeRequest>();

    [UnityHandler]
    void OnEnable()
    {
        // With no camera, OnPreCull has nothing to drive, so the component turns itself off;
        // SetTargetCamera turns it back on.
        if (targetCamera == null)
            this.enabled = false;
    }

    [UnityHandler]
    void OnDisable()
    {
        // Disabling resets the camera matrix so a running shake does not leave the view offset.
        Cancel();
    }

    [UnityHandler]
    void OnPreCull()
    {
        if (shakeEnabled == false)
            return;

        ValidateShakeRequests();

        if (shakeRequests.Count == 0)
        {
            Stop();
            return;
        }

        GetShake(out var power, out var frequncy);

        var offset = Vector3.zero;
        // Unscaled time keeps the shake running even when timeScale is zero. Frequency is in
        // cycles per second: frequency 3 gives sin(2π·3·time).
        var t = Time.unscaledTime * Mathf.PI * 2;
        offset.x = Mathf.Sin(t * frequncy.x) * power.x;
        offset.y = Mathf.Sin(t * frequncy.y) * power.y;
        offset.z = Mathf.Sin(t * frequncy.z) * power.z;
        // The offset is rotated by the camera rotation, so x, y and z shake along the camera's
        // right, up and forward axes.
        applyMatrix = GetWorldToCameraMatrix(targetCamera.transform.position + targetCamera.transform.rotation * offset, targetCamera.transform.rotation);

        targetCamera.worldToCameraMatrix = applyMatrix;
    }

    public void Shake(Vector3 frequncy, Vector3 power, float duration)
    {
        shakeRequests.Add(new ShakeRequest()
        {
            StartTime = Time.unscaledTime,
            Duration = duration,
            Frequency = frequncy,
            Power = power,
        });
        shakeEnabled = true;
    }

    public void Cancel()
    {
        shakeRequests.Clear();
        Stop();
    }

    public void SetTargetCamera(Camera camera)
    {
        // Cancel runs first so the old camera's matrix is reset before the camera is replaced.
        Cancel();
        targetCamera = camera;
        if (enabled == false)
            enabled = true;
    }

    private void Stop()
    {
        if (targetCamera)
            targetCamera.ResetWorldToCameraMatrix();

        shakeEnabled = false;
    }

    Matrix4x4 GetWorldToCameraMatrix(Vector3 position, Quaternion rotation)
    {
        // Unity's view matrix uses the convention where the camera looks down negative z, so the
        // third row of the inverted camera transform is negated.
        Matrix4x4 result = Matrix4x4.Inverse(Matrix4x4.TRS(position, rotation, Vector3.one));
        result.m20 = -result.m20;
        result.m21 = -result.m21;
        result.m22 = -result.m22;
        result.m23 = -result.m23;
        return result;
    }

    private void GetShake(out Vector3 power,out Vector3 frequency )
    {
        power = Vector3.zero;
        frequency = Vector3.zero;

        for (int i = 0; i < shakeRequests.Count; i++)
        {
            var shakeRequest = shakeRequests[i];
            // Progress runs from 0 at the start of the request to 1 at its end. Power is scaled by
            // 1 minus CubicOut, so it drops quickly at first and reaches zero at the end.
            var t = Mathf.Clamp01((Time.unscaledTime - shakeRequest.StartTime) / shakeRequest.Duration);
            var t2 = 1 - Easing.CubicOut(t);

            var shakePower = shakeRequest.Power * t2;
            // Each axis takes the strongest current power and that same request's frequency, so
            // overlapping shakes never add together.
            if (shakePower.x > power.x)
            {
                power.x = shakePower.x;
                frequency.x = shakeRequest.Frequency.x;
            }
            if (shakePower.y > power.y)
            {
                power.y = shakePower.y;
                frequency.y = shakeRequest.Frequency.y;
            }
            if (shakePower.z > power.z)
            {
                power.z = shakePower.z;
                frequency.z = shakeRequest.Frequency.z;
            }
        }
    }

    private void ValidateShakeRequests()
    { 
        for(int i = 0; i < shakeRequests.Count; i++)
        {
            var shakeRequest = shakeRequests[i];
            if (shakeRequest.StartTime + shakeRequest.Duration < Time.unscaledTime)
            {
                // RemoveAt shifts later items down, so the index steps back to check the same slot
                // again.
                shakeRequests.RemoveAt(i);
                i--;
            }
        }
    }
}
