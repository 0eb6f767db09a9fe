using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;
// ReSharper disable StaticFieldInGenericType

namespace TT
{
    public class MRUItem<K, V>
    {
        public K Key { get; private set; }
        public V Value { get; private set; }
        public MRUItem(K key, V value)
        {
            Key = key;
            Value = value;
        }
    }

    public class PurgedEventArgs<K, V> : EventArgs
    {
        public K Key { get; set; }
        public V Value { get; set; }

        public PurgedEventArgs(K key, V value)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// A Most Recently Used (MRU) list that serves as both a list and dictionary class. 
    /// It is serializable to XML. As new MRU items are created, older items that exceed the 
    /// maxCapitacity are removed ("purged") from the dictionary list.
    /// </summary>
    /// <typeparam name="K"></typeparam>
    /// <typeparam name="V"></typeparam>
    [Serializable]
    public class MRU<K, V> : IEnumerable<K>, IXmlSerializable
    {
        public const int DEFAULT_MRU_LENGTH = 6;

        // setup the list of items, linked for fast retrieval
        private LinkedList<MRUItem<K, V>> items;

        // index the values with a dictionary for fast lookups
        private Dictionary<K, LinkedListNode<MRUItem<K, V>>> itemIndex;

        /// <summary>
        /// IEnumerator pattern, hide the fact that we are a dictionary
        /// </summary>
        /// <returns></returns>
        IEnumerator<K> IEnumerable<K>.GetEnumerator()
        {
            foreach (var item in items)
            {
                yield return item.Key;
            }
        }

        /// <summary>
        /// IEnumerator pattern, hide the fact that we are a dictionary
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var item in items)
            {
                yield return item.Key;
            }
        }

        public int MaxCapacity { get; set; }

        public List<V> Values
        {
            get
            {
                // setup list of values, linked for easier retrieval
                var listOfValues = new List<V>();
                
                // collect the values.
                foreach (var item in items)
                {
                    listOfValues.Add(item.Value);
                }

                return listOfValues;
            }

        }

        public int Count
        {
            get
            {
                return itemIndex.Count;
            }
        }
        
        public V this[K key]
        {
            get
            {
                if (Contains(key))
                {
                    LinkedListNode<MRUItem<K, V>> node = itemIndex[key];
                    items.Remove(node);
                    items.AddFirst(node);
                    return itemIndex[key].Value.Value;
                }
                return default(V);
            }
            set
            {
                if (Contains(key))
                {
                    LinkedListNode<MRUItem<K, V>> node = itemIndex[key];
                    node.Value = new MRUItem<K, V>(key, value);
                    items.Remove(node);
                    items.AddFirst(node);
                    itemIndex[key] = node;
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        public bool Contains(K key)
        {
            return itemIndex.ContainsKey(key);
        }

        /// <summary>
        /// Adds an item to the MRU list. If there is no room in the list at creation,
        /// we "purge" the last item in the list to make room for a new one, adding it to the front.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <exception cref="ArgumentException">If the key already exists, you receive this</exception>
        public void Add(K key, V value)
        {
            if (itemIndex.ContainsKey(key))
            {
                throw new ArgumentException(string.Format(Properties.Resources.DuplicateKeyExists, key.ToString()));
            }
            
            if (itemIndex.Count == MaxCapacity)
            {
                // The list is maxed out. Delete last item to become room for the new one.
                var tail = items.Last;
                items.RemoveLast();
                itemIndex.Remove(tail.Value.Key);
                OnPurgedFromCache(tail.Value.Key, tail.Value.Value);

            }

            LinkedListNode<MRUItem<K, V>> node = new LinkedListNode<MRUItem<K, V>>(new MRUItem<K, V>(key, value));
            items.AddFirst(node);
            itemIndex.Add(key, node);
        }

        /// <summary>
        /// Private method for de-serializing the MRU from XML.
        /// REMEMBER: The item order in the XML document is the same as in the MRU items list when the serialization was done
        ///     and if they are read in that order will be rebuilt to the same order in straight sequence
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <exception cref="ArgumentException">If the key already exists, you receive this</exception>
        private void AddToTheEnd(K key, V value)
        {
            if (itemIndex.ContainsKey(key))
            {
                throw new ArgumentException(string.Format(Properties.Resources.DuplicateKeyExists, key.ToString()));
            }
            if (itemIndex.Count < MaxCapacity)
            {
                // add to the end of the list
                LinkedListNode<MRUItem<K, V>> node = new LinkedListNode<MRUItem<K, V>>(new MRUItem<K, V>(key, value));
                items.AddLast(node);
                itemIndex.Add(key, node);
            }
            
        }

        /// <summary>
        /// Clear out all of the dictionary items.
        /// </summary>
        public void Clear()
        {
            var keys = new K[Count];
            itemIndex.Keys.CopyTo(keys, 0);
            foreach (var k in keys)
            {
                Remove(k);
            }
        }

        public void Remove(K key)
        {
            if (!itemIndex.ContainsKey(key))
            {
                throw new ArgumentException(string.Format(Properties.Resources.KeyNotFound, key.ToString()));
            }
            MRUItem<K, V> item = itemIndex[key].Value;
            items.Remove(item);
            itemIndex.Remove(item.Key);
        }

        public bool Find(K key, out V value)
        {
            LinkedListNode<MRUItem<K, V>> node;
            if (itemIndex.TryGetValue(key, out node))
            {
                value = node.Value.Value;
                items.Remove(node);
                items.AddFirst(node);
                return true;
            }
            value = default(V);
            return false;
        }

        public event OnPurgedFromCacheHandler<K,V> PurgedFromCache;

        public MRU(): base()
        {
            MaxCapacity = DEFAULT_MRU_LENGTH;
            items = new LinkedList<MRUItem<K, V>>();
            itemIndex = new Dictionary<K, LinkedListNode<MRUItem<K, V>>>(MaxCapacity);
        }

        private void OnPurgedFromCache(K key, V value)
        {
            if (PurgedFromCache != null)
            {
                PurgedFromCache(this, new PurgedEventArgs<K,V>(key, value));
            }
        }
        #region IXmlSerializable Members

        /// <summary>
        /// Returns null as there is no original xml schema file being used for the MRU structure.
        /// </summary>
        /// <returns></returns>
        /// <remarks>Implementing xml serialization, requires this to be necessary</remarks>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Read the XML file into the LinkedList items
        /// </summary>
        /// <param name="reader"></param>
        /// <remarks>Implementing xml serialization, requires this to be necessary</remarks>
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(K));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(V));
            XmlSerializer capacitySerializer = new XmlSerializer(typeof(int));
            
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty)
            {
                return;
            }

            reader.ReadStartElement("maxCapacity");
            MaxCapacity = (int)capacitySerializer.Deserialize(reader);
            reader.ReadEndElement();

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                K key = (K)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                
                reader.ReadStartElement("value");
                V value = (V)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // "push" them in, so it is just the opposite of the serialization
                AddToTheEnd(key, value);
                
                reader.ReadEndElement();
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }
        /// <summary>
        /// Writes the element properties of the items LinkedList into the XML.
        /// </summary>
        /// <param name="writer"></param>
        /// <remarks>Implementing xml serialization, requires this to be necessary</remarks>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(K));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(V));
            XmlSerializer capacitySerializer = new XmlSerializer(typeof(int));
            
            writer.WriteStartElement("maxCapacity");
            capacitySerializer.Serialize(writer, MaxCapacity);
            writer.WriteEndElement();
            
            foreach (var item in items)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, item.Key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, item.Value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
