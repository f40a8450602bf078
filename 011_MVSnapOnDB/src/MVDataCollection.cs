using System.Collections.Generic;
using System.Data.Linq;
using System.Windows;
using DbLinq.Data.Linq.Database;
using DbLinq.Util;
using DbLinq.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.Linq.SqlClient;
using DbLinq.Factory;
using DbLinq.Schema.Dbml;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using DbLinq.Schema;
using System.Data.Common;
using DbLinq.Data;
using DbLinq.Data.Linq.Sugar.Expressions;
using DbLinq.Data.Linq.Sugar;
using DbLinq.Vendor;
using DPI.Localization;
using SOLRELIO.Configuration;
using DPI.IDS;

namespace MVSnapOnDB
{
    /// <summary>
    /// Items are keyed by Name. Adding a second item with the same name throws an
    /// ArgumentException.
    /// </summary>
    public class MVDataCollection : KeyedCollection<string, MVData>
    {
        protected override string GetKeyForItem(MVData item)
        {
            return item.Name;
        }

        /// <summary>
        /// Returns a new list in insertion order. Changing the list does not change the collection.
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
