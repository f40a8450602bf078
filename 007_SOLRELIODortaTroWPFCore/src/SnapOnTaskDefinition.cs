/*
 * Defines scheduled task configurations in a small hierarchy: a general task base, a
 * meter-verification task carrying device, test, customer and e-mail details, and a group variant
 * holding a list of such tasks, plus global customer and e-mail defaults. The meter-verification
 * and global classes round-trip themselves through XmlSerializer as strings, while the
 * data-contract attributes serve DataContractSerializer. Every Clone here returns a shallow copy,
 * so nested objects stay shared with the source.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// The KnownType entries let DataContractSerializer accept either derived task class where a
    /// SnapOnTaskDefinition is declared.
    /// </summary>
    [Serializable]
    [DataContract()]
    [KnownType(typeof(MeterVerificationTaskDefinition))]
    [KnownType(typeof(MeterVerificationGroupTaskDefinition))]
    public class SnapOnTaskDefinition : ISnapOnTaskDefinition
    {
        [DataMember]
        public String Name
        {
            get;
            set;
        }
        [DataMember]
        public String TaskExecuterName
        {
            get;
            set;
        }
        [DataMember]
        public string ID
        {
            get;
            set;
        }
        [DataMember]
        public Boolean Enabled
        {
            get;
            set;
        }
        [DataMember]
        public TriggerSettings Trigger
        {
            get;
            set;
        }
    }

    /// <summary>
    /// XmlInclude lets the XmlSerializer built for this type also write and read a group instance,
    /// which appears with an xsi:type attribute.
    /// </summary>
    [Serializable]
    [DataContract()]
    [System.Xml.Serialization.XmlInclude(typeof(MeterVerificationGroupTaskDefinition))]
    public class MeterVerificationTaskDefinition : SnapOnTaskDefinition, ICloneable, IDisposable
    {
        [DataMember]
        public AppConstants.TaskType Type
        {
            get;
            set;
        }
        [DataMember]
        public int MVOutputType
        {
            get;
            set;
        }
        [DataMember]
        public string FFDeviceTag
        {
            get;
            set;
        }
        [DataMember]
        public MeterVerificationTestInfo MeterVerificationTestInfo
        {
            get;
            set;
        }
        [DataMember]
        public MeterVerificationCustomerInfo MeterVerificationCustomerInfo
        {
            get;
            set;
        }
        [DataMember]
        public MeterVerificationEmailAccountInfo MeterVerificationEmailAccountInfo
        {
            get;
            set;
        }
        [DataMember]
        public AMSDeviceInfo AMSDeviceInfo
        {
            get;
            set;
        }

        public string ToXML()
        {
            // XmlSerializer ignores the data-contract attributes and writes public read-write
            // properties and public fields.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(MeterVerificationTaskDefinition));

            System.IO.TextWriter textWriter = new System.IO.StringWriter();

            serializer.Serialize(textWriter, this);

            // A StringWriter keeps its text after Close, so ToString still returns the full
            // document.
            textWriter.Close();

            return textWriter.ToString();
        }

        /// <summary>
        /// Malformed text, or a root element that does not match this type, makes Deserialize throw
        /// InvalidOperationException. A group document comes back as a
        /// MeterVerificationGroupTaskDefinition.
        /// </summary>
        public static MeterVerificationTaskDefinition FromXML(string configuration)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(MeterVerificationTaskDefinition));

            System.IO.TextReader textReader = new System.IO.StringReader(configuration);

            MeterVerificationTaskDefinition taskDefinition = (MeterVerificationTaskDefinition)serializer.Deserialize(textReader);

            textReader.Close();

            return taskDefinition;
        }

        /// <summary>
        /// XmlSerializer runs this constructor before applying the XML, so these defaults hold for
        /// any value the document omits. DataContractSerializer skips constructors.
        /// </summary>
        public MeterVerificationTaskDefinition()
        {
            Type = AppConstants.TaskType.MeterVerification;
            TaskExecuterName = "MVTaskExecuter";
        }

        /// <summary>
        /// The copy shares the test, customer, e-mail and device objects with this instance.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does work; with disposing false nothing happens. AMSDeviceInfo
        /// stays referenced and only its property dictionary is emptied, which any clone sharing
        /// the same AMSDeviceInfo also sees.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.MeterVerificationTestInfo = null;
                this.MeterVerificationCustomerInfo = null;
                this.MeterVerificationEmailAccountInfo = null;
                FFDeviceTag = string.Empty;

                if (this.AMSDeviceInfo != null && this.AMSDeviceInfo.DeviceProperty != null && this.AMSDeviceInfo.DeviceProperty.Count > 0)
                {
                    this.AMSDeviceInfo.DeviceProperty.Clear();
                }
            }
        }
        #endregion
    }


    [Serializable]
    [DataContract()]
    public class MeterVerificationGroupTaskDefinition : MeterVerificationTaskDefinition, ICloneable
    {
        [DataMember]
        public List<MeterVerificationTaskDefinition> DeviceList;

        /// <summary>
        /// The base constructor runs first, so a group also starts with the meter-verification task
        /// type and the same executer name.
        /// </summary>
        public MeterVerificationGroupTaskDefinition()
        {
            DeviceList = new List<MeterVerificationTaskDefinition>();
        }

        /// <summary>
        /// Hides the base Clone and, because the class lists ICloneable again, also backs
        /// ICloneable.Clone. Either way MemberwiseClone copies the runtime type, and DeviceList
        /// stays the same list in both copies.
        /// </summary>
        new public Object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [Serializable]
    [DataContract()]
    public class GlobalSettingsDefinition : ICloneable
    {
        [DataMember]
        public MeterVerificationCustomerInfo MeterVerificationCustomerInfo
        {
            get;
            set;
        }
        [DataMember]
        public MeterVerificationEmailAccountInfo MeterVerificationEmailAccountInfo
        {
            get;
            set;
        }

        public string ToXML()
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(GlobalSettingsDefinition));

            System.IO.TextWriter textWriter = new System.IO.StringWriter();

            serializer.Serialize(textWriter, this);

            textWriter.Close();

            return textWriter.ToString();
        }

        public static GlobalSettingsDefinition FromXML(string configuration)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(GlobalSettingsDefinition));

            System.IO.TextReader textReader = new System.IO.StringReader(configuration);

            GlobalSettingsDefinition taskDefinition = (GlobalSettingsDefinition)serializer.Deserialize(textReader);

            textReader.Close();

            return taskDefinition;
        }

        #region ICloneable Members

        public GlobalSettingsDefinition() { }

        /// <summary>
        /// Both info objects stay shared with the copy; their own Clone methods give independent
        /// ones.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

    }
}
