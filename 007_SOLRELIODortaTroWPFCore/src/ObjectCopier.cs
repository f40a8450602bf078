using System;
using System.IO;
using System.Xml.Serialization;

namespace SOLRELIO.DortaTro.WPFCore
{
    public static class ObjectCopier
    {
        /// <summary>
        /// Performs a deep Copy of the object, using XML serialization.
        /// </summary>
        /// <typeparam name="T">The type of object being copied.</typeparam>
        /// <param name="source">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        public static T Clone<T>(T source)
        {
            // IsSerializable only checks the Serializable attribute. XmlSerializer still needs
            // public read/write members and a public parameterless constructor.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }

            T ret;

            // Only public members without XmlIgnore are copied, so values such as LastTriggerTime
            // and IsDueInPast come back with their defaults.
            XmlSerializer ser = new XmlSerializer(typeof(T));
            TextWriter writer = new StringWriter();
            ser.Serialize(writer, source);
            TextReader reader = new StringReader(writer.ToString());
            ret = (T)ser.Deserialize(reader);
            return ret;
        }
    }
}
