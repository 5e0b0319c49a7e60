/*
 * Maps a type to one registered instance, keyed by the type argument T rather than the object's
 * runtime type.
 */
namespace AmpMonitor.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Concurrent;

    public class SimpleDependencyResolver : IDependencyResolver
    {
        private readonly IDictionary<Type, object> mRegisteredTypes = new ConcurrentDictionary<Type, object>();

        public T Resolve<T>()
        {
            // Resolving a type that was never registered throws KeyNotFoundException.
            return (T)this.mRegisteredTypes[typeof(T)];
        }

        public void Register<T>(T obj)
        {
            // Registering the same type twice throws ArgumentException from Add.
            this.mRegisteredTypes.Add(typeof(T), obj);
        }
    }
}
