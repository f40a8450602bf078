namespace SOLRELIO.Feature
{
	/// <summary>
	/// How a feature changed.
	/// </summary>
	public enum FeatureActionType
	{
		Enabled,
		Disabled
	}
}
