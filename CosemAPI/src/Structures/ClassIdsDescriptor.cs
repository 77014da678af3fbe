using log4net;
using System;
using System.Collections.Generic;
using System.Xml;

namespace CosemAPI.Structures
{
    /// <summary>
    /// Klasa obsługuje selektor dostępu do wybranych elementów po numerze klasy.
    /// </summary>
    public sealed class ClassIdsDescriptor
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ClassIdsDescriptor));                

        /// <summary>
        /// Deskryptor wybranych elementów wybierający poprzez wartości klasy elementu.
        /// </summary>
        private System.Collections.Generic.List<ushort> _classIds;

        #endregion

        #region Properties

        /// <summary>
        /// Deskryptor wybranych elementów wybierający poprzez wartości klasy elementu.
        /// </summary>        
        public System.Collections.Generic.List<ushort> ClassIds
        {
            get
            {
                // Null when the object is built with the parameterless constructor.
                return _classIds;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        ///Konstruktor klasy.
        /// </summary>
        public ClassIdsDescriptor()
        {
        }

        /// <summary>
        /// Initializing constructor.
        /// </summary>
        /// <param name="classIds">Deskryptor wybierający poprzez wartości klasy elementu.</param>
        public ClassIdsDescriptor(System.Collections.Generic.List<ushort> classIds)
        {
            try
            {
                // Logged and rethrown with its original stack by the catch below.
                if (classIds == null)
                {
                    throw new ArgumentNullException("classIds", "Objects ids is not defined.");
                }
                Init(classIds);
            }
            catch (Exception e)
            {
                Logger.Error("ClassIdsDescriptor.ClassIdsDescriptor - Unsuccessful creating of profile buffer selector.", e);
                throw;
            }
        }
        #endregion

        #region Methods

        private void Init(System.Collections.Generic.List<ushort> classIds)
        {
            try
            {
                if (classIds == null)
                {
                    throw new ArgumentNullException("classIds", "Class ids is not defined.");
                }
                // The caller's list is kept by reference, so later changes to it show through
                // ClassIds.
                _classIds = classIds;
            }
            catch (Exception e)
            {
                Logger.Error("ClassIdsDescriptor.Init - Unsuccessful initialization.", e);
                throw;
            }
        }

        /// <summary>
        /// Function initializes an instance of the class with an xml document with proper date.
        /// </summary>
        /// <param name="doc">xml document which contains the date to initialize with.</param>
        /// <exception cref="System.Exception">When any error.</exception>
        /// <returns>Class ids descriptor object.</returns>
        public static ClassIdsDescriptor FromXml(XmlDocument doc)
        {
            try
            {
                // The XPath finds the first matching element at any depth. A null document throws
                // here and is logged as "null".
                XmlNode classIdsDescriptorNode = doc.SelectSingleNode("//class_ids_descriptor");
                if (classIdsDescriptorNode == null)
                {
                    throw new ArgumentException(string.Format("No node \"{0}\".", "class_ids_descriptor"));
                }

                return ClassIdsDescriptor.FromXml(classIdsDescriptorNode);
            }
            catch (Exception e)
            {
                string innerXml = doc == null ? "null" : doc.InnerXml;
                string errMsg = string.Format("Wrong xml representation: {0}.", innerXml);
                Logger.Error("ClassIdsDescriptor.FromXml - Unsuccessful object id setting from xml representation. " + errMsg, e);
                throw;
            }
        }

        /// <summary>
        /// Function initializes an instance of the class with an xml document with proper date.
        /// </summary>
        /// <param name="classIdsDescriptorNode">xml node which contains the date to initialize with.</param>
        /// <exception cref="System.Exception">When any error.</exception>
        /// <returns>Class ids descriptor object.</returns>
        public static ClassIdsDescriptor FromXml(XmlNode classIdsDescriptorNode)
        {
            try
            {
                // A null node gives null rather than an exception, unlike the document overload.
                if (classIdsDescriptorNode == null)
                {
                    return null;
                }

                // Throws InvalidCastException when the node is not an element.
                XmlElement entryElement = (XmlElement)classIdsDescriptorNode;

                // Identyfikator klasy obiektu

                if (!entryElement.HasAttribute("ids"))
                {
                    throw new ArgumentException(string.Format("No attribute {0}.", "ids"));
                }
                // Brackets are removed wherever they appear, so "[1, 3,7]" becomes "1, 3,7". "[]"
                // leaves nothing and is rejected below.
                string idsValue = entryElement.GetAttribute("ids").Replace("[", "").Replace("]", "");
                if (string.IsNullOrEmpty(idsValue))
                {
                    throw new ArgumentException("Class ids not defined.", "ids");
                }
                // Empty pieces are dropped, so "1,,3" gives 1 and 3, and "," gives an empty list
                // without error. Duplicates are kept in order.
                string[] idVals = idsValue.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                System.Collections.Generic.List<ushort> ids = new System.Collections.Generic.List<ushort>();
                foreach (string idVal in idVals)
                {
                    ushort id;
                    try
                    {
                        // Surrounding spaces are accepted. Negatives, values above 65535 and
                        // non-numbers fail.
                        id = ushort.Parse(idVal);
                    }
                    catch (Exception)
                    {
                        // The parse exception is replaced, so its detail is not kept.
                        throw new ArgumentException(CosemAPI.Properties.Messages.msgWrongValue + " " + string.Format("[\"{0}\"].", idVal), "id");
                    }
                    ids.Add(id);
                }
                return new ClassIdsDescriptor(ids);
            }
            catch (Exception e)
            {
                string innerXml = classIdsDescriptorNode == null ? "null" : classIdsDescriptorNode.InnerXml;
                string errMsg = string.Format("Wrong xml representation: {0}.", innerXml);
                // When this is called through the document overload, errors are logged a second
                // time there.
                Logger.Error("ClassIdsDescriptor.FromXml - Unsuccessful setting from xml representation. " + errMsg, e);
                throw;
            }
        }
        #endregion
    }
}
