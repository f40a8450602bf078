/*
 * Pairs an ID and an address with one request and one response as a service-side IO buffer. It
 * converts to and from DataAccess.IOBuffer by handing the request and response parts to their own
 * clone methods.
 */
#region Using Directives

using System;
using SOLRELIO.DataAccess;
using System.Runtime.Serialization;
#endregion

namespace SOLRELIO.DortaTro.WPFCore
{
    [DataContract]
    public class WcfIOBuffer
    {
        private long _ID;
        private int _Address;
        private DateTime _DateTime;
        private WcfRequest _RequestData;
        private WcfResponse _ResponseData;

        [DataMember]
        public long ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        [DataMember]
        public int Address
        {
            get { return _Address; }
            set { _Address = value; }
        }
        [DataMember]
        public DateTime DateTime
        {
            get { return _DateTime; }
            set { _DateTime = value; }
        }
        [DataMember]
        public WcfRequest RequestData
        {
            get { return _RequestData; }
            set { _RequestData = value; }
        }
        [DataMember]
        public WcfResponse ResponseData
        {
            get { return _ResponseData; }
            set { _ResponseData = value; }
        }

        public WcfIOBuffer()
        {
            // Both parts start as empty objects so CloneToIOBuffer can call their clone methods on
            // a freshly built buffer. DataContractSerializer does not call this constructor, so a
            // deserialized buffer gets its parts only from the message.
            _RequestData = new WcfRequest();
            _ResponseData = new WcfResponse();
        }

        /// <summary>
        /// RequestData and ResponseData must be non-null, since each is asked to clone itself.
        /// </summary>
        public IOBuffer CloneToIOBuffer()
        {
            IOBuffer buffer = new IOBuffer();
            buffer.Address = this.Address;
            buffer.ID = this.ID;
            buffer.RequestData = this.RequestData.CloneToRequest();
            buffer.ResponseData = this.ResponseData.CloneToResponse();
            return buffer;
        }

        /// <summary>
        /// buffer, its RequestData and its ResponseData must all be non-null, since each static
        /// clone reads their members.
        /// </summary>
        public static WcfIOBuffer CloneToWcfItem(IOBuffer buffer)
        {
            WcfIOBuffer wcfIOBuffer = new WcfIOBuffer();
            wcfIOBuffer.Address = buffer.Address;
            wcfIOBuffer.ID = buffer.ID;
            wcfIOBuffer.RequestData = WcfRequest.CloneToWcfRequest (buffer.RequestData);
            wcfIOBuffer.ResponseData = WcfResponse.CloneToWcfResponse(buffer.ResponseData);
            return wcfIOBuffer;
        }
    }
}
