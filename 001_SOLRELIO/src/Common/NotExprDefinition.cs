using System;

namespace SOLRELIO.Common
{
	/// <summary>
	/// The definition of a "Not" expression; its operands are its children.
	/// </summary>
	[Serializable]
	public class NotExprDefinition : ExpressionDefinition
	{
	}
}
