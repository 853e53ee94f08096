/*
 * Interaction triggers: ActiveProp is 0, Event is 1 and Always is 2.
 */
namespace MT {
    public enum InteractionType {
        ActiveProp,
        Event,
        Always,
    }
}
