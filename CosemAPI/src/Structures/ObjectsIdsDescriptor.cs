/*
 * Gathers a list of COSEM class-id and OBIS pairs, either from a caller-supplied list or from the
 * child elements of an XML node. FromXml(XmlDocument) locates the objects_ids_descriptor element
 * and passes it to FromXml(XmlNode). That overload builds an ObjectId for each child, then calls
 * the constructor, which calls Init. Init stores the list reference as given, without copying, so
 * later changes to the caller's list show through ObjectsIds. Each layer logs failures and
 * rethrows the original exception.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CosemAPI.Properties;
using CosemDlmsUtilities.CosemTypes;
using log4net;

namespace CosemAPI.Structures
{
    public sealed class ObjectsIdsDescriptor
    {
        #region Fields

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ObjectsIdsDescriptor));

        /// <summary>
        /// Holds the same list instance that was passed in; null after the default constructor.
        /// </summary>
        private List<ObjectId> _objectsIds;

        #endregion

        #region Properties

        /// <summary>
        /// Ids of COSEM objects
        /// </summary>
        public List<ObjectId> ObjectsIds
        {
            get { return _objectsIds; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ObjectsIdsDescriptor()
        {
        }

        /// <summary>
        /// Parametrized constructor
        /// </summary>
        /// <param name="objectsIds">Array of ids of COSEM objects</param>
        public ObjectsIdsDescriptor(List<ObjectId> objectsIds)
        {
            try
            {
                // Only null is rejected. An empty list is accepted and gives a descriptor with no
                // ids.
                if (objectsIds == null)
                {
                    throw new ArgumentNullException("objectsIds", "Objects ids is not defined.");
                }

                Init(objectsIds);
            }
            catch (Exception ex)
            {
                Logger.Error("ObjectsIdsDescriptor.ObjectIdDescriptor - Unsuccessful creating of profile buffer selector.", ex);
                throw;
            }
        }

        #endregion

        #region Class logic

        /// <summary>
        /// Initializes this instance
        /// </summary>
        /// <param name="objectsIds">Array of ids of COSEM objects</param>
        private void Init(List<ObjectId> objectsIds)
        {
            try
            {
                if (objectsIds == null)
                {
                    throw new ArgumentNullException("objectsIds", "Objects ids is not defined.");
                }

                // The reference is stored, not copied, so the caller and this instance share one
                // list.
                _objectsIds = objectsIds;
            }
            catch (Exception ex)
            {
                Logger.Error("ObjectsIdsDescriptor.Init - Unsuccessful initialization.", ex);
                throw;
            }
        }

        #endregion

        #region Conversion methods

        /// <summary>
        /// Creates a new instance from its xml representation
        /// </summary>
        /// <param name="doc">Xml document, which should contain objects ids descriptor</param>
        /// <returns>Created objects ids descriptor</returns>
        public static ObjectsIdsDescriptor FromXml(XmlDocument doc)
        {
            try
            {
                // Matches the first objects_ids_descriptor element at any depth; if there is none,
                // an ArgumentException is thrown and logged together with the whole document's
                // XML.
                XmlNode node = doc.SelectSingleNode("//objects_ids_descriptor");
                if (node == null)
                {
                    throw new ArgumentException(string.Format("No node \"{0}\".", "objects_ids_descriptor"));
                }

                return FromXml(node);
            }
            catch (Exception ex)
            {
                string xml = doc == null ? "null" : doc.InnerXml;
                string msg = string.Format("Wrong xml representation: {0}.", xml);
                Logger.Error("ObjectsIdsDescriptor.FromXml - Unsuccessful object id setting from xml representation. " + msg, ex);
                throw;
            }
        }

        /// <summary>
        /// Creates a new instance from its xml representation
        /// </summary>
        /// <param name="objectsIdsDescriptorNode">Xml node, which should contain objects ids descriptor</param>
        /// <returns>Created objects ids descriptor</returns>
        public static ObjectsIdsDescriptor FromXml(XmlNode objectsIdsDescriptorNode)
        {
            try
            {
                if (objectsIdsDescriptorNode == null)
                {
                    return null;
                }

                // An element with no children yields a descriptor whose list is empty rather than
                // an error.
                List<ObjectId> objectsIds = new List<ObjectId>();

                XmlElement parentEl = (XmlElement)objectsIdsDescriptorNode;
                // The foreach casts every child node to XmlElement. A non-element child such as a
                // comment throws InvalidCastException, which is logged and rethrown. The child
                // element names themselves are not checked.
                foreach (XmlElement el in parentEl.ChildNodes)
                {
                    // Any child that fails a check aborts the whole parse; no partial list is
                    // returned.
                    if (!el.HasAttribute("obis"))
                    {
                        throw new ArgumentException(string.Format("No attribute {0}.", "obis"));
                    }
                    string obis = el.GetAttribute("obis");
                    if (!CosemDlmsUtilities.CosemObisCode.CheckIfIsCosemObisCode(obis))
                    {
                        throw new ArgumentException(Messages.msgWrongValue + " " + string.Format("[\"{0}\"].", obis), "obis");
                    }

                    if (!el.HasAttribute("class"))
                    {
                        throw new ArgumentException(string.Format("No attribute {0}.", "class"));
                    }
                    ushort classId;
                    string classIdStr = el.GetAttribute("class");
                    try
                    {
                        // Same range rule as elsewhere: "3" parses to 3, while "65536" or "x"
                        // become an ArgumentException naming "class".
                        classId = ushort.Parse(classIdStr);
                    }
                    catch (Exception)
                    {
                        throw new ArgumentException(Messages.msgWrongValue + " " + string.Format("[\"{0}\"].", classIdStr), "class");
                    }

                    // Builds the ObjectId directly instead of going through ObjectIdDescriptor.
                    // Entries keep document order, and duplicates are kept.
                    ObjectId objId = new ObjectId();
                    objId.ClassId = classId;
                    objId.LogicalName = new CosemDlmsUtilities.CosemObisCode(obis, false);

                    objectsIds.Add(objId);
                }

                // The list is never null here, so the constructor's null check always passes.
                ObjectsIdsDescriptor oiDescr = new ObjectsIdsDescriptor(objectsIds);

                return oiDescr;
            }
            catch (Exception ex)
            {
                // Logs the node's inner XML, or "null" when no node was supplied, before
                // rethrowing.
                string xml = objectsIdsDescriptorNode == null ? "null" : objectsIdsDescriptorNode.InnerXml;
                string msg = string.Format("Wrong xml representation: {0}.", xml);
                Logger.Error("ObjectsIdsDescriptor.FromXml - Unsuccessful setting from xml representation. " + msg, ex);
                throw;
            }
        }

        #endregion
    }
}
