using log4net;
using System;
using System.Xml;
namespace CosemAPI.Structures
{
    /// <summary>
    /// Klasa obsługuje selektor dostępu do wybranych elementów przez podanie pozycji początkowej i końcowej wpisu.
    /// </summary>
    public sealed class EntryDescriptor
    {
        #region Fields
        private readonly uint _fromEntry;
        private readonly uint _toEntry;
        private readonly ushort _fromColumn;
        private readonly ushort _toColumn;
        /// <summary>
        /// Log entries go under the CosemSelective logger name, not this class.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CosemSelective));

        #endregion
        #region Properties
        /// <summary>
        /// Entry number from which to read.        
        /// </summary>
        public uint FromEntry
        {
            get
            {
                return _fromEntry;
            }
        }

        /// <summary>
        /// Entry number to which read.        
        /// </summary>
        public uint ToEntry
        {
            get
            {
                return _toEntry;
            }
        }

        /// <summary>
        /// The index of the first captured object in each entry to return. An index of 1 indicates the first column of the buffer.        
        /// </summary>
        public ushort FromColumn
        {
            get
            {
                return _fromColumn;
            }
        }

        /// <summary>
        /// The index of the last captured object in each entry to return. An index value of 0 indicates the final column of the buffer.
        /// </summary>
        public ushort ToColumn
        {
            get
            {
                return _toColumn;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Konstruktor klasy.
        /// </summary>
        public EntryDescriptor()
        {
        }

        /// <summary>
        /// Konstruktor klasy.
        /// </summary>
        /// <param name="fromEntry">
        /// Entry number from which to read.
        /// Wartość w zakresie 1 - N_entries.
        /// </param>
        /// <param name="toEntry">
        /// Entry number to which read.
        /// Wartość w zakresie 0 - N_entries.
        /// </param>
        /// <param name="fromColumn">
        /// The index of the first captured object in each entry to return. An index of 1 indicates the first column of the buffer.
        /// Wartość w zakresie 0 -  max attribute to read.
        /// </param>
        /// <param name="toColumn">
        /// The index of the last captured object in each entry to return. An index value of 0 indicates the final column of the buffer.
        /// Wartość w zakresie 0 - max attribute to read.
        /// </param>
        public EntryDescriptor(uint fromEntry, uint toEntry, ushort fromColumn, ushort toColumn)
        {
            // Values are stored without range or order checks.
            _fromEntry = fromEntry;
            _toEntry = toEntry;
            _fromColumn = fromColumn;
            _toColumn = toColumn;
        }
        #endregion
        /// <summary>
        /// Function initializes an instance of the class with an xml document with proper date.
        /// </summary>
        /// <param name="doc">xml document which contains the date to initialize with.</param>
        /// <exception cref="System.Exception">When any error.</exception>
        /// <returns>Entry descriptor object.</returns>
        public static EntryDescriptor FromXml(XmlDocument doc)
        {
            try
            {
                // The XPath picks the first entry_descriptor element at any depth.
                XmlNode cosemSelectiveNode = doc.SelectSingleNode("//entry_descriptor");
                if (cosemSelectiveNode == null)
                {
                    throw new ArgumentException(string.Format("No node \"{0}\".", "entry_descriptor"));
                }
                return FromXml(cosemSelectiveNode);
            }
            catch (Exception e)
            {
                string innerXml = doc == null ? "null" : doc.InnerXml;
                string errMsg = string.Format("Wrong xml representation: {0}.", innerXml);
                _logger.Error("EntryDescriptor.FromXml - Unsuccessful cosem selective setting from xml representation. " + errMsg, e);
                throw;
            }
        }

        /// <summary>
        /// Funkcja tworząca obiekt z xml node.
        /// </summary>
        /// <param name="entryDescriptorNode">Xml node reprezentujący obiekt.</param>
        /// <returns>Obiekt typu EntryDescriptor</returns>
        public static EntryDescriptor FromXml(XmlNode entryDescriptorNode)
        {
            try
            {
                if (entryDescriptorNode == null)
                {
                    return null;
                }

                // These defaults apply when an attribute is absent: entries 1 to 0 and columns 1
                // to 0. A 0 in a "to" field means the last one, so the defaults select the whole
                // buffer.
                uint fromEntry = 1;
                uint toEntry = 0;
                ushort fromColumn = 1;
                ushort toColumn = 0;

                // Throws InvalidCastException when the node is not an element. Nothing else in
                // this method reaches the outer catch.
                XmlElement entryElement = (XmlElement)entryDescriptorNode;
                // Each attribute is parsed on its own. A malformed, negative or out-of-range value
                // is dropped silently and its default kept, so from_entry="x" still yields 1.
                try
                {
                    if (entryElement.HasAttribute("from_entry"))
                    {
                        fromEntry = uint.Parse(entryElement.GetAttribute("from_entry"));
                    }
                }
                catch
                {
                }
                try
                {
                    if (entryElement.HasAttribute("to_entry"))
                    {
                        toEntry = uint.Parse(entryElement.GetAttribute("to_entry"));
                    }
                }
                catch
                {
                }
                try
                {
                    // The column bounds come from the from_selected_value and to_selected_value
                    // attributes.
                    if (entryElement.HasAttribute("from_selected_value"))
                    {
                        fromColumn = ushort.Parse(entryElement.GetAttribute("from_selected_value"));
                    }
                }
                catch
                {
                }
                try
                {
                    if (entryElement.HasAttribute("to_selected_value"))
                    {
                        toColumn = ushort.Parse(entryElement.GetAttribute("to_selected_value"));
                    }
                }
                catch
                {
                }
                return new EntryDescriptor(fromEntry, toEntry, fromColumn, toColumn);
            }
            catch (Exception e)
            {
                string innerXml = entryDescriptorNode == null ? "null" : entryDescriptorNode.InnerXml;
                string errMsg = string.Format("Wrong xml representation: {0}.", innerXml);
                _logger.Error("EntryDescriptor.FromXmlByEntry - Unsuccessful cosem selective setting from xml representation. " + errMsg, e);
                throw;
            }
        }
    }
}
