using System;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A text control drawn with a wave under it.
	/// </summary>
	[Serializable]
	public class WaveTextDefinition : ControlDefinition
	{
	}
}
