using CosemDlmsUtilities.CosemTypes;
using System.Xml.Serialization;

namespace DlmsAPI.DlmsAPDU
{
    [XmlRoot(IsNullable = true)]
    public class ServiceError : IDlmsApdu
    {
        /// <summary>
        /// Never assigned, so Tag is always the default PDU value.
        /// </summary>
        private static readonly PDU _tag;
        public PDU Tag { get { return _tag; } }

        /// <summary>
        /// The first byte of the message chooses whether Service or Initiate carries the detail.
        /// </summary>
        internal DlmsAPI.ServiceError subType;

        [XmlElement]
        public Service? Service;

        [XmlElement]
        public Initiate? Initiate;

     /**
     * Decides whether we should serialize {@see #Service} field
     * @return true if field should be serialized, false otherwise
     */
    public bool ShouldSerializeService()
    {
        return Service != null;
    }

    /**
     * Decides whether we should serialize {@see #Initiate} field
     * @return true if field should be serialized, false otherwise
     */
    public bool ShouldSerializeInitiate()
    {
        return Initiate != null;
    }

    /**
     * Parses service error message.
     * @param byteRepresentation Byte representation of message.
         */
    public void Parse(ByteBuffer byteRepresentation)
    {
        // Any other subtype value is stored, but no detail byte is read. ErrorDetailsAsString then
        // reports "unknown".
        this.subType =(DlmsAPI.ServiceError) byteRepresentation.ParseUInt8();
        switch (this.subType)
        {
            case DlmsAPI.ServiceError.Service:
                this.Service = (Service) byteRepresentation.ParseUInt8();
                break;
            case DlmsAPI.ServiceError.Initiate:
                this.Initiate =(Initiate) byteRepresentation.ParseUInt8();
                break;
        }
    }

    public byte[] ConvertToByteRepresentation()
    {
        ByteBuffer byteRepresentation = new ByteBuffer();
        byteRepresentation.AddUInt8((byte)this.subType);

        // The detail matching the subtype is written, and it must be non-null here or .Value throws.
        if (this.subType == DlmsAPI.ServiceError.Service) 
        {
            byteRepresentation.AddUInt8((byte)this.Service.Value);
        }
        else if (this.subType == DlmsAPI.ServiceError.Initiate)
        {
            byteRepresentation.AddUInt8((byte)this.Initiate.Value);
        }

        return byteRepresentation.ToArray();
    }

    /**
     * @return String representation of service error
     */
    public string ErrorDetailsAsString()
    {
        string rv = "";
        // The result is empty when the subtype is known but its detail field is null.
        switch (this.subType)
        {
            case DlmsAPI.ServiceError.Service:
                if (this.Service != null)
                {
                    rv += this.Service;
                }
                break;
            case DlmsAPI.ServiceError.Initiate:
                if (this.Initiate != null)
                {
                    rv += this.Initiate;
                }
                break;
            default: rv += "unknown"; break;
        }

        return rv;
    }
    }
}
