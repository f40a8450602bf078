using System.Collections.Generic;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A named list of items read together.
	/// </summary>
	public class Group
	{
		private List<GroupItemName> _ItemList = new List<GroupItemName>();

		public Group(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public IEnumerable<GroupItemName> ItemList
		{
			get { return _ItemList; }
		}

		public void AddItem(GroupItemName item)
		{
			_ItemList.Add(item);
		}
	}
}
