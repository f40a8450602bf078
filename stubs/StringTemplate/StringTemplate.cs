// Stand-in for the StringTemplate 3 C# port (Antlr.StringTemplate, not served): only what the SOLRELIO
// CSV export uses. A template holds text with $name$ and $name.Property.Property$ expressions; ToString()
// puts in each attribute's value (a public property or field read by reflection; a list gives its items
// one after another; a missing value gives nothing). \$ writes a plain $.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Antlr.StringTemplate
{
    public class StringTemplate
    {
        private static readonly Regex Expression = new Regex(@"\\\$|\$([A-Za-z_]\w*(?:\.[A-Za-z_]\w*)*)\$");

        private readonly string template;
        private readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

        public StringTemplate(string template)
        {
            this.template = template ?? string.Empty;
        }

        public void SetAttribute(string name, object value)
        {
            attributes[name] = value;
        }

        public override string ToString()
        {
            return Expression.Replace(template, match =>
            {
                if (!match.Groups[1].Success)
                    return "$";
                string[] path = match.Groups[1].Value.Split('.');
                object value;
                if (!attributes.TryGetValue(path[0], out value))
                    return string.Empty;
                for (int i = 1; i < path.Length && value != null; i++)
                    value = Member(value, path[i]);
                return Text(value);
            });
        }

        private static object Member(object target, string name)
        {
            var dictionary = target as IDictionary;
            if (dictionary != null)
                return dictionary.Contains(name) ? dictionary[name] : null;
            Type type = target.GetType();
            PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.GetIndexParameters().Length == 0)
                return property.GetValue(target, null);
            FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
            return field != null ? field.GetValue(target) : null;
        }

        private static string Text(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is string)
                return (string)value;
            var items = value as IEnumerable;
            if (items == null)
                return value.ToString();
            var text = new StringBuilder();
            foreach (object item in items)
                text.Append(Text(item));
            return text.ToString();
        }
    }
}
