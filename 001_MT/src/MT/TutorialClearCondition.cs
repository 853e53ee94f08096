/*
 * Tutorial clear triggers; None is -1 although it is listed last, so Match (0) is the default.
 */
namespace MT {
    public enum TutorialClearCondition {
        Match,
        Touch,
        SelectEraser,
        UseEraser,
        Waiting,
        SelectScissors,
        SelectHammer,
        UseScissors,
        UseHammer,
        None = -1,
    }
}
