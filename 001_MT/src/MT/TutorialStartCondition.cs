/*
 * Tutorial start triggers: None is 0 and PlayableColorObjectiveNotExist is 1.
 */
namespace MT {
    public enum TutorialStartCondition {
        None = 0,
        PlayableColorObjectiveNotExist,
    }
}
