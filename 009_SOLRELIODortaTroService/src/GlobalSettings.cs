/*
 * Loads and saves the service's global settings. GetGlobalSettings builds a fresh settings
 * definition on each call by reading the email account and customer sections of
 * GlobalSettingsDef.xml, in the application directory, node by node. ToXML, SaveTasksToFile and
 * FromXMLFile handle the whole GlobalSettings object through XmlSerializer, whose extra known
 * types come from the GlobalSettingsTypeSection configuration section. A missing or unreadable
 * file yields null parts or an empty instance rather than an exception; only saving passes its
 * errors on.
 */
using System;
using System.Linq;

using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Xml.Serialization;

using System.Timers;
using NLog;

using SOLRELIO;
using SOLRELIO.Util;
using SOLRELIO.DortaTro.WPFCore;
using System.ServiceModel;

namespace SOLRELIO.DortaTro.Service
{
    public class GlobalSettings
    {

        /// <summary>
        /// This is the value that ToXML writes and FromXMLFile fills; GetGlobalSettings does not
        /// read it but reads the file instead.
        /// </summary>
        public SOLRELIO.DortaTro.WPFCore.GlobalSettingsDefinition GlobalSettingsDefinition;

        public GlobalSettings()
        {
        }

        /// <summary>
        /// The file is opened and parsed twice, once per part. A part whose reader returns null
        /// keeps whatever value the new definition gives it. For example, a file holding only the
        /// customer node yields a definition with customer info and default email info.
        /// </summary>
        public SOLRELIO.DortaTro.WPFCore.GlobalSettingsDefinition GetGlobalSettings()
        {
            SOLRELIO.DortaTro.WPFCore.GlobalSettingsDefinition globalSettingsDef = new SOLRELIO.DortaTro.WPFCore.GlobalSettingsDefinition();
            MeterVerificationEmailAccountInfo emailInfo = GetGlobalEmailInfo();
            if (emailInfo != null)
            {
                globalSettingsDef.MeterVerificationEmailAccountInfo = emailInfo;
            }

            MeterVerificationCustomerInfo customerInfo = GetGlobalCustomerInfo();
            if (customerInfo != null)
            {
                globalSettingsDef.MeterVerificationCustomerInfo = customerInfo;
            }

            return globalSettingsDef;
        }

        public void UpdateGlobalSettingsDefinition(SOLRELIO.DortaTro.WPFCore.GlobalSettingsDefinition globalSettingsDef)
        {
            // Only stores the reference; nothing is written to disk until SaveTasksToFile is
            // called.
            this.GlobalSettingsDefinition = globalSettingsDef;
        }

        /// <summary>
        /// Built on the first ToXML call and then reused by every instance; FromXMLFile builds its
        /// own serializer on each call instead.
        /// </summary>
        private static XmlSerializer _XmlSerializer;

        public string ToXML()
        {
            if (_XmlSerializer == null)
                _XmlSerializer = new XmlSerializer(typeof(GlobalSettings), GetTaskDefinitionTypes());
            XmlSerializer xs = _XmlSerializer;
            // StringWriter keeps its text after Close, so ToString still returns the full
            // document.
            TextWriter writer = new StringWriter();
            xs.Serialize(writer, this);
            writer.Close();
            return writer.ToString();
        }

        /// <summary>
        /// This method used for getting the Email account information from the GlobalSettings.xml file.
        /// </summary>
        /// <returns></returns>
        private SOLRELIO.DortaTro.WPFCore.MeterVerificationEmailAccountInfo GetGlobalEmailInfo()
        {
            SOLRELIO.DortaTro.WPFCore.MeterVerificationEmailAccountInfo emailAccInfo = null;
            try
            {
                // first check if GlobalSettingsDef.xm file is exist or not. If not then return null otherwise
                // Read the Email accound information from this file.
                if (!File.Exists(SOLRELIO.DortaTro.Service.Global.GetAbsoultePath("GlobalSettingsDef.xml")))
                {
                    return emailAccInfo;
                }

                XmlDocument doc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities named in the
                // file.
                doc.XmlResolver = null;
                // The second argument lets the reader pick the encoding from a byte order mark.
                using (System.IO.StreamReader sr = new System.IO.StreamReader(SOLRELIO.DortaTro.Service.Global.GetAbsoultePath("GlobalSettingsDef.xml"), true))
                {
                    doc.Load(sr);
                }
                // GlobalSettings and GlobalSettingsDefinition are the element names XmlSerializer
                // uses for this class and its field, so the path fits the layout ToXML writes.
                XmlNode emailNode = doc.SelectSingleNode("/GlobalSettings/GlobalSettingsDefinition/MeterVerificationEmailAccountInfo");
                if (emailNode == null)
                {
                    return null;
                }

                emailAccInfo = new SOLRELIO.DortaTro.WPFCore.MeterVerificationEmailAccountInfo();

                // now create a new email account info instance and set it to the email file
                foreach (XmlNode childNode in emailNode.ChildNodes)
                {
                    if (childNode.Name == "SMTPServerName" && childNode.FirstChild != null)
                    {
                        emailAccInfo.SMTPServerName = childNode.FirstChild.Value;
                    }

                    if (childNode.Name == "Password" && childNode.FirstChild != null)
                    {
                        emailAccInfo.Password = childNode.FirstChild.Value;
                    }

                    if (childNode.Name == "AccountName" && childNode.FirstChild != null)
                    {
                        emailAccInfo.AccountName = childNode.FirstChild.Value;
                    }

                    if (childNode.Name == "EmailAddress" && childNode.FirstChild != null)
                    {
                        emailAccInfo.EmailAddress = childNode.FirstChild.Value;
                    }

                    if (childNode.Name == "ToList" && childNode.FirstChild != null)
                    {
                        emailAccInfo.ToList = childNode.FirstChild.Value;
                    }

                    if (childNode.Name == "CcList" && childNode.FirstChild != null)
                    {
                        emailAccInfo.CcList = childNode.FirstChild.Value;
                    }

                    if (childNode.Name == "PortNumber" && childNode.FirstChild != null)
                    {
                        // Any TCP port fits; non-numeric text throws, and the catch below then
                        // discards the whole account info, not just the port.
                        emailAccInfo.PortNumber = Convert.ToInt32(childNode.FirstChild.Value);
                    }
                    

                    if (childNode.Name == "NotificationType" && childNode.FirstChild != null)
                    {
                        // Values outside -32768 to 32767, such as 40000, throw OverflowException,
                        // and the catch then returns null for the whole account info.
                        emailAccInfo.NotificationType = Convert.ToInt16(childNode.FirstChild.Value);
                    }
                }
            }
            catch (Exception )
            {
                return null;
            }

            return emailAccInfo;
        }

        /// <summary>
        /// This method used for getting the customer information from the GlobalSettings.xml file.
        /// </summary>
        /// <returns></returns>
        private SOLRELIO.DortaTro.WPFCore.MeterVerificationCustomerInfo GetGlobalCustomerInfo()
        {
            SOLRELIO.DortaTro.WPFCore.MeterVerificationCustomerInfo customerInfo = null;
            try
            {
                // first check if GlobalSettingsDef.xm file is exist or not. If not then return null otherwise
                // Read the global setting information from this file.
                if (!File.Exists(SOLRELIO.DortaTro.Service.Global.GetAbsoultePath("GlobalSettingsDef.xml")))
                {
                    return customerInfo;
                }

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(SOLRELIO.DortaTro.Service.Global.GetAbsoultePath("GlobalSettingsDef.xml"), true))
                {
                    doc.Load(sr);
                }

                // The instance is created before the node lookup, but a missing node still returns
                // null, not an empty object.
                customerInfo = new SOLRELIO.DortaTro.WPFCore.MeterVerificationCustomerInfo();
                XmlNode customerInfoNode = doc.SelectSingleNode("/GlobalSettings/GlobalSettingsDefinition/MeterVerificationCustomerInfo");
                if (customerInfoNode == null)
                {
                    return null;
                }

                // now create a new customerInfo instance and set it to the customerInfo file
                foreach (XmlNode childNode in customerInfoNode.ChildNodes)
                {
                    // Only these four names are copied; any other child element is ignored.
                    if (childNode.Name == "ContactName" && childNode.FirstChild != null)
                    {
                        customerInfo.ContactName = childNode.FirstChild.Value;
                    }

                    if (childNode.Name == "ContactNumber" && childNode.FirstChild != null)
                    {
                        customerInfo.ContactNumber = childNode.FirstChild.Value;
                    }

                    if (childNode.Name == "InstrumentOwner" && childNode.FirstChild != null)
                    {
                        customerInfo.InstrumentOwner = childNode.FirstChild.Value;
                    }

                    if (childNode.Name == "CompanyName" && childNode.FirstChild != null)
                    {
                        customerInfo.CompanyName = childNode.FirstChild.Value;
                    }
                }
            }
            catch (Exception )
            {
                // Any error while reading or parsing the file returns null, and nothing is logged.
                return null;
            }

            return customerInfo;
        }

        public void SaveTasksToFile(string fileName)
        {
            try
            {
                // Write errors are passed on to the caller, so a file that was not saved is
                // reported.
                File.WriteAllText(fileName, this.ToXML());
            }
            catch (Exception )
            { 
                throw;
            }
        }

        public static GlobalSettings FromXMLFile(string xmlFileName)
        {
            // Known types are read before the try, so a configuration failure here propagates to
            // the caller instead of producing an empty instance.
            Type[] types = GetTaskDefinitionTypes();
            GlobalSettings settingsService;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(GlobalSettings), types);
                // The whole file is read into a string first, so it is closed before
                // deserialization starts.
                TextReader reader = new StringReader(File.ReadAllText(xmlFileName));
                settingsService = (GlobalSettings)xs.Deserialize(reader);
                reader.Close();
            }
            catch (Exception )
            {
                // A missing file, bad XML or an unknown type all give an empty instance whose
                // GlobalSettingsDefinition is null, and no error is logged.
                settingsService = new GlobalSettings();
            }

            return settingsService;
        }


        private static Type[] GetTaskDefinitionTypes()
        {
            // A missing section, or a child that is not a TypeDefinition, throws
            // NullReferenceException here, since neither case is checked.
            Configuration.Section section = SOLRELIO.DortaTro.Service.Global.Configuration.GetSection("GlobalSettingsTypeSection");
            // Types fill the array in the order the section lists its children.
            Type[] retVal = new Type[section.Children.Count];
            int i = 0;
            foreach (Configuration.IConfigurationElement element in section.Children)
            {
                Configuration.ElementDefinition elementDefinition = (Configuration.ElementDefinition)element;
                Typing.TypeDefinition typeDefinition = elementDefinition as Typing.TypeDefinition;
                retVal[i] = typeDefinition.ObjectType;
                i++;
            }
            return retVal;
        }

    }
}
