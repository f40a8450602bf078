using SOLRELIO.Common;

namespace SOLRELIO.Data
{
	/// <summary>
	/// One choice of an enumeration data item: its value and display text.
	/// </summary>
	public class EnumItem
	{
		public EnumItem(string name, object value, string text)
		{
			Name = name;
			Value = value;
			Text = text;
		}

		public string Name { get; set; }

		public object Value { get; set; }

		public string Text { get; set; }

		public EnumItemDefinition EnumItemDefinition { get; set; }

		public override string ToString()
		{
			return Text;
		}
	}
}
