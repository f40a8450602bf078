/*
 * Handler signature for the FeatureChanged event of a device feature.
 */
namespace SOLRELIO.Feature
{
	public delegate void FeatureChangedDelegate(object sender, FeatureChangedEventArgs e);
}
