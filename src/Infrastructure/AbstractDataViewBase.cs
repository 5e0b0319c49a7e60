/*
 * Base for module views; stores the module given at construction so views can filter messages by
 * it.
 */
using AmpMonitor.Model;

namespace AmpMonitor.Infrastructure
{
    public abstract class AbstractDataViewBase
    {
        protected AbstractDataViewBase(Module module)
        {
            CurrentModule = module;
        }

        public Module CurrentModule { get; private set; }
    }
}
