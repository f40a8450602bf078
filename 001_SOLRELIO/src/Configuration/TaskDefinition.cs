using System;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// A task a data source can run: its Name and the task class (Type).
	/// </summary>
	[Serializable]
	public class TaskDefinition : ElementDefinition
	{
	}
}
