#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Common = SOLRELIO.Common;
using Util = SOLRELIO.Util;
#endregion

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// Serializable list of diagnostic entries. Null entries are allowed, and both conversions keep
    /// them in place so positions still line up with the items they describe.
    /// </summary>
    [CollectionDataContract()]
    public class WcfDiagnosticInfoCollection : List<WcfDiagnosticInfo>
    {

        /// <summary>
        /// Initializes a new instance of the WcfDiagnosticInfoCollection class
        /// </summary>
        public WcfDiagnosticInfoCollection()
            : base()
        {
        }     

        /// <summary>
        /// Initializes a new instance of the WcfDiagnosticInfoCollection class
        /// </summary>
        /// <param name="collection"> collection of WcfDiagnosticInfo</param>
        public WcfDiagnosticInfoCollection(IEnumerable<WcfDiagnosticInfo> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WcfDiagnosticInfoCollection class
        /// </summary>
        public WcfDiagnosticInfoCollection(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Performs an implicit conversion from WcfDiagnosticInfo array to WcfDiagnosticInfoCollection.
        /// </summary>
        /// <param name="values">WcfDiagnosticInfo array</param>
        /// <returns>An instance of the WcfDiagnosticInfoCollection class.</returns>
        public static implicit operator WcfDiagnosticInfoCollection(WcfDiagnosticInfo[] values)
        {
            // The array is passed to the guard before the conversion helper runs.
            Util.Guard.ArgumentNotNull(values, "values");

            return ToDiagnosticInfoCollection(values);
        }

        /// <summary> 
        /// Creates an instance of the WcfDiagnosticInfoCollection class from the specified array of WcfDiagnosticInfo objects.
        /// </summary>
        /// <param name="values">The array of WcfDiagnosticInfo objects from which to create the WcfDiagnosticInfoCollection.</param>
        /// <returns>An instance of the WcfDiagnosticInfoCollection class.</returns>
        public static WcfDiagnosticInfoCollection ToDiagnosticInfoCollection(WcfDiagnosticInfo[] values)
        {
            Util.Guard.ArgumentNotNull(values, "values");

            if (values != null)
            {
               return new WcfDiagnosticInfoCollection(values);
            }
            return new WcfDiagnosticInfoCollection();
        }



        /// <summary>
        /// A null entry stays null at the same index instead of being dropped, so entry i still
        /// belongs to item i.
        /// </summary>
        public Common.DiagnosticInfoCollection  CloneToDiagnosticInfoCollection()
        {
            Common.DiagnosticInfoCollection diagnosticInfoCollection = new Common.DiagnosticInfoCollection();
            foreach (WcfDiagnosticInfo wcfDiagInfo in this)
            {
                Common.DiagnosticInfo diagnosticInfo = null;
                if (wcfDiagInfo !=null) 
                {
                    diagnosticInfo = wcfDiagInfo.CloneDiagnosticInfo();
                }
                diagnosticInfoCollection.Add(diagnosticInfo); 
            }
            return diagnosticInfoCollection;
        }

        public static WcfDiagnosticInfoCollection CloneToWcfDiagnosticInfoCollection(Common.DiagnosticInfoCollection diagInfoCollection)
        {
            // The new list is sized to the source count, since exactly one entry is added per
            // source element, null included.
            WcfDiagnosticInfoCollection wcfDiagInfoCollection = new WcfDiagnosticInfoCollection(diagInfoCollection.Count);
            foreach (Common.DiagnosticInfo diagInfo in diagInfoCollection)
            {
                if (diagInfo != null)
                {
                    WcfDiagnosticInfo wcfDiagInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagInfo);
                    wcfDiagInfoCollection.Add(wcfDiagInfo);
                }
                else
                {
                    wcfDiagInfoCollection.Add(null);
                }
            }
            return wcfDiagInfoCollection;
        }


        /// <summary>
        /// Converts to a collection first and then to an array, so null entries survive here too.
        /// </summary>
        public static WcfDiagnosticInfo[] CloneToWcfDiagnosticInfoArray(Common.DiagnosticInfoCollection diagInfoCollection)
        {
            return CloneToWcfDiagnosticInfoCollection(diagInfoCollection).ToArray();
        }


    }
}
