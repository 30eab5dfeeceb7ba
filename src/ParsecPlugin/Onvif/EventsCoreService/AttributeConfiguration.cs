/*
 * Maps XML SimpleItem elements, each with Name and Value attributes, onto objects and offers
 * lookup of a value by its name through an indexer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace ParsecPlugin.Onvif.EventsCoreService
{
    [DebuggerDisplay("{Name}-{Value}")]
    public class SimpleItem
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }
    }

    public class AttributeConfiguration
    {
        [XmlElement(ElementName = "SimpleItem")]
        public List<SimpleItem> Items { get; set; }

        /// <summary>
        /// Scans Items in order with case-sensitive ordinal comparison, so the first matching Name
        /// wins when names repeat; a label with no match throws KeyNotFoundException rather than
        /// returning null.
        /// </summary>
        public String this[string label]
        {
            get
            {
                foreach (SimpleItem item in Items)
                {
                    if (item.Name == label)
                    {
                        return item.Value;
                    }
                }

                throw new KeyNotFoundException();
            }
        }
    }
}
