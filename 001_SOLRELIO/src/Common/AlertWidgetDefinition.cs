using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A set of alert widgets shown together; the children name them (LaunchWidgetDefinition).
	/// </summary>
	[Serializable]
	public class AlertWidgetDefinition : ConfigurationElement
	{
	}
}
