/*
 * Holds diagnostic details about an operation as a data contract so they can cross a service
 * boundary, and converts them to and from Common.DiagnosticInfo. Every constructor stamps a fresh
 * UID. Status codes given as int are reinterpreted as unsigned WcfStatusCode values.
 * CloneDiagnosticInfo and CloneToWcfDiagnosticInfo copy the same eight members one for one. The
 * UID stays on this side only, and the reverse clone gets a new one from the default constructor.
 */
#region Using Directives

using System;
using SOLRELIO.Util;
using SOLRELIO.Data;
using StatusCode = SOLRELIO.DortaTro.WPFCore.WcfStatusCode;
using Common = SOLRELIO.Common;

using System.Runtime.Serialization;
#endregion

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// Diagnostic information about an operation, in a form that can be passed through a service.
    /// </summary>
    [DataContract()]
    public class WcfDiagnosticInfo : IFormattable
    {
        private object _Data;

        /// <summary>
        /// Default ctor for WcfDiagnosticInfo
        /// </summary>
        public WcfDiagnosticInfo()
        {
            // Starts as Good (code 0), so a default-built info reports success until StatusCode is
            // set.
            this.UID = Guid.NewGuid();
            this.StatusCode = StatusCode.Good;
        }

        /// <summary>
        /// ctor
        /// </summary>
        public WcfDiagnosticInfo(StatusCode statusCode, int nameSpaceUri, int symbolicId)
        {
            this.StatusCode = statusCode;
            this.NamespaceUri = nameSpaceUri;
            this.SymbolicId = symbolicId;
            UID = Guid.NewGuid();
        }

        /// <summary>
        /// ctor
        /// </summary>
        public WcfDiagnosticInfo(StatusCode statusCode, int nameSpaceUri, int symbolicId, string addtionalInfo)
        {
            AdditionalInfo = addtionalInfo;
            this.StatusCode = statusCode;
            this.NamespaceUri = nameSpaceUri;
            this.SymbolicId = symbolicId;
            UID = Guid.NewGuid();
        }


        /// <summary>
        /// ctor
        /// </summary>
        public WcfDiagnosticInfo(int statusCode, int nameSpaceUri, int symbolicId)
        {
            // The int is cast to uint, so in an unchecked build a negative code such as -1 becomes
            // 4294967295 and keeps its bit pattern.
            this.StatusCode = new StatusCode((uint)statusCode);
            this.NamespaceUri = nameSpaceUri;
            this.SymbolicId = symbolicId;
            UID = Guid.NewGuid();
        }

        /// <summary>
        /// ctor
        /// </summary>
        public WcfDiagnosticInfo(int statusCode, int nameSpaceUri, int symbolicId, string addtionalInfo)
        {
            this.StatusCode = new StatusCode((uint)statusCode);
            this.NamespaceUri = nameSpaceUri;
            this.SymbolicId = symbolicId;
            AdditionalInfo = addtionalInfo;
            UID = Guid.NewGuid();
        }

        /// <summary>
        /// ctor
        /// </summary>
        public WcfDiagnosticInfo(StatusCode statusCode)
        {
            // NamespaceUri and SymbolicId stay 0 with this overload, and AdditionalInfo stays
            // null.
            this.StatusCode = statusCode;
            UID = Guid.NewGuid();
        }

        /// <summary>
        /// ctor
        /// </summary>
        public WcfDiagnosticInfo(int statusCode)
        {
            this.StatusCode = new StatusCode((uint)statusCode);
            UID = Guid.NewGuid();
        }

        /// <summary>
        /// ctor
        /// </summary>
        public WcfDiagnosticInfo(StatusCode statusCode, string additionalInfo)
        {
            this.StatusCode = statusCode;
            AdditionalInfo = additionalInfo;
            UID = Guid.NewGuid();
        }

        /// <summary>
        /// ctor
        /// </summary>
        public WcfDiagnosticInfo(int statusCode, string additionalInfo)
        {
            this.StatusCode = new StatusCode((uint)statusCode);
            AdditionalInfo = additionalInfo;
            UID = Guid.NewGuid();
        }

        /// <summary>
        /// Private but still serialized, since the data contract serializer includes any member
        /// marked DataMember regardless of access. It is not carried over to Common.DiagnosticInfo.
        /// </summary>
        [DataMember]
        private Guid UID { get; set; }

        [DataMember]
        public string PropertyString { get; set; }

        [DataMember]
        public string AdditionalInfo { get; set; }

        [DataMember]
        public Common.DiagnosticInfo InnerDiagnosticInfo { get; set; }

        /// <summary>
        /// Typed as WcfStatusCode through the using alias. CloneDiagnosticInfo reads its Code, so
        /// it must be non-null there.
        /// </summary>
        [DataMember]
        public StatusCode StatusCode { get; set; }

        [DataMember]
        public int NamespaceUri { get; set; }

        [DataMember]
        public int SymbolicId { get; set; }

        [DataMember]
        public int LocalizedText { get; set; }

        [DataMember()]
        public object Data 
        {
            get { return _Data; }
            set { _Data = value; }
        }

        #region IFormattable Members

        /// <summary>
        /// Returns a <see cref="String"/> that represents the current <see cref="Object"/>.
        /// </summary>
        /// <param name="format">A predefined format of DiagnosticInfo.</param>
        /// <returns>The formatted value.</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The format must pass Guard.StringNotNullOrEmpty before any text is built.
            Guard.StringNotNullOrEmpty(format, "format");

            // The text is AdditionalInfo, a colon, then InnerDiagnosticInfo, and a null member
            // prints as empty. For example, AdditionalInfo "timeout" with no inner info gives
            // "timeout:".
            return string.Format("{0}:{1}", AdditionalInfo, InnerDiagnosticInfo);
        }

        #endregion




        #region clonning
        
       
        public Common.DiagnosticInfo CloneDiagnosticInfo()
        {
            // Copies the members one for one except StatusCode, which is rebuilt from its uint
            // Code cast to int. Codes with the top bit set, such as 0x80000000, become negative in
            // an unchecked build.
            Common.DiagnosticInfo diagnosticInfo = new Common.DiagnosticInfo
            {
                AdditionalInfo = this.AdditionalInfo,
                Data = this.Data,
                InnerDiagnosticInfo = this.InnerDiagnosticInfo,
                LocalizedText = this.LocalizedText,
                NamespaceUri = this.NamespaceUri,
                PropertyString = this.PropertyString,
                StatusCode = new Common.StatusCode((int)this.StatusCode.Code),
                SymbolicId = this.SymbolicId
            };

            return diagnosticInfo;
        }

        /// <summary>
        /// diagInfo must be non-null. The default constructor runs first, so the result gets a
        /// fresh UID and a Good status that the initializer then replaces with the converted code.
        /// </summary>
        public static WcfDiagnosticInfo CloneToWcfDiagnosticInfo(Common.DiagnosticInfo diagInfo)
        {
            WcfDiagnosticInfo wcfDiagnosticInfo = new WcfDiagnosticInfo
            {
                AdditionalInfo = diagInfo.AdditionalInfo,
                Data = diagInfo.Data,
                InnerDiagnosticInfo = diagInfo.InnerDiagnosticInfo,
                LocalizedText = diagInfo.LocalizedText,
                NamespaceUri = diagInfo.NamespaceUri,
                PropertyString = diagInfo.PropertyString,
                StatusCode = WcfStatusCode.CloneToWcfStatusCode(diagInfo.StatusCode),
                SymbolicId = diagInfo.SymbolicId
            };

            return wcfDiagnosticInfo;
        }

       


        #endregion
    }
}
