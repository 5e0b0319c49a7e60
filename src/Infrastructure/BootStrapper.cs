/*
 * Registers a single ConnectionManager as IConnectionManager and hands the resolver to IoC; call
 * this before any IoC.Resolve.
 */
using AmpMonitor.Device;

namespace AmpMonitor.Infrastructure
{
    public class BootStrapper
    {
        public static void Initialize()
        {
            var resolver = new SimpleDependencyResolver();

            resolver.Register<IConnectionManager>(new ConnectionManager());

            IoC.Initialize(resolver);
        }
    }
}
