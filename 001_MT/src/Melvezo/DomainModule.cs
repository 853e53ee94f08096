/*
 * Module that drives a Domain: each Update forwards to the domain's Pulser entity when one is set,
 * and unregistering cleans the domain up. Domain should be assigned before registration; otherwise
 * OnRegistered logs an error.
 */
namespace Melvezo {
    public class DomainModule<T>: Module where T: Domain{
        
        public T Domain { get; set; }

        public DomainModule() {
        }

        public override void OnRegistered() {
            if(Domain == null)
                UnityEngine.Debug.LogError("DomainModule.OnRegistered(): No domain setuped: " + typeof(T)); 
        }

        public override void Update() {
            if (Domain.Pulser != null)
                Domain.Pulser.Update();
        }

        public override void OnUnregistering() {
            Domain.Cleanup();
        }
    }
}
