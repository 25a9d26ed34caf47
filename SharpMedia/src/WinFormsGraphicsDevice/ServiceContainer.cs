using System; using System.Collections.Generic;


namespace WinFormsGraphicsDevice
{
    /// <summary>
    /// The service container implements the System.IServiceProvider interface,
    /// which is a standard way of passing a collection of arbitrary services to
    /// different components.
    /// </summary>
    public class ServiceContainer : IServiceProvider
    {
        /// <summary>
        /// One service per type; registering the same type twice throws from Dictionary.Add.
        /// </summary>
        Dictionary<Type, object> services = new Dictionary<Type, object>();
        // Add a strongly typed method for easy service registration.
        public void AddService<T>(T service)
        {
            // The key is the compile-time type T, so a service is found only under the exact type
            // it was registered as.
            services.Add(typeof(T), service);
        }


        // Look up services by type.
        public object GetService(Type serviceType)
        {
            object service;

            // An unregistered type returns null instead of throwing.
            services.TryGetValue(serviceType, out service);

            return service;
        }
    }
}
