using System;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// Base of the logical expression definitions.
	/// </summary>
	[Serializable]
	public class ExpressionDefinition : ElementDefinition
	{
	}
}
