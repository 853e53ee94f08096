/*
 * Forwards Unity's gizmo-drawing callback to whatever delegate is subscribed to
 * OnDrawGizmosAction.
 */
using System;
using UnityEngine;

public class Hi_galvelinDevComponent : MonoBehaviour
{
    public Action OnDrawGizmosAction;

    public void OnDrawGizmos()
    {
        OnDrawGizmosAction?.Invoke();
    }
}
