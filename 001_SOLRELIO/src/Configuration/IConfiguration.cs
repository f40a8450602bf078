namespace SOLRELIO.Configuration
{
	/// <summary>
	/// A configuration made of named sections.
	/// </summary>
	public interface IConfiguration
	{
		bool HasSection(string name);

		Section GetSection(string name);

		void AddSection(Section section);
	}
}
