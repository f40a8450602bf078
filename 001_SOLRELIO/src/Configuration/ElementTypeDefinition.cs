using System;
using System.Xml.Serialization;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Definition of the element of Generic type.
    /// </summary>
    [Serializable]
    public class ElementTypeDefinition : ElementDefinition
    {
        /// <summary>
        /// Type of the class whose instance will be associated with element control.
        /// </summary>
        public Type TargetType { get; set; }
    }
}
