/*
 * Declares an empty base class that implements ITagSerializeRoutine.
 */
namespace Melvezo {
    public class SerializeRoutineBase : ITagSerializeRoutine {
    }
}
