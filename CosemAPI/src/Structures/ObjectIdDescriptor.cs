/*
 * Pairs a COSEM class id with an OBIS logical name that has passed
 * CosemObisCode.CheckIfIsCosemObisCode, built either from constructor arguments or from an XML
 * element carrying "obis" and "class" attributes. The XmlDocument overload of FromXml finds the
 * element and hands it to the XmlNode overload. That overload checks and parses the attributes,
 * then calls the parameterized constructor, which calls Init. Each of these layers logs a failure
 * through log4net and rethrows it with "throw;", so one bad input can produce several log entries
 * while the caller still gets the original exception.
 */
using System;
using System.Xml;
using CosemAPI.Properties;
using CosemDlmsUtilities.CosemTypes;
using log4net;

namespace CosemAPI.Structures
{
    public sealed class ObjectIdDescriptor
    {
        #region Fields

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ObjectIdDescriptor));

        /// <summary>
        /// Set only by Init; it stays null for instances made with the default constructor.
        /// </summary>
        private ObjectId _objectId;

        #endregion

        #region Properties

        /// <summary>
        /// Id of COSEM object
        /// </summary>
        public ObjectId ObjectId
        {
            get { return _objectId; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ObjectIdDescriptor()
        {
        }

        /// <summary>
        /// Parametrized constructor
        /// </summary>
        /// <param name="classId">Class Id</param>
        /// <param name="obisCode">Cosem object obis code in string format (a-b:c.d.e.f)</param>
        public ObjectIdDescriptor(ushort classId, string obisCode)
        {
            // Failures from the null check or from Init are logged and rethrown unchanged, so the
            // caller sees the ArgumentNullException or ArgumentException raised below.
            try
            {
                if (obisCode == null)
                {
                    throw new ArgumentNullException("obisCode", "Object obis code is not defined.");
                }

                Init(classId, obisCode);
            }
            catch (Exception ex)
            {
                Logger.Error("ObjectIdDescriptor.ObjectIdDescriptor - Unsuccessful creating of profile buffer selector.", ex);
                throw;
            }
        }

        #endregion

        #region Class logic

        /// <summary>
        /// Initializes this instance
        /// </summary>
        /// <param name="obisCode">Cosem object obis code in string format (a-b:c.d.e.f)</param>
        private void Init(ushort classId, string obisCode)
        {
            try
            {
                if (obisCode == null)
                {
                    throw new ArgumentNullException("obisCode", "Object obis code is not defined.");
                }

                if (!CosemDlmsUtilities.CosemObisCode.CheckIfIsCosemObisCode(obisCode))
                {
                    throw new ArgumentException("Wrong object obis code.", "obisCode");
                }

                // The ObjectId is filled in a local and stored only after the OBIS check and the
                // CosemObisCode constructor have succeeded, so a failure leaves _objectId
                // untouched.
                ObjectId objectId = new ObjectId();
                objectId.ClassId = classId;
                objectId.LogicalName = new CosemDlmsUtilities.CosemObisCode(obisCode, false);

                _objectId = objectId;
            }
            catch (Exception ex)
            {
                Logger.Error("ObjectIdDescriptor.Init - Unsuccessful initialization.", ex);
                throw;
            }
        }

        #endregion

        #region Conversion methods

        /// <summary>
        /// Creates a new instance from its xml representation
        /// </summary>
        /// <param name="doc">Xml document, which should contain object id descriptor</param>
        /// <returns>Created object id descriptor</returns>
        public static ObjectIdDescriptor FromXml(XmlDocument doc)
        {
            try
            {
                // The XPath "//object_id_descriptor" matches at any depth, and SelectSingleNode
                // returns the first match in document order, so any later matches are ignored.
                XmlNode node = doc.SelectSingleNode("//object_id_descriptor");
                if (node == null)
                {
                    throw new ArgumentException(string.Format("No node \"{0}\".", "object_id_descriptor"));
                }

                return FromXml(node);
            }
            catch (Exception ex)
            {
                // A null doc reaches this catch through a NullReferenceException from
                // SelectSingleNode; the logged text then shows "null" instead of the XML.
                string xml = doc == null ? "null" : doc.InnerXml;
                string msg = string.Format("Wrong xml representation: {0}.", xml);
                Logger.Error("ObjectIdDescriptor.FromXml - Unsuccessful object id setting from xml representation. " + msg, ex);
                throw;
            }
        }

        /// <summary>
        /// Creates a new instance from its xml representation
        /// </summary>
        /// <param name="objectIdDescriptorNode">Xml node, which should contain CosemObjectId descriptor</param>
        /// <returns>Created object id descriptor</returns>
        public static ObjectIdDescriptor FromXml(XmlNode objectIdDescriptorNode)
        {
            try
            {
                // A null node gives a null result instead of an exception. The XmlDocument
                // overload never passes null, because it throws first when no node is found.
                if (objectIdDescriptorNode == null)
                {
                    return null;
                }

                // The cast throws InvalidCastException when the node is not an element, for
                // example a text node. That exception is logged and rethrown like the others.
                XmlElement el = (XmlElement)objectIdDescriptorNode;

                if (!el.HasAttribute("obis"))
                {
                    throw new ArgumentException(string.Format("No attribute {0}.", "obis"));
                }
                string obis = el.GetAttribute("obis");
                // The OBIS string is checked here, before the constructor checks it again in Init,
                // so an XML error names the "obis" attribute and shows its value.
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
                    // ushort.Parse accepts 0 to 65535. For example "8" gives 8, while "-1",
                    // "70000" or "abc" throw. That error is replaced by an ArgumentException
                    // naming "class", and the parse exception is dropped.
                    classId = ushort.Parse(classIdStr);
                }
                catch (Exception)
                {
                    throw new ArgumentException(Messages.msgWrongValue + " " + string.Format("[\"{0}\"].", classIdStr), "class");
                }

                // Goes through the public constructor, so the result has the same Init path as
                // instances created in code.
                ObjectIdDescriptor coi = new ObjectIdDescriptor(classId, obis);

                return coi;
            }
            catch (Exception ex)
            {
                string xml = objectIdDescriptorNode == null ? "null" : objectIdDescriptorNode.InnerXml;
                string msg = string.Format("Wrong xml representation: {0}.", xml);
                Logger.Error("ObjectIdDescriptor.FromXml - Unsuccessful setting from xml representation. " + msg, ex);
                throw;
            }
        }

        #endregion
    }
}
