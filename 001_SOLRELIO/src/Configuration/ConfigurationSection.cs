/*
 * Scans configuration XML for section elements and registers one handler per distinct name
 * attribute on the shared configuration. The first time an element is handled, this section adds
 * itself under its own name if that name is absent. Each new handler type is then loaded from the
 * type attribute and built through a container. A failure on one element is logged with its file
 * and line, and reading continues with the next element.
 */
using System;
using SOLRELIO.Util;
using InversionOfControl;


namespace SOLRELIO.Configuration
{
	public class ConfigurationSection : Section
	{
		#region Constructor

		public ConfigurationSection(string name, IConfiguration configuration) : base(name, configuration)
		{
		}

		#endregion

		/// <summary>
		/// Processes the configuration XML.
		/// </summary>
		/// <param name="configXmlReader">The config XML reader.</param>
		public override void Process(ConfigXmlReader configXmlReader)
		{
			Guard.ArgumentNotNull(configXmlReader, "configXmlReader");

			while (configXmlReader.Read())
			{
				if (configXmlReader.IsStartElement() && configXmlReader.Name == "section")
				{
					string name = configXmlReader.GetAttribute("name");
					string type = configXmlReader.GetAttribute("type");

					try
					{
						Section newsection = null;

						if (_Configuration.HasSection(Name))
						{
							newsection = _Configuration.GetSection(Name);
						}
						else
						{
							newsection = this;
							_Configuration.AddSection(newsection);
						}

						// A name that is already registered is skipped, so when names repeat the
						// first element wins.
						if (!_Configuration.HasSection(name))
						{
							CompactContainer container = new CompactContainer();
							container.AddComponent("sectionHandler", typeof(Section), TypeLoader.LoadType(type));
							container.AddComponentInstance("configuration", typeof(IConfiguration), _Configuration);
							container.AddComponentInstance("name", name);
							Section section = container.Resolve<Section>();

							_Configuration.AddSection(section);
						}
					}
					catch (Exception e)
					{
						Log.Error("Error while loading configuration section " + name +
								" on file " + configXmlReader.Filename + " on line " +
								configXmlReader.LineNumber.ToString(System.Globalization.CultureInfo.CurrentCulture), e);
					}
				}
			}
		}
	}
}
