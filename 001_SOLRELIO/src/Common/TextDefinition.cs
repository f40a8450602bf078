using System;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A text control drawn plain.
	/// </summary>
	[Serializable]
	public class TextDefinition : ControlDefinition
	{
	}
}
