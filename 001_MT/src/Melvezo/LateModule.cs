/*
 * Module base whose LateUpdate does nothing by default, with late-update priority 3000.
 */
namespace Melvezo
{
    public class LateModule : Module, ILateUpdate
    {
        public virtual int LateUpdatePriority 
        {
            get { return 3000; }
        }
        public virtual void LateUpdate()
        {
        }
    }
}
