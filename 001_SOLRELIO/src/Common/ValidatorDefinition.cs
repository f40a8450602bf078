using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A validator of a control's text: its Type names the validator, Value holds its rule.
	/// </summary>
	[Serializable]
	public class ValidatorDefinition : ElementDefinition
	{
	}
}
