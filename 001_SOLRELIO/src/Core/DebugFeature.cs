using SOLRELIO.Feature;
using SOLRELIO.Network;

namespace SOLRELIO.Core
{
	/// <summary>
	/// This feature controls access to the device controller debug UI. Many of the UI elements in the device controller UI
	/// use feature sets to control enabling and disabling of those UI elements, but that only half the story since the framework
	/// (Transponders, Devices, Connections, Messaging, etc) also need to know that debug visibility is available simply for
	/// conditional logic calculations, changing timing, etc.
	/// </summary>
	public class DebugFeature : FeatureBase, IFeature
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:SOLRELIO.Core.DebugFeature"/> class.
		/// </summary>
		public DebugFeature(string value, IDevice device)
			: base(value, device)
		{
		}

		/// <summary>
		/// Determines whether the feature is enabled
		/// </summary>
		/// <param name="name">The name of the feature</param>
		/// <returns>true if the feature is enabled, otherwise false</returns>
		public bool IsFeatureEnabled(string name)
		{
			// Every name reports as disabled, so any logic gated on this feature stays off.
			return false;
		}
	}
}
