namespace SOLRELIO.Configuration
{
	/// <summary>
	/// A named element of a configuration with its child elements.
	/// </summary>
	public interface IConfigurationElement
	{
		string Name { get; }

		ReadOnlyObservableConfigurationElementCollection Children { get; }

		IConfigurationElement GetElement(string name);
	}
}
