using System;
using SOLRELIO.Configuration;
using SOLRELIO.Util;

namespace SOLRELIO.Typing
{
	/// <summary>
	/// Maps a name to the CLR type written in its "type" attribute.
	/// </summary>
	[Serializable]
	public class TypeDefinition : ElementDefinition
	{
		public Type ObjectType
		{
			get { return TypeLoader.LoadType(Type); }
		}
	}
}
