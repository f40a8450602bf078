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

		bool Load(string langFile);
	}
}
