// Stands in for Caliburn.Micro's SimpleContainer: per-request, singleton, instance and handler registrations
// by service type and key; built types get the constructor with the most parameters, each resolved from the
// container.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    public class SimpleContainer
    {
        private readonly List<ContainerEntry> _entries = new List<ContainerEntry>();

        public void RegisterInstance(Type service, string key, object implementation)
        {
            RegisterHandler(service, key, container => implementation);
        }

        public void RegisterPerRequest(Type service, string key, Type implementation)
        {
            RegisterHandler(service, key, container => container.BuildInstance(implementation));
        }

        public void RegisterHandler(Type service, string key, Func<SimpleContainer, object> handler)
        {
            var entry = GetEntry(service, key);
            if (entry == null)
                _entries.Add(entry = new ContainerEntry { Service = service, Key = key });
            entry.Add(handler);
        }

        public void Singleton<TImplementation>(string key = null)
        {
            RegisterSingleton(typeof(TImplementation), key, typeof(TImplementation));
        }

        public void Singleton<TService, TImplementation>(string key = null) where TImplementation : TService
        {
            RegisterSingleton(typeof(TService), key, typeof(TImplementation));
        }

        public void Instance<TService>(TService instance)
        {
            RegisterInstance(typeof(TService), null, instance);
        }

        // null when nothing is registered for the service and key.
        public object GetInstance(Type service, string key)
        {
            // This stub gives null at once for a service with no entry. Caliburn.Micro's
            // SimpleContainer instead builds a Func<T> factory, or the IEnumerable<T> of all
            // instances, for such service types, so constructor parameters of those types are
            // filled with null here.
            return GetEntry(service, key)?.Single()(this);
        }

        public IEnumerable<object> GetAllInstances(Type service)
        {
            return GetEntry(service, null)?.Select(handler => handler(this)).ToArray() ?? new object[0];
        }

        // Fills the writable interface-typed properties the container can resolve.
        public void BuildUp(object instance)
        {
            foreach (var property in instance.GetType().GetProperties().Where(x => x.CanRead && x.CanWrite && x.PropertyType.IsInterface))
            {
                var value = GetInstance(property.PropertyType, null);
                if (value != null)
                    property.SetValue(instance, value, null);
            }
        }

        private void RegisterSingleton(Type service, string key, Type implementation)
        {
            object singleton = null;
            RegisterHandler(service, key, container => singleton ?? (singleton = container.BuildInstance(implementation)));
        }

        private ContainerEntry GetEntry(Type service, string key)
        {
            return _entries.FirstOrDefault(x => x.Service == service && x.Key == key);
        }

        private object BuildInstance(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(x => x.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(x => GetInstance(x.ParameterType, null)).ToArray());
        }

        private class ContainerEntry : List<Func<SimpleContainer, object>>
        {
            public Type Service;
            public string Key;
        }
    }

    public static class ContainerExtensions
    {
        public static T GetInstance<T>(this SimpleContainer container, string key = null)
        {
            return (T)container.GetInstance(typeof(T), key);
        }
    }
}
