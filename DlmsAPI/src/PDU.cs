/*
 * Byte-valued enumerations for DLMS/COSEM: the APDU tag set, service error classes and codes,
 * release request and release response reasons, and transport modes.
 */
using DlmsAPI.DlmsAPDU;

namespace DlmsAPI
{
    public enum PDU : byte
    {
        /// <summary>
        /// none is 0, which is also the default value of an unset PDU field.
        /// </summary>
        none = 0x00,
        initiateRequest = 0x01,
        readRequest = 0x05,
        writeRequest = 0x06,
        initiateResponse = 0x08,
        readResponse = 0x0C,
        writeResponse = 0x0D,
        confirmedServiceError = 0x0E,
        dataNotification = 0x0F,
        unconfirmedWriteRequest = 0x16,
        informationReportRequest = 0x18,
        /// <summary>
        /// Each glo_ tag in this block is its plain tag plus 0x20; for example readRequest 0x05
        /// becomes glo_readRequest 0x25.
        /// </summary>
        glo_initiateRequest = 0x21,
        glo_readRequest = 0x25,
        glo_writeRequest = 0x26,
        glo_initiateResponse = 0x28,
        glo_readResponse = 0x2C,
        glo_writeResponse = 0x2D,
        glo_confirmedServiceError = 0x2E,
        glo_dataNotification = 0x2F,
        glo_unconfirmedWriteRequest = 0x36,
        glo_informationReportRequest = 0x38,
        /// <summary>
        /// ACSE tags for association request and response and for release request and response.
        /// </summary>
        aarq = 0x60,
        aare = 0x61,
        rlrq = 0x62,
        rlre = 0x63,
        getRequest = 0xC0,
        setRequest = 0xC1,
        eventNotificationRequest = 0xC2,
        actionRequest = 0xC3,
        getResponse = 0xC4,
        setResponse = 0xC5,
        actionResponse = 0xC7,
        /// <summary>
        /// Each glo_ tag here is its plain tag plus 0x08; for example getRequest 0xC0 becomes
        /// glo_getRequest 0xC8.
        /// </summary>
        glo_getRequest = 0xc8,
        glo_setRequest = 0xc9,
        glo_eventNotificationRequest = 0xCA,
        glo_actionRequest = 0xcB,
        glo_getResponse = 0xCC,
        glo_setResponse = 0xcD,
        glo_actionResponse = 0xCF,
        /// <summary>
        /// Each ded_ tag is its plain tag plus 0x10; for example actionRequest 0xC3 becomes
        /// ded_actionRequest 0xD3.
        /// </summary>
        ded_get_request = 0xd0,
        ded_set_request = 0xd1,
        ded_event_notification_request = 0xd2,
        ded_actionRequest = 0xd3,
        ded_get_response = 0xd4,
        ded_set_response = 0xd5,
        ded_action_response = 0xd7,
        exceptionResponse = 0xd8,
        general_glo_ciphering = 0xdb,
        /// <summary>
        /// general-ded-ciphering: a message ciphered with a dedicated key.
        /// </summary>
        ge_dedMessage = 0xdc,
        /// <summary>
        /// Ciphered get or read reply whose tag is followed directly by the 8-byte server system
        /// title.
        /// </summary>
        glo_get_or_read_dedicatedResponse = 0xdd
    }

    /// <summary>
    /// Codes that belong to the Service error class.
    /// </summary>
    public enum Service : byte
    {
        Other = 0x00,
        PduSize = 0x01,
        ServiceUnsupported = 0x02
    }

    /// <summary>
    /// Error class tags; no member has value 0x08, so a byte of 8 maps to no named member.
    /// </summary>
    public enum ServiceError : byte
    {
        ApplicationReference = 0x00,
        HardwareResource = 0x01,
        VdeStateError = 0x02,
        Service = 0x03,
        Definition = 0x04,
        Access = 0x05,
        Initiate = 0x06,
        LoadDataSet = 0x07,
        Task = 0x09
    }

    /// <summary>
    /// UserDefined is 0x1E, that is 30, in both release reason enums.
    /// </summary>
    public enum ReleaseRequestReason : byte
    {
        Normal = 0x00,
        Urgent = 0x01,
        UserDefined = 0x1E
    }

    public enum ReleaseResponseReason : byte
    {
        Normal = 0x00,
        NotFinished = 0x01,
        UserDefined = 0x1E
    }

    public enum TransportMode : byte
    {
        HDLC = 0x00,
        WRAPPER = 0x01,
        IEC1107_MODE_E = 0x02,
        DCSAP = 0x03
    }
}
