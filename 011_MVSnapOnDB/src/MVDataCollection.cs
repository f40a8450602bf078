/*
 * Keeps MVData items in insertion order and also indexes them by Name, so adding an item whose
 * non-null name is already present is rejected.
 */
using System.Collections.Generic;
using System.Data.Linq;
using System.Windows;
using System.Data.Linq.Mapping;
using System.Data.Linq.SqlClient;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Data.Common;
using SOLRELIO.Localization;
using SOLRELIO.Configuration;

namespace MVSnapOnDB
{
    public class MVDataCollection : KeyedCollection<string, MVData>
    {
        protected override string GetKeyForItem(MVData item)
        {
            return item.Name;
        }

        /// <summary>
        /// Copies the items into a new list in collection order; later changes to that list do not
        /// affect the collection.
        /// </summary>
        public List<MVData> GetMVDataAsList()
        {
            List<MVData> MVDatas = new List<MVData>();
            foreach (MVData mVData in this)
            {
                MVDatas.Add(mVData);
            }
            return MVDatas;
        }

    }
}
