using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// Base of the logical expression definitions.
	/// </summary>
	[Serializable]
	public class ExpressionDefinition : ElementDefinition
	{
	}
}
