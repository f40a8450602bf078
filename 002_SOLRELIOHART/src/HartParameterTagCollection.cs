/*
 * A list of parameter tags with name-based helpers. Find and Contains match on a tag's Name, while
 * FindAll matches on its Group and collects every member of that group. All three reject a null or
 * empty argument before searching.
 */
namespace SOLRELIO.HART
{
    public class HartParameterTagCollection : System.Collections.Generic.List<HartParameterTag>
    {
        /// <summary>
        /// Returns the first tag whose Name equals itemName exactly (case-sensitive), or null when
        /// none matches.
        /// </summary>
        public HartParameterTag Find(string itemName) {
            HartParameterTag result;
            SOLRELIO.Util.Guard.StringNotNullOrEmpty(itemName, "ItemName");
            result = null;
            result = base.Find(compareItem => { return itemName == compareItem.Name; });
            return result;
        }

        /// <summary>
        /// Compares against Group, not Name. For example, FindAll("G") returns every tag whose
        /// Group is "G" in list order, or an empty collection when there is none.
        /// </summary>
        public HartParameterTagCollection FindAll(string itemName) {
            HartParameterTagCollection result;
            System.Collections.Generic.List<HartParameterTag> items;
            SOLRELIO.Util.Guard.StringNotNullOrEmpty(itemName, "ItemName");

            result = new HartParameterTagCollection();
            items = base.FindAll(compareItem => { return itemName == compareItem.Group; });

            if (items != null) {
                foreach (HartParameterTag item in items) {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Overloads List.Contains, which compares whole items. This version is true when Find
        /// locates a tag by Name.
        /// </summary>
        public bool Contains(string itemName) {
            SOLRELIO.Util.Guard.StringNotNullOrEmpty(itemName, "ItemName");
            bool result = false;
            HartParameterTag item = this.Find(itemName);
            if (item != null) result = true;
            return result;
        }
    }
}
