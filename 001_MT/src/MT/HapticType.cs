/*
 * Haptic kinds whose numbers differ from HapticTypes, for example Success is 5 here but 1 there.
 */
namespace MT {
    public enum HapticType {
        None,
        Selection,
        LightImpact,
        MediumImpact,
        HeavyImpact,
        Success,
        Failure,
        Warning,

        UI,
        StageDefault,
        DeployBomb,
        ExplodeBomb,
    }
}
