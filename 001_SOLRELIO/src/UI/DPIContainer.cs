using System;
using Unity;
using Unity.Lifetime;

namespace SOLRELIO.UI
{
	/// <summary>
	/// The application container, kept by a Unity container. "WithLifetimeManager" registrations
	/// live as long as the container and give one shared object.
	/// </summary>
	public class DPIContainer : IDPIContainer
	{
		private IUnityContainer _Container = new UnityContainer();

		public DPIContainer()
		{
		}

		/// <summary>Keeps its registrations in the given container (a bootstrapper's).</summary>
		public DPIContainer(IUnityContainer container)
		{
			_Container = container;
		}

		public void RegisterInstance<T>(T instance)
		{
			_Container.RegisterInstance<T>(instance);
		}

		public void RegisterInstance<T>(string name, T instance)
		{
			_Container.RegisterInstance<T>(name, instance);
		}

		public void RegisterInstanceWithLifetimeManager<T>(T instance)
		{
			_Container.RegisterInstance<T>(instance, new ContainerControlledLifetimeManager());
		}

		public void RegisterInstanceWithLifetimeManager<T>(string name, T instance)
		{
			_Container.RegisterInstance<T>(name, instance, new ContainerControlledLifetimeManager());
		}

		public void RegisterTypeWithLifetimeManager(Type from, Type to)
		{
			_Container.RegisterType(from, to, new ContainerControlledLifetimeManager());
		}

		public T Resolve<T>()
		{
			return _Container.Resolve<T>();
		}

		public object Resolve(Type type)
		{
			return _Container.Resolve(type);
		}

		public void Dispose()
		{
			if (_Container != null)
			{
				_Container.Dispose();
				_Container = null;
			}
		}
	}
}
