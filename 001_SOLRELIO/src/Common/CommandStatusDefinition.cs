using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// The response codes of a command; its children are ErrorDefinitions.
	/// </summary>
	[Serializable]
	public class CommandStatusDefinition : ElementDefinition
	{
	}
}
