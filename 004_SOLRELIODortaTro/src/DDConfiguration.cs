/*
 * Loads a device-description configuration file and indexes its sections into lookup collections:
 * DD item definitions, the index subset of those items, and OPC groups with the item tags they
 * contain. Initialize drives the whole flow, so _ConfigPath must be set before it is called. It
 * adds the Devices folder to the include directories, loads the file, then fills the DD
 * collections and the OPC collections, in that order. Each item tag is stored twice, once in its
 * group and once in a flat list that GetGroupName searches to map an item back to its group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Configuration;
using System.Collections.ObjectModel;

namespace SOLRELIO.DortaTro
{
    public class DDConfiguration : SOLRELIO.Configuration.Configuration
    {
        /// <summary>
        /// Path that Initialize hands to Load; it must be assigned before Initialize runs.
        /// </summary>
        public string _ConfigPath;
        private OPCItemTagCollection _OPCItemTagCollection = new OPCItemTagCollection();
        private DDItemCollection _DDItemCollection = new DDItemCollection();
        private DDIndexItemCollection _DDIndexItemCollection = new DDIndexItemCollection();
        private OPCGroupCollection _OPCGroupCollection = new OPCGroupCollection();

        public OPCItemTagCollection OPCItemTagCollection
        {
            get { return _OPCItemTagCollection; }
            set { _OPCItemTagCollection = value; }
        }

        public DDItemCollection DDItemCollection
        {
            get { return _DDItemCollection; }
            set { _DDItemCollection = value; }
        }

        public DDIndexItemCollection DDIndexItemCollection
        {
            get { return _DDIndexItemCollection; }
            set { _DDIndexItemCollection = value; }
        }

        public OPCGroupCollection OPCGroupCollection
        {
            get { return _OPCGroupCollection; }
            set { _OPCGroupCollection = value; }
        }

        public void Initialize()
        {
            // Each call to Initialize appends this directory again and re-adds every item and
            // group, so a second call makes the keyed group collection throw ArgumentException on
            // the first repeated group name.
            base._IncludeDirectoryCollection.Add(SnapOnApplication.GetAbsoultePath("\\Devices"));
            Load(_ConfigPath);
            InitializeDDVars();
            InitializeOPCGroups();
        }

        public void InitializeDDVars()
        {
            // Without a DDItemSection element, both DD collections stay empty.
            if (ContainsElement("DDItemSection"))
            {
                Section sec = GetElement("DDItemSection") as Section;
                // The foreach casts every child to DDItemDefinition, so a child of any other type
                // throws InvalidCastException and stops the scan. For the same reason, the
                // is-check on the next line is always true.
                foreach (DDItemDefinition var in sec.Children)
                {
                    if (var is DDItemDefinition)
                    {
                        _DDItemCollection.Add(var as DDItemDefinition);
                    }
                    // DDIndexItemDefinition derives from DDItemDefinition, so an index item lands
                    // in both collections: two plain items and one index item give three DD items
                    // and one index item.
                    if(var is DDIndexItemDefinition)
                    {
                        _DDIndexItemCollection.Add(var as DDIndexItemDefinition);
                    }
                }
            }
        }

        public void InitializeOPCGroups()
        {
            if (ContainsElement("OPCGroupSection"))
            {
                IConfigurationElement cfgele = GetElement("OPCGroupSection");
                foreach (var ele in cfgele.Children)
                {
                    // Every child of OPCGroupSection must be an OPCGroupDefinition; the hard cast
                    // throws for anything else.
                    OPCGroupDefinition groupDef = (OPCGroupDefinition)ele;
                    // Replaces the group's initial empty tag list with tags built from its
                    // children; AddOPCItemCollection also appends those tags to the flat list.
                    groupDef.OPCItemTagCollection = AddOPCItemCollection(groupDef.Name,groupDef.Children );
                    // The collection is keyed by group Name, so a second group with the same name
                    // throws ArgumentException, and groups already added stay in place.
                    _OPCGroupCollection.Add(groupDef);
                }
            }
        }

        /// <summary>
        /// Builds one tag per OPCItemDefinition child, stamped with groupName, and adds each tag to
        /// both the returned list and the shared flat list. Children of other element types are
        /// skipped, but each child must still be a ConfigurationElement for the cast to succeed.
        /// </summary>
        public OPCItemTagCollection AddOPCItemCollection(string groupName,ReadOnlyObservableConfigurationElementCollection elementCollection)
        {
            OPCItemTagCollection _OPCItems = new OPCItemTagCollection();
            foreach (IConfigurationElement ele in elementCollection)
            {
                ConfigurationElement cfgEle = (ConfigurationElement)ele;
                OPCItemDefinition variableDefinition = cfgEle as OPCItemDefinition;
                if (variableDefinition != null)
                {
                    OPCItemTag item = new OPCItemTag();
                    item.Name = variableDefinition.Name;
                    item.Group = groupName;
                    _OPCItems.Add(item);
                    _OPCItemTagCollection.Add(item);
                }
            }
            return _OPCItems;
        }

        public string GetGroupName(string OPCItem)
        {
            // Find returns the first tag with this name. When two groups hold the same item name,
            // the group loaded first wins. An unknown name yields an empty string, not null.
            OPCItemTag item = _OPCItemTagCollection.Find(OPCItem);
            if (item != null)
            {
                return item.Group;
            }
            return "";
        }

        /// <summary>
        /// To check whether this is a index variable
        /// </summary>
        /// <param name="item">variable</param>
        /// <returns>true or false</returns>
        public bool IsIndexItem(string item)
        {
            // Exact, case-sensitive match on Name; VarName and IndexName play no part in the test.
            DDIndexItemDefinition index = (from I in DDIndexItemCollection where
                                        I.Name == item select I).FirstOrDefault();
            if (index != null)
                return true;
            return false;
        }

        /// <summary>
        /// A collection is cleared and released only when it holds entries; an empty collection
        /// stays assigned.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_OPCItemTagCollection != null && _OPCItemTagCollection.Count > 0)
            {
                _OPCItemTagCollection.Clear();
                _OPCItemTagCollection = null;
            }

            if (_OPCGroupCollection != null && _OPCGroupCollection.Count > 0)
            {
                _OPCGroupCollection.Clear();
                _OPCGroupCollection = null;
            }

            if (_DDIndexItemCollection != null && _DDIndexItemCollection.Count > 0)
            {
                _DDIndexItemCollection.Clear();
                _DDIndexItemCollection = null;
            }

            base.Dispose(disposing);
        }

    }
    /// <summary>
    /// Update index configuration for DD
    /// </summary>
    [global::System.Serializable()]
    public class DDItemDefinition : ElementDefinition
    {
        private string _VarName;

        [ConfigXMLFieldAttribute("VarName")]
        public string VarName
        {
            get { return _VarName; }
            set { _VarName = value; }
        }
    }

    [global::System.Serializable()]
    public class DDIndexItemDefinition : DDItemDefinition
    {
        private string _IndexName;
        private string _group;

        [ConfigXMLFieldAttribute("IndexName")]
        public string IndexName
        {
            get { return _IndexName; }
            set { _IndexName = value; }
        }

        [ConfigXMLFieldAttribute("group")]
        public string group
        {
            get { return _group; }
            set { _group = value; }
        }
    }

    [global::System.Serializable()]
    public class OPCGroupSection : ElementDefinition
    {
    }

    /// <summary>
    /// A plain list: duplicate names are kept, unlike in the keyed OPCGroupCollection.
    /// </summary>
    public class DDItemCollection : System.Collections.Generic.List<DDItemDefinition>
    {

    }


    public class DDIndexItemCollection : System.Collections.Generic.List<DDIndexItemDefinition>
    {

    }

    /// <summary>
    /// AddOPCItemCollection turns only children of this type into OPC item tags.
    /// </summary>
    class OPCItemDefinition : ElementDefinition
    {

    }

    class OPCItemCollection : System.Collections.Generic.List<OPCItemDefinition>
    {
        /// <summary>
        /// Find any one item from the collection 
        /// </summary>
        /// <param name="itemName">item name</param>
        /// <returns>return the modelvarable definition </returns>
        public OPCItemDefinition Find(string itemName)
        {
            // itemName passes through Guard before the search. The search compares Name exactly
            // and returns the first match, or null when nothing matches.
            SOLRELIO.Util.Guard.StringNotNullOrEmpty(itemName, "ItemName");

            OPCItemDefinition result = null;

            result = base.Find(delegate(OPCItemDefinition compareItem) { return itemName == compareItem.Name; });

            return result;
        }

        /// <summary>
        /// provides all the matched items
        /// </summary>
        /// <param name="itemName">item name</param>
        /// <returns>returns the OPCItem Collection</returns>
        public OPCItemCollection FindAll(string itemName)
        {
            SOLRELIO.Util.Guard.StringNotNullOrEmpty(itemName, "ItemName");

            OPCItemCollection results = new OPCItemCollection();

            // List.FindAll returns an empty list rather than null when nothing matches, so the
            // null check below always passes and an empty collection comes back.
            List<OPCItemDefinition> matches = base.FindAll(delegate(OPCItemDefinition compareItem)
            {
                return itemName == compareItem.Name;
            });

            if (matches != null)
            {
                foreach (OPCItemDefinition match in matches)
                {
                    results.Add(match);
                }
            }

            return results;
        }
    }


    /// <summary>
    /// Holds the tags InitializeOPCGroups builds for this group; its Name is the key in
    /// OPCGroupCollection.
    /// </summary>
    public class OPCGroupDefinition : OPCGroupSection
    {
        private OPCItemTagCollection _OPCItemTagCollection = new OPCItemTagCollection();

        public OPCItemTagCollection OPCItemTagCollection
        {
            get { return _OPCItemTagCollection; }
            set { _OPCItemTagCollection = value; }
        }
    }



    public class OPCGroupCollection : System.Collections.ObjectModel.KeyedCollection<string, OPCGroupDefinition>
    {
        /// <summary>
        /// A null item goes through Guard before its Name is read as the key.
        /// </summary>
        protected override string GetKeyForItem(OPCGroupDefinition item)
        {
            SOLRELIO.Util.Guard.ArgumentNotNull(item, "OPCGroupDefinition");

            return item.Name;
        }
    }

    /// <summary>
    /// Name and Group are filled by AddOPCItemCollection.
    /// </summary>
    public class OPCItemTag
    {
        private string _Name;
        private string _Group;
        private string _IsIndex;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Group
        {
            get { return _Group; }
            set { _Group = value; }
        }

        public string IsIndex
        {
            get { return _IsIndex; }
            set { _IsIndex = value; }
        }
    }


    public class OPCItemTagCollection : System.Collections.Generic.List<OPCItemTag>
    {
        /// <summary>
        /// Find any one item from the collection
        /// </summary>
        /// <param name="itemName">Name of the item</param>
        /// <returns>returns the OPCItem</returns>
        public OPCItemTag Find(string itemName)
        {
            // Same first-match-by-Name rule as OPCItemCollection.Find, so GetGroupName and
            // Contains only ever see the first tag of a repeated name.
            SOLRELIO.Util.Guard.StringNotNullOrEmpty(itemName, "ItemName");

            OPCItemTag result = null;

            result = base.Find(delegate(OPCItemTag compareItem) { return itemName == compareItem.Name; });

            return result;
        }

        /// <summary>
        /// provides all the matched items
        /// </summary>
        /// <param name="itemName">Name of the item</param>
        /// <returns>returns the OPCItemTagCollection</returns>
        public OPCItemTagCollection FindAll(string itemName)
        {
            SOLRELIO.Util.Guard.StringNotNullOrEmpty(itemName, "ItemName");

            OPCItemTagCollection results = new OPCItemTagCollection();

            List<OPCItemTag> matches = base.FindAll(delegate(OPCItemTag compareItem)
            {
                // Unlike Find, this compares Group, so the argument is a group name: FindAll("G1")
                // returns every tag built for group G1.
                return itemName == compareItem.Group;
            });

            if (matches != null)
            {
                foreach (OPCItemTag match in matches)
                {
                    results.Add(match);
                }
            }

            return results;
        }

        /// <summary>
        /// checks for containing the item in the enumeration collection
        /// </summary>
        /// <param name="itemName">ItemName</param>
        /// <returns>boolean</returns>
        public bool Contains(string itemName)
        {
            SOLRELIO.Util.Guard.StringNotNullOrEmpty(itemName, "ItemName");
            bool foundFlag = false;
            // Contains is simply a Find that checks for a non-null result, so the same Guard and
            // exact-name rules apply.
            OPCItemTag result = this.Find(itemName);
            if (result != null)
            {
                foundFlag = true;
            }
            return foundFlag;
        }
    }

}
