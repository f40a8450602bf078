/*
 * Stores HART commands keyed by each command's Name, so they can be looked up by name, and adding
 * a duplicate name throws.
 */
using System.Collections.ObjectModel;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    public class HartCommandCollection : KeyedCollection<string, HartCommand>
    {
        protected override string GetKeyForItem(HartCommand item)
        {
            return item.Name;
        }
    }
}
