using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A widget of a widget set, by the name of its WidgetDefinition.
	/// </summary>
	[Serializable]
	public class LaunchWidgetDefinition : ConfigurationElement
	{
	}
}
