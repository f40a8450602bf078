using System;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// A named property of a definition, given as a child element with its value; e.g. the Unit
	/// (the variable holding the unit code) or the Enum (the enumeration naming the units) of a
	/// variable.
	/// </summary>
	[Serializable]
	public class PropertyDefinition : ElementDefinition
	{
	}
}
