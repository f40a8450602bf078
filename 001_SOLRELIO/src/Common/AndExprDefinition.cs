using System;

namespace SOLRELIO.Common
{
	/// <summary>
	/// The definition of a "And" expression; its operands are its children.
	/// </summary>
	[Serializable]
	public class AndExprDefinition : ExpressionDefinition
	{
	}
}
