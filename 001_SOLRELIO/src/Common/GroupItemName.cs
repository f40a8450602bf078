namespace SOLRELIO.Common
{
	/// <summary>
	/// The name and label of one item of a group.
	/// </summary>
	public class GroupItemName
	{
		public GroupItemName(string name, string label)
		{
			Name = name;
			Label = label;
		}

		public string Name { get; private set; }

		public string Label { get; private set; }
	}
}
