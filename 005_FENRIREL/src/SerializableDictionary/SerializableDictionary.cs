/*
 * Extends Dictionary so that XmlSerializer can write and read it through IXmlSerializable, and
 * formatter-based serialization can do the same through ISerializable. In XML each entry becomes
 * an Item element with Key and Value children, filled by an XmlSerializer for the key or value
 * type. Those serializers are created on first use and cached per instance. The formatter form
 * stores a Count value followed by one KeyValuePair per entry, named Item0, Item1 and so on.
 * Nested dictionaries work because an inner SerializableDictionary used as a value is written
 * through the same IXmlSerializable path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SerializableDictionary
{
    [Serializable]
    public class SerializableDictionary<TKey, TVal> : Dictionary<TKey, TVal>, IXmlSerializable, ISerializable
    {
        /// <summary>
        /// Built on first access and then kept, so one dictionary reuses a single serializer for
        /// all its values.
        /// </summary>
        protected XmlSerializer ValueSerializer
        {
            get
            {
                if (this.m_valueSerializer == null)
                {
                    this.m_valueSerializer = new XmlSerializer(typeof(TVal));
                }
                return this.m_valueSerializer;
            }
        }
        private XmlSerializer KeySerializer
        {
            get
            {
                if (this.m_keySerializer == null)
                {
                    this.m_keySerializer = new XmlSerializer(typeof(TKey));
                }
                return this.m_keySerializer;
            }
        }
        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IDictionary<TKey, TVal> dictionary) : base(dictionary)
        {
        }

        public SerializableDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
        {
        }

        public SerializableDictionary(int capacity) : base(capacity)
        {
        }

        public SerializableDictionary(IDictionary<TKey, TVal> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer)
        {
        }

        public SerializableDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer)
        {
        }
        /// <summary>
        /// Rebuilds the entries from Item0 up to Item(Count-1) as GetObjectData wrote them; the
        /// comparer is not restored, so the default comparer for TKey applies.
        /// </summary>
        protected SerializableDictionary(SerializationInfo info, StreamingContext context)
        {
            int num = info.GetInt32("Count");
            for (int i = 0; i < num; i++)
            {
                KeyValuePair<TKey, TVal> keyValuePair = (KeyValuePair<TKey, TVal>)info.GetValue(string.Format("Item{0}", i), typeof(KeyValuePair<TKey, TVal>));
                base.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Count goes first because the deserializing constructor needs it to know how many
            // Item entries to read; an empty dictionary stores only Count 0.
            info.AddValue("Count", base.Count);
            int num = 0;
            foreach (KeyValuePair<TKey, TVal> keyValuePair in this)
            {
                info.AddValue(string.Format("Item{0}", num), keyValuePair, typeof(KeyValuePair<TKey, TVal>));
                num++;
            }
        }
        /// <summary>
        /// Writes only the Item elements, because the caller opens and closes the enclosing element
        /// and ReadXml consumes it again. An empty dictionary leaves that element without children,
        /// so it can come out self-closing.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<TKey, TVal> keyValuePair in this)
            {
                writer.WriteStartElement("Item");
                writer.WriteStartElement("Key");
                // Each key is written as a full serialized element nested inside Key; a DateTime
                // key, for example, becomes a dateTime element.
                this.KeySerializer.Serialize(writer, keyValuePair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("Value");
                this.ValueSerializer.Serialize(writer, keyValuePair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // A self-closing element has no end tag to consume, so this steps past it and returns
            // without reading any items.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            // Moves from the wrapper's start tag to its first child, and failing to move means the
            // input ended early.
            if (!reader.Read())
            {
                throw new XmlException("Error in Deserialization of Dictionary");
            }
            // Each pass expects Item, Key and Value in that order, and ReadStartElement throws
            // XmlException when a name differs.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("Item");
                reader.ReadStartElement("Key");
                TKey key = (TKey)((object)this.KeySerializer.Deserialize(reader));
                reader.ReadEndElement();
                reader.ReadStartElement("Value");
                TVal val = (TVal)((object)this.ValueSerializer.Deserialize(reader));
                reader.ReadEndElement();
                reader.ReadEndElement();
                // A repeated key makes base.Add throw ArgumentException, so duplicate Item entries
                // abort the read.
                base.Add(key, val);
                // Skips whitespace between items so the loop test sees the next Item or the
                // closing tag instead of a text node.
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag so the caller's reader continues after the
            // dictionary.
            reader.ReadEndElement();
        }
        XmlSchema IXmlSerializable.GetSchema()
        {
            // Returning null tells XmlSerializer that this type supplies no schema.
            return null;
        }
        private const string DictionaryNodeName = "Dictionary";
        private const string ItemNodeName = "Item";
        private const string KeyNodeName = "Key";
        private const string ValueNodeName = "Value";
        private XmlSerializer m_keySerializer;
        private XmlSerializer m_valueSerializer;
    }
}
