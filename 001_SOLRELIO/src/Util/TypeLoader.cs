using System;
using System.Reflection;

namespace SOLRELIO.Util
{
	/// <summary>
	/// Finds a type by its name: "Namespace.Type, Assembly" loads the assembly, a bare
	/// "Namespace.Type" is looked for in the assemblies already loaded.
	/// </summary>
	public static class TypeLoader
	{
		public static Type LoadType(string typeName)
		{
			Type type;
			Assembly assembly;
			Load(typeName, out type, out assembly);
			return type;
		}

		public static void Load(string typeName, out Type type, out Assembly assembly)
		{
			Guard.StringNotNullOrEmpty(typeName, "typeName");
			type = Type.GetType(typeName, false);
			if (type == null)
			{
				int separator = typeName.IndexOf(',');
				if (separator > 0)
				{
					type = Assembly.Load(typeName.Substring(separator + 1).Trim()).GetType(typeName.Substring(0, separator).Trim(), false);
				}
				else
				{
					foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
					{
						type = loaded.GetType(typeName, false);
						if (type != null)
						{
							break;
						}
					}
				}
			}
			if (type == null)
			{
				throw new TypeLoadException("Type " + typeName + " not found");
			}
			assembly = type.Assembly;
		}
	}
}
