namespace SOLRELIO.Configuration
{
	/// <summary>
	/// A section of a configuration, filled from the XML element of its name.
	/// </summary>
	public interface ISection : IConfigurationElement
	{
		void Process(ConfigXmlReader reader);
	}
}
