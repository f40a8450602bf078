using System.Collections.ObjectModel;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// Read-only view of the child elements of a configuration element.
	/// </summary>
	public class ReadOnlyObservableConfigurationElementCollection : ReadOnlyObservableCollection<IConfigurationElement>
	{
		public ReadOnlyObservableConfigurationElementCollection(ObservableCollection<IConfigurationElement> list) : base(list)
		{
		}
	}
}
