using System;
using SOLRELIO.Configuration;
using SOLRELIO.Util;

namespace SOLRELIO.Typing
{
	/// <summary>
	/// Maps a name to the CLR type written in its "type" attribute. The type is looked up on first
	/// use and kept, since a command type is asked for on each command built.
	/// </summary>
	[Serializable]
	public class TypeDefinition : ElementDefinition
	{
		[NonSerialized]
		private Type _ObjectType;

		public Type ObjectType
		{
			get
			{
				if (_ObjectType == null)
				{
					_ObjectType = TypeLoader.LoadType(Type);
				}
				return _ObjectType;
			}
		}
	}
}
