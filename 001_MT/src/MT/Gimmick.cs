/*
 * Abstract base for stage gimmick entities, adding nothing to ResettableEntity.
 */
using Melvezo;

namespace MT
{
    public abstract class Gimmick : ResettableEntity
    {
        protected Gimmick() { }
    }
}
