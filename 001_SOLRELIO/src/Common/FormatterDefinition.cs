using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A value formatter of the formatter section: its name and the CLR type (Type) that formats.
	/// </summary>
	[Serializable]
	public class FormatterDefinition : ElementDefinition
	{
	}
}
