using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// Base of the configured UI controls.
	/// </summary>
	[Serializable]
	public class ControlDefinition : ElementDefinition
	{
	}
}
