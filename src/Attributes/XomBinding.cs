/*
 * Attribute that marks a property for XML mapping. The engines read it to find the property's
 * element or attribute, to decide whether the node must stay in the document, and to order its
 * nodes.
 */
using System;

namespace Xom.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class XomBinding : Attribute
    {
        public string XmlName { get; set; }
        public bool IsAttribute { get; set; }
        public bool IsRequired { get; set; }
        /// <summary>
        /// Mapped properties are sorted by this value, then by XmlName, and that sorted position
        /// fixes where new nodes go.
        /// </summary>
        public uint SequenceIndex { get; set; }
        public Type ObjectType { get; set; }

        public XomBinding(string xmlName, bool isAttribute, bool isRequired, uint sequenceIndex)
        {
            XmlName = xmlName;
            IsAttribute = isAttribute;
            IsRequired = isRequired;
            SequenceIndex = sequenceIndex;
        }

        public XomBinding(string xmlName, bool isAttribute, bool isRequired, uint sequenceIndex, Type objectType)
        {
            XmlName = xmlName;
            IsAttribute = isAttribute;
            IsRequired = isRequired;
            SequenceIndex = sequenceIndex;
            ObjectType = objectType;
        }
    }
}
