using System;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// Base class for all Configuration Sections. ConfigurationSection is used 
	/// for adapter enumerations,  SystemSettingsSection, Tools section etc.
	/// </summary>
	public abstract class Section : ConfigurationElement, ISection
	{
		/// <summary>
		/// The configuration reference is not serialized with the section.
		/// </summary>
		[NonSerialized]
		protected IConfiguration _Configuration;
		public abstract void Process(ConfigXmlReader reader);
		public Section(string name, IConfiguration configuration) : base(name)
		{
			_Configuration = configuration;
		}
	}
}
