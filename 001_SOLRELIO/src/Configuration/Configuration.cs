using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SOLRELIO.Util;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// A configuration loaded from an XML file:
	/// <code>
	/// &lt;configuration&gt;
	///   &lt;configSections&gt;
	///     &lt;section name="variableSection" type="SOLRELIO.Configuration.ElementSection, SOLRELIO"/&gt;
	///   &lt;/configSections&gt;
	///   &lt;include file="Other.xml"/&gt;
	///   &lt;variableSection class="SOLRELIO.Common.VariableDefinition"&gt;
	///     &lt;variable name="Density" dataType="Float"/&gt;
	///   &lt;/variableSection&gt;
	/// &lt;/configuration&gt;
	/// </code>
	/// The section declarations go to ConfigurationSection, every other top element to the section
	/// handler declared under its name. An included file is looked for beside the including file and
	/// then in each include directory, and loads into the same configuration.
	/// </summary>
	public class Configuration : IConfiguration, IDisposable
	{
		public const string ConfigSectionsName = "configSections";
		public const string IncludeName = "include";

		protected List<string> _IncludeDirectoryCollection = new List<string>();
		private List<Section> _Sections = new List<Section>();

		public Configuration()
		{
		}

		/// <summary>
		/// Loads the file and its includes. A missing or malformed file throws.
		/// </summary>
		public virtual bool Load(string path)
		{
			Guard.StringNotNullOrEmpty(path, "path");
			XmlReaderSettings settings = new XmlReaderSettings
			{
				IgnoreComments = true,
				IgnoreWhitespace = true,
				DtdProcessing = DtdProcessing.Prohibit,
				XmlResolver = null
			};

			using (XmlReader reader = XmlReader.Create(path, settings))
			{
				reader.MoveToContent();
				while (reader.Read())
				{
					if (reader.NodeType != XmlNodeType.Element)
					{
						continue;
					}

					string name = reader.LocalName;
					if (name == IncludeName)
					{
						Load(ResolveInclude(reader.GetAttribute("file"), path));
						continue;
					}

					using (ConfigXmlReader sectionReader = new ConfigXmlReader(reader.ReadSubtree(), path))
					{
						if (name == ConfigSectionsName)
						{
							new ConfigurationSection(name, this).Process(sectionReader);
						}
						else if (HasSection(name))
						{
							GetSection(name).Process(sectionReader);
						}
						else
						{
							Log.Error("No section declared for element " + name + " in " + path);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Does nothing here; derived configurations set themselves up after Load.
		/// </summary>
		public virtual void Initialize()
		{
		}

		private string ResolveInclude(string file, string includingPath)
		{
			Guard.StringNotNullOrEmpty(file, "file");
			List<string> candidates = new List<string>();
			candidates.Add(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(includingPath)), file));
			foreach (string directory in _IncludeDirectoryCollection)
			{
				candidates.Add(Path.Combine(directory, file));
			}
			foreach (string candidate in candidates)
			{
				if (File.Exists(candidate))
				{
					return candidate;
				}
			}
			throw new FileNotFoundException("Include file " + file + " not found", file);
		}

		#region IConfiguration Members

		public bool HasSection(string name)
		{
			return GetSection(name) != null;
		}

		/// <summary>
		/// The section of the name, or null.
		/// </summary>
		public Section GetSection(string name)
		{
			return _Sections.Find(s => s.Name == name);
		}

		public void AddSection(Section section)
		{
			Guard.ArgumentNotNull(section, "section");
			_Sections.Add(section);
		}

		#endregion

		/// <summary>
		/// A section of the name, else the first element of the name within a section, else null.
		/// </summary>
		public IConfigurationElement GetElement(string name)
		{
			Section section = GetSection(name);
			if (section != null)
			{
				return section;
			}
			foreach (Section each in _Sections)
			{
				IConfigurationElement element = each.GetElement(name);
				if (element != null)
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
				foreach (Section section in _Sections)
				{
					section.Dispose();
				}
				_Sections.Clear();
			}
		}
	}
}
