/*
 * Holds device and meter-verification settings as plain data contracts. AMSDeviceInfoProperty
 * carries free-form device properties as the XML attributes of a single element. AMSDeviceInfo
 * embeds that dictionary and offers access to its own properties by name through reflection.
 * AMSDeviceInfoList keys devices by tag plus Status2. The test, customer and e-mail classes are
 * property bags, and their Clone methods return shallow copies.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SOLRELIO.DortaTro.WPFCore
{
    [Serializable]
    public class AMSDeviceInfoProperty : Dictionary<string, string>, IXmlSerializable
    {
        public AMSDeviceInfoProperty()
        {
        }

        #region IXmlSerializable メンバ

        #region The following method is required
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        #endregion
        /// <summary>
        /// Reads only the attributes of the current element, then moves past it. A key that
        /// appears again overwrites the earlier value.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Entries already in the dictionary are kept, so reading into a non-empty instance
            // merges the attributes into it.
            while (reader.MoveToNextAttribute())
            {
                this[reader.Name] = reader.Value;
            }
            // Returning from the last attribute to the element node lets Skip consume the whole
            // element, child content included, which leaves the reader on whatever follows it.
            reader.MoveToElement();
            reader.Skip();
        }

        /// <summary>
        /// XmlSerializer writes the element start and end itself. Each entry becomes one attribute,
        /// so every key must be a legal XML attribute name or WriteAttributeString throws.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            foreach (KeyValuePair<string, string> item in this)
            {
                writer.WriteAttributeString(item.Key, item.Value);
            }
        }

        #endregion
    }

    [Serializable]
    [DataContract()]
    public class AMSDeviceInfo
    {
        [DataMember]
        public string AMSTag
        {
            get;
            set;
        }
        [DataMember]
        public string AMSTagDisplay
        {
            get;
            set;
        }
        [DataMember]
        public string PlantServer
        {
            get;
            set;
        }
        [DataMember]
        public string AMSId
        {
            get;
            set;
        }
        [DataMember]
        public string Manufacturer
        {
            get;
            set;
        }
        [DataMember]
        public string DevType
        {
            get;
            set;
        }
        [DataMember]
        public string DevRev
        {
            get;
            set;
        }
        [DataMember]
        public string Protocol
        {
            get;
            set;
        }

        [DataMember]
        public string Status2
        {
            get;
            set;
        }

        [DataMember]
        public string Status
        {
            get;
            set;
        }
        [DataMember]
        public string SISDevice
        {
            get;
            set;
        }
        [DataMember]
        public string MajorCategory
        {
            get;
            set;
        }
        [DataMember]
        public string MinorCategory
        {
            get;
            set;
        }

        [DataMember]
        public string HartDeviceId
        {
            get;
            set;
        }
        [DataMember]
        public string FFDeviceId
        {
            get;
            set;
        }
        [DataMember]
        public string DeviceDescription
        {
            get;
            set;
        }

        [DataMember]
        public AMSDeviceInfoProperty DeviceProperty
        {
            get;
            set;
        }

        public AMSDeviceInfo()
        { }


        /// <summary>
        /// Looks up a public instance property of AMSDeviceInfo by exact, case-sensitive name:
        /// info["AMSTag"] returns AMSTag, while info["amstag"] returns null. Properties declared
        /// only on subclasses are not found, since the lookup uses typeof(AMSDeviceInfo) rather
        /// than the runtime type.
        /// </summary>
        public Object this[String propertyName]
        {
            get
            {
                Type thisType = typeof(AMSDeviceInfo);
                PropertyInfo theProperty = thisType.GetProperty(propertyName);
                if (theProperty != null)
                {
                    return theProperty.GetValue(this, null);
                }
                else
                {
                    return null;
                }
            }
            // An unknown name is ignored without error. A value whose type does not match the
            // property makes SetValue throw.
            set
            {
                Type thisType = typeof(AMSDeviceInfo);
                PropertyInfo theProperty = thisType.GetProperty(propertyName);
                if (theProperty != null)
                {
                    theProperty.SetValue(this, value, null);
                }
            }
        }
    }

    public class AMSDeviceInfoList : System.Collections.ObjectModel.KeyedCollection<string, AMSDeviceInfo>
    {
        /// <summary>
        /// The key is the tag and Status2 joined with nothing between them, so tag "FT-101" with
        /// Status2 "A" gives "FT-101A". Null parts count as empty, and two devices whose joined
        /// strings coincide make Add throw on the duplicate key. Changing either property after Add
        /// does not update the stored key.
        /// </summary>
        protected override String GetKeyForItem(AMSDeviceInfo item)
        {
            string strTag = item.AMSTag;
            string strStatus2 = item.Status2;
            return strTag + strStatus2;
        }
    }

    [Serializable]
    [DataContract()]
    public class MeterVerificationTestInfo
    {
        [DataMember]
        public String TestName
        {
            get;
            set;
        }
        [DataMember]
        public String TestNote
        {
            get;
            set;
        }
        [DataMember]
        public Boolean GenerateReport
        {
            get;
            set;
        }
        public MeterVerificationTestInfo()
        {
        }

        /// <summary>
        /// GenerateReport is not set here and stays false.
        /// </summary>
        public MeterVerificationTestInfo(string testName, string testNote)
        {
            TestName = testName;
            TestNote = testNote;
        }

    }

    [Serializable]
    [DataContract()]
    public class MeterVerificationCustomerInfo
    {
        [DataMember]
        public String InstrumentOwner
        {
            get;
            set;
        }
        [DataMember]
        public String CompanyName
        {
            get;
            set;
        }
        [DataMember]
        public String ContactName
        {
            get;
            set;
        }
        [DataMember]
        public String ContactNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Starting every field as an empty string spares callers null checks.
        /// DataContractSerializer does not run constructors, though, so members missing from
        /// incoming data still come back null.
        /// </summary>
        public MeterVerificationCustomerInfo()
        {
            InstrumentOwner = "";
            CompanyName = "";
            ContactName = "";
            ContactNumber = "";
        }

        public MeterVerificationCustomerInfo(string instrumentOwner, string companyName, string contactName, string contactNumber)
        {
            InstrumentOwner = instrumentOwner;
            CompanyName = companyName;
            ContactName = contactName;
            ContactNumber = contactNumber;

        }

        /// <summary>
        /// All members are strings, which are immutable, so the shallow copy behaves as an
        /// independent one.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }


    }

    [Serializable]
    [DataContract()]
    public class MeterVerificationEmailAccountInfo
    {
        [DataMember]
        public String AccountName
        {
            get;
            set;
        }
        [DataMember]
        public String EmailAddress
        {
            get;
            set;
        }
        [DataMember]
        public String Password
        {
            get;
            set;
        }
        [DataMember]
        public String SMTPServerName
        {
            get;
            set;
        }
        [DataMember]
        public Int32 PortNumber
        {
            get;
            set;
        }
        [DataMember]
        public String ToList
        {
            get;
            set;
        }
        [DataMember]
        public String CcList
        {
            get;
            set;
        }
        [DataMember]
        public Int32 NotificationType
        {
            get;
            set;
        }

        /// <summary>
        /// Strings start null, and PortNumber and NotificationType start at zero.
        /// </summary>
        public MeterVerificationEmailAccountInfo()
        {
        }

        /// <summary>
        /// This is a shallow copy, but since every member is a string or an integer, changing the
        /// copy leaves the source unchanged.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
