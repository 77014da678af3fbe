/*
 * Builds a NoAccessRightsDescriptor from XML; the descriptor holds no data. The document overload
 * finds a no_access_rights_descriptor element and hands it to the node overload, which only checks
 * that the node exists. Both overloads log a failure with the XML involved and rethrow the
 * original exception.
 */
using System;
using System.Xml;
using LogManager = log4net.LogManager;

namespace CosemAPI.Structures
{
    public sealed class NoAccessRightsDescriptor
    {
        #region Local data

        private static readonly log4net.ILog Logger = LogManager.GetLogger(typeof(NoAccessRightsDescriptor));
        #endregion

        #region Constructors

        public NoAccessRightsDescriptor()
        {
        }

        #endregion

        #region Static methods

        public static NoAccessRightsDescriptor FromXml(XmlDocument doc)
        {
            try
            {
                // The "//" path searches at any depth, so the element need not be the root; only
                // the first match is used.
                var metaNode = doc.SelectSingleNode("//no_access_rights_descriptor");
                if (metaNode == null)
                    throw new ArgumentException(string.Format("No node \"{0}\".",
                        "no_access_rights_descriptor"));

                // metaNode is non-null here, so the node overload cannot fail on this call.
                return FromXml(metaNode);
            }
            catch (Exception exception)
            {
                // doc may be null here; SelectSingleNode then throws and the log shows "null".
                var xml = doc == null ? "null" : doc.InnerXml;
                var message = string.Format("Wrong xml representation: {0}.", xml);
                Logger.Error(
                    $"{nameof(NoAccessRightsDescriptor)}.{nameof(FromXml)} - Unsuccessful setting from xml representation. {message}",
                    exception);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        public static NoAccessRightsDescriptor FromXml(XmlNode noAccessRightsDescriptorNode)
        {
            try
            {
                if (noAccessRightsDescriptorNode == null)
                    throw new ArgumentException(string.Format("No node \"{0}\".",
                        "no_access_rights_descriptor"));

                // Nothing is read from the node's content or attributes; its presence alone yields
                // a new, empty descriptor.
                var ret = new NoAccessRightsDescriptor();

                return ret;
            }
            catch (Exception exception)
            {
                var xml = noAccessRightsDescriptorNode == null ? "null" : noAccessRightsDescriptorNode.InnerXml;
                var message = string.Format("Wrong xml representation: {0}.", xml);
                Logger.Error(
                    $"{nameof(NoAccessRightsDescriptor)}.{nameof(FromXml)} - Unsuccessful setting from xml representation. {message}",
                    exception);
                throw;
            }
        }

        #endregion
    }
}
