using System;

namespace SOLRELIO.Feature
{
	/// <summary>
	/// A device feature that tells which feature names are enabled.
	/// </summary>
	public interface IFeature : IDisposable
	{
		bool IsFeatureEnabled(string name);

		void InitializeFeature();

		bool IsInitialized();

		void Close();

		event FeatureChangedDelegate FeatureChanged;
	}
}
