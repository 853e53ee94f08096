/*
 * Supplies an event prefix: EventName when it is set, otherwise the GameObject's name.
 */
using UnityEngine;


namespace Melvezo
{
    [AddComponentMenu("SUF/UI/UIEventPrefix")]
    public class UIEventPrefix : MonoBehaviour
    {
        public string EventName;

        public string Prefix { get {
            return EventName.IsNullOrEmpty()? name : EventName;
        } }
    }
}
