using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// One path of a wizard: its children name the pages in order (MethodPageNameDefinition).
	/// </summary>
	[Serializable]
	public class MethodPathDefinition : ConfigurationElement
	{
	}
}
