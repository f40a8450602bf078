using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A configured item, named by its Name.
	/// </summary>
	[Serializable]
	public class ItemDefinition : ElementDefinition
	{
	}
}
