/*
 * Names the feature that changed and whether it was enabled or disabled, both set once at
 * construction.
 */
using System;

namespace SOLRELIO.Feature
{
	public class FeatureChangedEventArgs : EventArgs
	{
		public FeatureChangedEventArgs(string featureName, FeatureActionType action)
		{
			FeatureName = featureName;
			Action = action;
		}

		public string FeatureName { get; private set; }

		public FeatureActionType Action { get; private set; }
	}
}
