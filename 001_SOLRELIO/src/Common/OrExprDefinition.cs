using System;

namespace SOLRELIO.Common
{
	/// <summary>
	/// The definition of a "Or" expression; its operands are its children.
	/// </summary>
	[Serializable]
	public class OrExprDefinition : ExpressionDefinition
	{
	}
}
