/*
 * Holds a scene's origin as a Melvezo PointI.
 */
using Melvezo;

namespace MT {
    public struct SceneInfo {
        public PointI Origin;
    }
}
