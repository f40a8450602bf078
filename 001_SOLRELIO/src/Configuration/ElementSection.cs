using System;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using SOLRELIO.Util;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// A section that holds the elements written under it. Each element is created as the CLR type
	/// its "class" attribute names, else as the type the section element's "class" names, else as
	/// ElementDefinition; its [ConfigXMLField] properties are filled from the attributes and its
	/// child elements become its Children.
	/// </summary>
	public class ElementSection : Section
	{
		public const string ClassAttribute = "class";

		public ElementSection(string name, IConfiguration configuration) : base(name, configuration)
		{
		}

		public override void Process(ConfigXmlReader reader)
		{
			XElement sectionElement = XElement.Load(reader.Reader, LoadOptions.SetLineInfo);
			string defaultClass = (string)sectionElement.Attribute(ClassAttribute);
			foreach (XElement element in sectionElement.Elements())
			{
				AddChild(CreateElement(element, defaultClass));
			}
		}

		/// <summary>
		/// Builds one element and, below it, its children.
		/// </summary>
		protected static ConfigurationElement CreateElement(XElement xml, string defaultClass)
		{
			string className = (string)xml.Attribute(ClassAttribute) ?? defaultClass;
			Type type = className == null ? typeof(ElementDefinition) : TypeLoader.LoadType(className);
			ConfigurationElement element = (ConfigurationElement)Activator.CreateInstance(type, true);

			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				ConfigXMLFieldAttribute field = (ConfigXMLFieldAttribute)Attribute.GetCustomAttribute(property, typeof(ConfigXMLFieldAttribute), true);
				MethodInfo setter = property.GetSetMethod(true);
				if (field == null || setter == null)
				{
					continue;
				}
				XAttribute attribute = xml.Attribute(field.XmlName);
				if (attribute != null)
				{
					setter.Invoke(element, new object[] { ConvertValue(attribute.Value, property.PropertyType) });
				}
			}

			ElementTypeDefinition typeDefinition = element as ElementTypeDefinition;
			if (typeDefinition != null && !string.IsNullOrEmpty(typeDefinition.Type))
			{
				typeDefinition.TargetType = TypeLoader.LoadType(typeDefinition.Type);
			}

			foreach (XElement child in xml.Elements())
			{
				element.AddChild(CreateElement(child, null));
			}
			return element;
		}

		private static object ConvertValue(string text, Type targetType)
		{
			Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
			if (type == typeof(string) || type == typeof(object))
			{
				return text;
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text, true);
			}
			if (type == typeof(Type))
			{
				return TypeLoader.LoadType(text);
			}
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}
}
