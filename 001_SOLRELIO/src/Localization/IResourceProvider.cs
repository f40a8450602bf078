namespace SOLRELIO.Localization
{
	/// <summary>
	/// Localized strings by key.
	/// </summary>
	public interface IResourceProvider
	{
		string GetString(string key);

		bool Load(string langFile);
	}
}
