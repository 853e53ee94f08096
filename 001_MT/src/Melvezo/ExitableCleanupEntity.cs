/*
 * Cleans up the stored entity through SafeCleanup, clearing the field first.
 */
namespace Melvezo
{
    public class ExitableCleanupEntity : ExitableInstrution
    {
        public EntityBase Entity;

        protected override void OnExecute()
        {
            var entity = Entity; Entity = null;
            entity.SafeCleanup();
        }
    }
}
