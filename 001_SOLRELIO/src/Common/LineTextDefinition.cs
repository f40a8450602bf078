using System;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A text control drawn with a line under it.
	/// </summary>
	[Serializable]
	public class LineTextDefinition : ControlDefinition
	{
	}
}
