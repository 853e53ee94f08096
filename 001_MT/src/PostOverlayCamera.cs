/*
 * Before each render, copies the original camera's settings, then disables clearing and draws only
 * the CullingMask layers over the existing image.
 */
using UnityEngine;
using Melvezo;

[RequireComponent(typeof(Camera))]
public class PostOverlayCamera : MonoBehaviour
{
    public Camera OriginalCamera;
    public LayerMask CullingMask;

    Camera postCamera;

	void Start ()
    {
        postCamera = GetComponent<Camera>();	
	}

    void OnPreRender()
    {
        if (postCamera == null) return;
        postCamera.CopyFrom(OriginalCamera);
        postCamera.clearFlags = CameraClearFlags.Nothing;
        postCamera.cullingMask = CullingMask;
    }
}
