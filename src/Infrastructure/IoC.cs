/*
 * Static service locator that forwards every Resolve call to the one resolver set by Initialize.
 */
using System.Diagnostics.CodeAnalysis;

namespace AmpMonitor.Infrastructure
{
    public class IoC
    {
        /// <summary>
        /// Shared by the whole process; calling Initialize again replaces it.
        /// </summary>
        static IDependencyResolver _innerResolver;

        [SuppressMessage
            ("Gendarme.Rules.Design.Generic", "AvoidMethodWithUnusedGenericTypeRule",
                Justification = "This method uses 'T' for type inference by the container and not method arguments."
                )]
        public static void Initialize(IDependencyResolver resolver)
        {
            _innerResolver = resolver;
        }

        [SuppressMessage
            ("Gendarme.Rules.Design.Generic", "AvoidMethodWithUnusedGenericTypeRule",
                Justification = "This method uses 'T' for type inference by the container on the strongly typed call."
                )]
        public static T Resolve<T>()
        {
            // Resolving before Initialize dereferences a null resolver and throws
            // NullReferenceException.
            return _innerResolver.Resolve<T>();
        }
    }
}
