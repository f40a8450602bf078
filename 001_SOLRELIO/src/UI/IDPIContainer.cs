using System;

namespace SOLRELIO.UI
{
	/// <summary>
	/// The object container of an application: instances and types registered, objects resolved
	/// with their constructor arguments taken from the container.
	/// </summary>
	public interface IDPIContainer : IDisposable
	{
		void RegisterInstance<T>(T instance);

		void RegisterInstance<T>(string name, T instance);

		void RegisterInstanceWithLifetimeManager<T>(T instance);

		void RegisterInstanceWithLifetimeManager<T>(string name, T instance);

		void RegisterTypeWithLifetimeManager(Type from, Type to);

		T Resolve<T>();

		object Resolve(Type type);
	}
}
