using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SOLRELIO.Core;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// Strings of the package's AppData/Languages/&lt;language id&gt;/Application.lang, one
	/// "key=value" a line. A key that is not there is returned as its own text.
	/// </summary>
	public class ResourceProvider : IResourceProvider
	{
		public const int DefaultLanguageID = 1033;

		private IDPIPackage _Package;
		private int _LanguageID = DefaultLanguageID;
		private Dictionary<string, string> _Strings;

		public ResourceProvider()
		{
		}

		public IDPIPackage Package
		{
			get { return _Package; }
			set { _Package = value; _Strings = null; }
		}

		public int LanguageID
		{
			get { return _LanguageID; }
			set { _LanguageID = value; _Strings = null; }
		}

		public string GetString(string key)
		{
			if (key == null)
			{
				return string.Empty;
			}
			if (_Strings == null)
			{
				_Strings = Load();
			}
			string value;
			return _Strings.TryGetValue(key, out value) ? value : key;
		}

		/// <summary>
		/// Takes the strings of the given language file ("key=text" lines); false when it does not exist.
		/// </summary>
		public bool Load(string langFile)
		{
			if (!File.Exists(langFile))
			{
				return false;
			}
			_Strings = ReadStrings(langFile);
			return true;
		}

		private Dictionary<string, string> Load()
		{
			Dictionary<string, string> strings = new Dictionary<string, string>();
			if (_Package == null)
			{
				return strings;
			}
			string path = _Package.GetFileAbsoultePath(Path.Combine("AppData", "Languages", _LanguageID.ToString(CultureInfo.InvariantCulture), "Application.lang"));
			if (!File.Exists(path))
			{
				Log.Error("Language file " + path + " not found");
				return strings;
			}
			return ReadStrings(path);
		}

		private static Dictionary<string, string> ReadStrings(string path)
		{
			Dictionary<string, string> strings = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(path))
			{
				int separator = line.IndexOf('=');
				if (separator > 0)
				{
					strings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
				}
			}
			return strings;
		}
	}
}
