/*
 * Holds a per-objective outcome, with a completion flag and a remaining count, plus a summary that
 * holds results in a Fixed2.
 */
using Melvezo;

namespace MT {
    public struct ObjectiveResult {
        public ObjectiveInfo Info;
        public bool IsCompleted;
        public int RemainCount;
    }

    public struct ObjectiveSummary {
        public Fixed2<ObjectiveResult> Results;
    }
}
