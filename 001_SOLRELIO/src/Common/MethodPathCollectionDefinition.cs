using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// The paths of a wizard, each a MethodPathDefinition by name.
	/// </summary>
	[Serializable]
	public class MethodPathCollectionDefinition : ConfigurationElement
	{
	}
}
