using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// Base of every configuration element: a name and the child elements, found by name.
	/// </summary>
	[Serializable]
	public class ConfigurationElement : IConfigurationElement, IDisposable
	{
		private ObservableCollection<IConfigurationElement> _Children = new ObservableCollection<IConfigurationElement>();
		private ReadOnlyObservableConfigurationElementCollection _ReadOnlyChildren;

		public ConfigurationElement()
		{
			_ReadOnlyChildren = new ReadOnlyObservableConfigurationElementCollection(_Children);
		}

		public ConfigurationElement(string name) : this()
		{
			Name = name;
		}

		[ConfigXMLField("name")]
		public string Name { get; set; }

		public ReadOnlyObservableConfigurationElementCollection Children
		{
			get { return _ReadOnlyChildren; }
		}

		public IEnumerable<IConfigurationElement> GetChildren()
		{
			return _Children;
		}

		/// <summary>
		/// Adds a child; the loader builds the element tree through this.
		/// </summary>
		public void AddChild(IConfigurationElement element)
		{
			_Children.Add(element);
		}

		/// <summary>
		/// The first child of the name, or null.
		/// </summary>
		public IConfigurationElement GetElement(string name)
		{
			foreach (IConfigurationElement element in _Children)
			{
				if (element.Name == name)
				{
					return element;
				}
			}
			return null;
		}

		public bool ContainsElement(string name)
		{
			return GetElement(name) != null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (IConfigurationElement element in _Children)
				{
					IDisposable disposable = element as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				_Children.Clear();
			}
		}
	}
}
