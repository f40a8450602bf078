using SOLRELIO.Core;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// Localized strings by key.
	/// </summary>
	public interface IResourceProvider
	{
		string GetString(string key);

		IDPIPackage Package { get; set; }

		/// <summary>
		/// Loads the strings of a language file; false when it cannot be read.
		/// </summary>
		bool Load(string fileName);
	}
}
