/*
 * Holds a data object, a timestamp and a validity flag as a service-side request record. It
 * converts to and from DataAccess.Request by copying all three.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;
using SOLRELIO.DataAccess;
#endregion

namespace SOLRELIO.DortaTro.WPFCore
{
    [DataContract]
    public class WcfRequest
    {
        /// <summary>
        /// A request built by the default constructor has no data, a timestamp of
        /// DateTime.MinValue, and is marked valid.
        /// </summary>
        private DateTime _TimeStamp = DateTime.MinValue;
        private object _Data;
        private bool _IsValid = true;
      
        public WcfRequest()
        {
        }

        public WcfRequest(object data, DateTime timeStamp, bool isValid)
        {
            this._Data = data;
            this._TimeStamp = timeStamp;
            this._IsValid = isValid;
        }

        public object Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public DateTime TimeStamp
        {
            get { return _TimeStamp; }
            set { _TimeStamp = value; }
        }

        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        /// <summary>
        /// WcfIOBuffer.CloneToIOBuffer calls this for its request part.
        /// </summary>
        public Request CloneToRequest()
        {
            Request request = new Request();
            request.Data = this.Data;
            request.IsValid = this.IsValid;
            request.TimeStamp = this.TimeStamp;
            return request;
        }

        /// <summary>
        /// request must be non-null, since its three properties are read.
        /// WcfIOBuffer.CloneToWcfItem depends on this for its RequestData.
        /// </summary>
        public static WcfRequest CloneToWcfRequest(Request request)
        {
            WcfRequest wcfRequest = new WcfRequest();
            wcfRequest.Data = request.Data;
            wcfRequest.IsValid = request.IsValid;
            wcfRequest.TimeStamp = request.TimeStamp;
            return wcfRequest;
        }
    }
}
