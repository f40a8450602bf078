// Stand-in for the InversionOfControl.CompactContainer library (not served by any registry):
// only the members the SOLRELIO code calls. Components are built through their constructor;
// each parameter is filled from a registered instance whose key equals the parameter name,
// else from the first instance whose type fits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace InversionOfControl
{
    /// <summary>
    /// Resolve&lt;T&gt; takes the first registration whose service type fits and has an
    /// implementation, and falls back to the first registered instance of T. Build tries
    /// constructors with the most parameters first. Only registered instances can fill parameters:
    /// other buildable components are never built to supply them.
    /// </summary>
    public class CompactContainer
    {
        private class Component
        {
            public string Key;
            public Type Service;
            public Type Implementation;
            public object Instance;
        }

        private readonly List<Component> _Components = new List<Component>();

        public void AddComponent(string key, Type service, Type implementation)
        {
            if (implementation == null)
                throw new ArgumentNullException("implementation");
            _Components.Add(new Component { Key = key, Service = service, Implementation = implementation });
        }

        public void AddComponent(string key, Type implementation)
        {
            AddComponent(key, implementation, implementation);
        }

        public void AddComponentInstance(string key, Type service, object instance)
        {
            _Components.Add(new Component { Key = key, Service = service, Instance = instance });
        }

        public void AddComponentInstance(string key, object instance)
        {
            AddComponentInstance(key, instance == null ? typeof(object) : instance.GetType(), instance);
        }

        public T Resolve<T>()
        {
            Component component = _Components.FirstOrDefault(c => typeof(T).IsAssignableFrom(c.Service) && c.Implementation != null)
                ?? _Components.FirstOrDefault(c => c.Instance is T);
            if (component == null)
                throw new InvalidOperationException("No component registered for " + typeof(T).FullName);
            return (T)Build(component);
        }

        public T Resolve<T>(string key)
        {
            Component component = _Components.FirstOrDefault(c => c.Key == key);
            if (component == null)
                throw new InvalidOperationException("No component registered under " + key);
            return (T)Build(component);
        }

        private object Build(Component component)
        {
            if (component.Implementation == null)
                return component.Instance;

            ConstructorInfo[] constructors = component.Implementation.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length).ToArray();
            foreach (ConstructorInfo constructor in constructors)
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                object[] arguments = new object[parameters.Length];
                bool filled = true;
                for (int i = 0; i < parameters.Length && filled; i++)
                    filled = TryFind(parameters[i], out arguments[i]);
                if (filled)
                    return constructor.Invoke(arguments);
            }
            throw new InvalidOperationException("No constructor of " + component.Implementation.FullName + " can be filled");
        }

        private bool TryFind(ParameterInfo parameter, out object value)
        {
            Component byName = _Components.FirstOrDefault(c => c.Instance != null && c.Key == parameter.Name
                && parameter.ParameterType.IsInstanceOfType(c.Instance));
            Component byType = byName ?? _Components.FirstOrDefault(c => c.Instance != null
                && parameter.ParameterType.IsInstanceOfType(c.Instance));
            value = byType == null ? null : byType.Instance;
            return byType != null;
        }
    }
}
