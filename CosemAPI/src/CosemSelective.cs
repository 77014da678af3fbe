/*
 * Describes one selective-access request for server data. The request can select by entry and
 * column range, by a value range on a restricting capture object, by one object id, by a list of
 * object ids, by class ids, or by no access rights. Each constructor stores one descriptor, or
 * none for the parameterless one, in a readonly field, so the By* flags tell which kind an
 * instance carries. Callers test a By* flag before reading the matching data properties, which
 * pass straight through to that descriptor. FromXml finds a descriptor element in an XML document
 * and hands it to a private builder, which delegates parsing to that descriptor type's own
 * FromXml.
 */
using System.Xml;

using CosemAPI.Structures;

using log4net;

using System;
using System.Collections.Generic;
using CosemDlmsUtilities.CosemTypes;

namespace CosemAPI
{
  /// <summary>
  /// Class covers logic behind Capture Type selective access to data on the server.
  /// </summary>
  public sealed class CosemSelective
  {
    #region Properties
    /// <summary>
    /// Profile class version
    /// </summary>
    public ushort ProfileClassVersion { get; set; }
    /// <summary>
    /// Determines access by entry
    /// </summary>
    public bool ByEntry
    {
      // True only when the entry descriptor is set. At most one of ByEntry, ByRange, ByClassIds,
      // ByObjectId, ByObjectsIds and ByNoAccessRights is true, and all are false after the
      // parameterless constructor.
      get { return _entryDescriptor != null; }
    }
    /// <summary>
    /// From entry
    /// </summary>
    public uint FromEntry
    {
      // Passes straight through to the entry descriptor with no null check. Reading FromEntry,
      // ToEntry, FromColumn or ToColumn while ByEntry is false therefore throws
      // NullReferenceException.
      get { return _entryDescriptor.FromEntry; }
    }
    /// <summary>
    /// To entry
    /// </summary>
    public uint ToEntry
    {
      get { return _entryDescriptor.ToEntry; }
    }
    /// <summary>
    /// From column
    /// </summary>
    public ushort FromColumn
    {
      get { return _entryDescriptor.FromColumn; }
    }
    /// <summary>
    /// To column
    /// </summary>
    public ushort ToColumn
    {
      get { return _entryDescriptor.ToColumn; }
    }

    /// <summary>
    /// Determines access by range
    /// </summary>
    public bool ByRange
    {
      get { return _rangeDescriptor != null; }
    }

    /// <summary>
    /// Range from
    /// </summary>
    public byte[] RangeFrom
    {
      // Like the entry properties, RangeFrom, RangeTo, RestrictingObject and SelectedObjects
      // require ByRange to be true; otherwise they dereference the null field.
      get { return _rangeDescriptor.RangeFrom; }
    }

    /// <summary>
    /// Range to
    /// </summary>
    public byte[] RangeTo
    {
      get { return _rangeDescriptor.RangeTo; }
    }

    /// <summary>
    /// Range restrictive probject
    /// </summary>
    public CaptureObject RestrictingObject
    {
      get { return _rangeDescriptor.RestrictingObject; }
    }

    /// <summary>
    /// Selected profile buffer objects
    /// </summary>
    public List<CaptureObject> SelectedObjects
    {
      get { return _rangeDescriptor.SelectedObjects; }
    }
    /// <summary>
    /// Selectetd class Ids list
    /// </summary>
    public List<ushort> ClassIds
    {
      // Requires ByClassIds to be true; otherwise the null class ids descriptor is dereferenced.
      get { return _classIdsDescriptor.ClassIds; }
    }
    /// <summary>
    /// Determines access by class Ids
    /// </summary>
    public bool ByClassIds
    {
      get { return _classIdsDescriptor != null; }
    }
    /// <summary>
    /// Selected OBIS code
    /// </summary>
    public ObjectId ObjectId
    {
      // Requires ByObjectId to be true; otherwise it throws NullReferenceException.
      get { return _objectIdDescriptor.ObjectId; }
    }
    /// <summary>
    /// Determines access by OBIS code
    /// </summary>
    public bool ByObjectId
    {
      get { return _objectIdDescriptor != null; }
    }
    /// <summary>
    /// Selectetd objects ids list
    /// </summary>
    public List<ObjectId> ObjectsIds
    {
      // Requires ByObjectsIds to be true; otherwise it throws NullReferenceException.
      get { return _objectsIdsDescriptor.ObjectsIds; }
    }
    /// <summary>
    /// Determines access by objects ids
    /// </summary>
    public bool ByObjectsIds
    {
      get { return _objectsIdsDescriptor != null; }
    }
    /// <summary>
    /// Determines access by no access rights
    /// </summary>
    public bool ByNoAccessRights
    {
      // This kind has no data property, so the flag alone reports it.
      get { return _noAccessRightsDescriptor != null; }
    }
    #endregion

    
    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public CosemSelective()
    {
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="classIdsDescriptor"></param>
    public CosemSelective(ClassIdsDescriptor classIdsDescriptor)
    {
      // This and the other constructors that take a ready descriptor store it as given. Passing
      // null leaves every By* flag false, exactly as the parameterless constructor does.
      _classIdsDescriptor = classIdsDescriptor;
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="objectIdDescriptor"></param>
    public CosemSelective(ObjectIdDescriptor objectIdDescriptor)
    {
      _objectIdDescriptor = objectIdDescriptor;
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="objectsIdsDescriptor"></param>
    public CosemSelective(ObjectsIdsDescriptor objectsIdsDescriptor)
    {
      _objectsIdsDescriptor = objectsIdsDescriptor;
    }
    /// <summary>
    /// Constructor
    /// </summary>
    public CosemSelective(NoAccessRightsDescriptor noAccessRightsIdsDescriptor)
    {
      _noAccessRightsDescriptor = noAccessRightsIdsDescriptor;
    }
    /// <summary>
    /// Constructor
    /// </summary>
    public CosemSelective(RangeDescriptor rangeDescriptor)
    {
      _rangeDescriptor = rangeDescriptor;
    }
    /// <summary>
    /// Constructor
    /// </summary>
    public CosemSelective(EntryDescriptor entryDescriptor)
    {
      _entryDescriptor = entryDescriptor;
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="fromEntry"></param>
    /// <param name="toEntry"></param>
    /// <param name="fromColumn"></param>
    /// <param name="toColumn"></param>
    public CosemSelective(uint fromEntry, uint toEntry, ushort fromColumn, ushort toColumn)
    {
      // Equivalent to passing a new EntryDescriptor built from the same four bounds to the
      // EntryDescriptor overload.
      _entryDescriptor = new EntryDescriptor(fromEntry, toEntry, fromColumn, toColumn);
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="classId"></param>
    /// <param name="obisCode"></param>
    public CosemSelective(ushort classId, string obisCode)
    {
      // If building the descriptor throws, the exception is logged and rethrown with a bare throw.
      // The caller still gets the original exception and stack trace, and no instance is returned.
      try
      {
          _objectIdDescriptor = new ObjectIdDescriptor(classId, obisCode);
      }
      catch (Exception e)
      {
        Logger.Error("CosemSelective.CosemSelective - Unsuccessful creating of objects list selector.", e);
        throw;
      }
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="objectsIds"></param>
    public CosemSelective(List<ObjectId> objectsIds)
    {
        // The same log-and-rethrow pattern as the object id constructor, applied to a list of
        // object ids.
        try
        {
            _objectsIdsDescriptor = new ObjectsIdsDescriptor(objectsIds);
        }
        catch (Exception e)
        {
            Logger.Error("CosemSelective.CosemSelective - Unsuccessful creating of objects list selector.", e);
            throw;
        }
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="classIds"></param>
    public CosemSelective(List<ushort> classIds)
    {
        try
        {
            // The same log-and-rethrow pattern, here for a list of class ids; the list goes
            // unchanged into ClassIdsDescriptor.
            _classIdsDescriptor = new ClassIdsDescriptor(classIds);
        }
        catch (Exception e)
        {
            Logger.Error("CosemSelective.CosemSelective - Unsuccessful creating of objects list selector.", e);
            throw;
        }
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="restrictingObject"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="simplifedSelectedObjects"></param>
    public CosemSelective(SimplifiedCaptureObject restrictingObject, DateTimeType from,
                          DateTimeType to, List<SimplifiedCaptureObject> simplifedSelectedObjects)
    {
      try
      {
          // Passes the simplified capture objects and the date-time bounds straight to the
          // matching RangeDescriptor constructor.
          _rangeDescriptor = new RangeDescriptor(restrictingObject, from, to, simplifedSelectedObjects);
      }
      catch (Exception e)
      {
        Logger.Error("CosemSelective.CosemSelective - Unsuccessful creating of profile buffer selector.", e);
        throw;
      }
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="restrictingObject"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="selectedCaptureObjects"></param>
    public CosemSelective(CaptureObject restrictingObject, DateTimeType from,
                          DateTimeType to, List<CaptureObject> selectedCaptureObjects)
    {
      try
      {
          // The full CaptureObject variant of the date-time range overload. Failures are logged
          // and rethrown like the others.
          _rangeDescriptor = new RangeDescriptor(restrictingObject, from, to, selectedCaptureObjects);
      }
      catch (Exception e)
      {
        Logger.Error("[CosemSelective.CosemSelective] - Unsuccessful creating of profile buffer selector.", e);
        throw;
      }
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="restrictingObject"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="selectedCaptureObjects"></param>
    public CosemSelective(CaptureObject restrictingObject, ChoiceValue from,
                          ChoiceValue to, List<CaptureObject> selectedCaptureObjects)
    {
      try
      {
          // The same as the previous overload but with ChoiceValue bounds, which RangeDescriptor
          // receives as given.
          _rangeDescriptor = new RangeDescriptor(restrictingObject, from, to, selectedCaptureObjects);
      }
      catch (Exception e)
      {
        Logger.Error("[CosemSelective.CosemSelective] - Unsuccessful creating of profile buffer selector.", e);
        throw;
      }
    }
    #endregion

    #region Static methods
    /// <summary>
    /// Method returns instance of xml represented CosemSelective class
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    public static CosemSelective FromXml(XmlDocument doc)
    {
      try
      {
        // SelectSingleNode with a "//" path returns the first element of that name anywhere in the
        // document, or null if there is none. A null doc throws here; the catch below logs it as
        // "null".
        XmlNode rangeDescriptorNode = doc.SelectSingleNode("//range_descriptor");
        XmlNode entryDescriptorNode = doc.SelectSingleNode("//entry_descriptor");
        XmlNode objectIdDescriptorNode = doc.SelectSingleNode("//object_id_descriptor");
        XmlNode objectsIdsDescriptorNode = doc.SelectSingleNode("//objects_ids_descriptor");
        XmlNode classIdsDescriptorNode = doc.SelectSingleNode("//class_ids_descriptor");
        XmlNode noAccessRightsDescriptorNode = doc.SelectSingleNode("//no_access_rights_descriptor");

        var entriesExists = (entryDescriptorNode != null);
        var ragesExists = (rangeDescriptorNode != null);
        var objectIdExists = (objectIdDescriptorNode != null);
        var objectsIdsExists = (objectsIdsDescriptorNode != null);
        var classIdsExists = (classIdsDescriptorNode != null);
        var noAccessRightsExists = (noAccessRightsDescriptorNode != null);
        if (entriesExists & ragesExists & objectIdExists & objectsIdsExists & noAccessRightsExists)
          throw new ArgumentException(string.Format("\"{0}\" attribute and \"{1}\" attribute " +
                               "and \"{2}\" attribute and \"{3}\" attribute and \"{4}\" attribute " +
                               " and \"{5}\" attribute cannot be defined in parallel.",
                               "range_descriptor", "entry_descriptor", "object_id_descriptor",
                               "objects_ids_descriptor", "class_ids_descriptor", "no_access_rights_descriptor"));

        // When several descriptor elements are present and nothing was thrown above, the first
        // match in this order wins: entry, range, object id, objects ids, class ids, no access
        // rights. For example, a document with both range_descriptor and class_ids_descriptor
        // yields a range selector.
        if (entriesExists)
          return FromXmlByEntry(entryDescriptorNode);
        if (ragesExists)
          return FromXmlByRange(rangeDescriptorNode);
        if (objectIdExists)
            return FromXmlByObjectId(objectIdDescriptorNode);
        if (objectsIdsExists)
            return FromXmlByObjectsIds(objectsIdsDescriptorNode);
        if (classIdsExists)
            return FromXmlByClassIds(classIdsDescriptorNode);
        if (noAccessRightsExists)
            return FromXmlByNoAccessRights(noAccessRightsDescriptorNode);
        // No recognized descriptor element was found, so this returns null rather than an empty
        // selector; callers must check the result.
        return null;
      }
      catch (Exception e)
      {
        // Logs the document's whole inner XML and rethrows. An exception from a FromXmlBy helper
        // is therefore logged twice: once in the helper and once here.
        var wrongXml = doc == null ? "null" : doc.InnerXml;
        var msg = string.Format("Wrong xml representation: {0}.", wrongXml);
        Logger.Error("[CosemSelective.FromXml] - Unsuccessful cosem selective setting from xml representation. " + msg, e);
        throw;
      }
    }
    /// <summary>
    /// Method returns instance of xml represented CosemSelective.EntryDescriptor class
    /// </summary>
    /// <param name="entryDescriptorNode"></param>
    /// <returns></returns>
    private static CosemSelective FromXmlByEntry(XmlNode entryDescriptorNode)
    {
      try
      {
        // FromXml, the only caller in this private class, passes only a non-null node. This branch
        // matters only if another caller passes null.
        if (entryDescriptorNode == null)
          return null;

        // EntryDescriptor.FromXml parses the node's content, and the result is wrapped through the
        // EntryDescriptor constructor.
        return new CosemSelective(EntryDescriptor.FromXml(entryDescriptorNode));
      }
      catch (Exception e)
      {
        var wrongXml = entryDescriptorNode == null ? "null" : entryDescriptorNode.InnerXml;
        var msg = string.Format("Wrong xml representation: {0}.", wrongXml);
        Logger.Error("[CosemSelective.FromXmlByEntry] - Unsuccessful cosem selective setting from xml representation. " + msg, e);
        throw;
      }
    }
    /// <summary>
    /// Method returns instance of xml represented CosemSelective.RangeDescriptor class
    /// </summary>
    /// <param name="rangeDescriptorNode"></param>
    /// <returns></returns>
    private static CosemSelective FromXmlByRange(XmlNode rangeDescriptorNode)
    {
      try
      {
        if (rangeDescriptorNode == null)
          return null;

        // RangeDescriptor.FromXml parses the node, and the result goes through the RangeDescriptor
        // constructor, so ByRange is true on return.
        return new CosemSelective(RangeDescriptor.FromXml(rangeDescriptorNode));
      }
      catch (Exception e)
      {
        var wrongXml = rangeDescriptorNode == null ? "null" : rangeDescriptorNode.InnerXml;
        var msg = string.Format("Wrong xml representation: {0}.", wrongXml);
        Logger.Error("[CosemSelective.FromXmlByRange] - Unsuccessful cosem selective setting from xml representation. " + msg, e);
        throw;
      }
    }
    /// <summary>
    /// Method returns instance of xml represented ObjectIdDescriptor class
    /// </summary>
    /// <param name="objectIdDescriptorNode"></param>
    /// <returns></returns>
    private static CosemSelective FromXmlByObjectId(XmlNode objectIdDescriptorNode)
    {
        try
        {
            if (objectIdDescriptorNode == null)
                return null;

            // ObjectIdDescriptor.FromXml parses the node; the wrapper then reports ByObjectId.
            return new CosemSelective(ObjectIdDescriptor.FromXml(objectIdDescriptorNode));
        }
        catch (Exception e)
        {
            var wrongXml = objectIdDescriptorNode == null ? "null" : objectIdDescriptorNode.InnerXml;
            var msg = string.Format("Wrong xml representation: {0}.", wrongXml);
            Logger.Error("[CosemSelective.FromXmlByObjectId] - Unsuccessful cosem selective setting from xml representation. " + msg, e);
            throw;
        }
    }
    /// <summary>
    /// Method returns instance of xml represented ObjectsIdsDescriptor class
    /// </summary>
    /// <param name="objectsIdsDescriptorNode"></param>
    /// <returns></returns>
    private static CosemSelective FromXmlByObjectsIds(XmlNode objectsIdsDescriptorNode)
    {
        try
        {
            if (objectsIdsDescriptorNode == null)
                return null;

            // ObjectsIdsDescriptor.FromXml parses the node; the wrapper then reports ByObjectsIds.
            return new CosemSelective(ObjectsIdsDescriptor.FromXml(objectsIdsDescriptorNode));
        }
        catch (Exception e)
        {
            var wrongXml = objectsIdsDescriptorNode == null ? "null" : objectsIdsDescriptorNode.InnerXml;
            var msg = string.Format("Wrong xml representation: {0}.", wrongXml);
            Logger.Error("[CosemSelective.FromXmlByObjectsIds] - Unsuccessful cosem selective setting from xml representation. " + msg, e);
            throw;
        }
    }
    /// <summary>
    /// Method returns instance of xml represented ClassIdsDescriptor class
    /// </summary>
    /// <param name="classIdsDescriptorNode"></param>
    /// <returns></returns>
    private static CosemSelective FromXmlByClassIds(XmlNode classIdsDescriptorNode)
    {
        try
        {
            if (classIdsDescriptorNode == null)
                return null;

            // ClassIdsDescriptor.FromXml parses the node; the wrapper then reports ByClassIds.
            return new CosemSelective(ClassIdsDescriptor.FromXml(classIdsDescriptorNode));
        }
        catch (Exception e)
        {
            var wrongXml = classIdsDescriptorNode == null ? "null" : classIdsDescriptorNode.InnerXml;
            var msg = string.Format("Wrong xml representation: {0}.", wrongXml);
            Logger.Error("[CosemSelective.FromXmlByClassIds] - Unsuccessful cosem selective setting from xml representation. " + msg, e);
            throw;
        }
    }

    /// <summary>
    /// Method returns instance of xml represented NoAccessRightsDescriptor class
    /// </summary>
    /// <param name="noAccessRightsDescriptorNode"></param>
    /// <returns></returns>
    private static CosemSelective FromXmlByNoAccessRights(XmlNode noAccessRightsDescriptorNode)
    {
      try
      {
        if (noAccessRightsDescriptorNode == null)
          return null;

        // NoAccessRightsDescriptor.FromXml parses the node; the wrapper then reports
        // ByNoAccessRights.
        return new CosemSelective(NoAccessRightsDescriptor.FromXml(noAccessRightsDescriptorNode));
      }
      catch (Exception e)
      {
        var wrongXml = noAccessRightsDescriptorNode == null ? "null" : noAccessRightsDescriptorNode.InnerXml;
        var msg = string.Format("Wrong xml representation: {0}.", wrongXml);
        Logger.Error("[CosemSelective.FromXmlByNoAccessRights] - Unsuccessful cosem selective setting from xml representation. " + msg, e);
        throw;
      }
    }
    #endregion

    #region Fields
    /// <summary>
    /// At most one of these six descriptor fields is non-null per instance. Because they are
    /// readonly, the selector kind is fixed once construction ends.
    /// </summary>
    private readonly RangeDescriptor _rangeDescriptor;
    private readonly EntryDescriptor _entryDescriptor;
    private readonly NoAccessRightsDescriptor _noAccessRightsDescriptor;
    private readonly ClassIdsDescriptor _classIdsDescriptor;
    private readonly ObjectIdDescriptor _objectIdDescriptor;
    private readonly ObjectsIdsDescriptor _objectsIdsDescriptor;
    /// <summary>
    /// A single log4net logger named after this type, shared by all constructors and static parsing
    /// methods.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(CosemSelective));
    #endregion
  }
}
