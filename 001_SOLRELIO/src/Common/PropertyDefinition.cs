using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A named property of a definition, such as the "Unit" or "Enum" of a variable; its Value names
	/// the element it refers to.
	/// </summary>
	[Serializable]
	public class PropertyDefinition : ElementDefinition
	{
	}
}
