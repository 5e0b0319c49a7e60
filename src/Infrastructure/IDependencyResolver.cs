/*
 * Contract for registering an object by type and resolving it again.
 */
namespace AmpMonitor.Infrastructure
{
    public interface IDependencyResolver
    {
        T Resolve<T>();

        void Register<T>(T obj);
    }
}
