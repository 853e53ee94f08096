/*
 * Moves the main camera up or down at one unit per second while the up or down arrow key is held.
 */
using UnityEngine;

public class SelvirenDevComponent : MonoBehaviour
{
    void Update()
    {
        var cam = Camera.main;
        var camTr = cam.transform;

        if (Input.GetKey(KeyCode.UpArrow))
            camTr.localPosition += new Vector3(0f, 1f, 0f) * Time.deltaTime;
        if (Input.GetKey(KeyCode.DownArrow))
            camTr.localPosition -= new Vector3(0f, 1f, 0f) * Time.deltaTime;
    }
}
