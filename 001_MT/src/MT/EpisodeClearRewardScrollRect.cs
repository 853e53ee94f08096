/*
 * Stops the episode clear dialog's costume auto-scroll by dispatching StopAutoScrollCall whenever
 * a drag begins.
 */
using Melvezo;
using TOYSDK;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MT
{
    public class EpisodeClearRewardScrollRect : MonoBehaviour, IBeginDragHandler
    {
        public void OnBeginDrag(PointerEventData data)
        {
            new EpisodeClearDialog.StopAutoScrollCall().Dispatch();
        }
    }
}
