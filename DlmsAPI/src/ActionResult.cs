namespace DlmsAPI
{
/// <summary>
    /// ActionResult ::= ENUMERATED {            
    ///     success(0),            
    ///     hardware-fault(1),            
    ///     temporary-failure(2),            
    ///     read-write-denied(3),            
    ///     object-undefined(4),            
    ///     object-class-inconsistent(9),            
    ///     object-unavailable(11),            
    ///     type-unmatched(12),            
    ///     scope-of-access-violated(13),            
    ///     data-block-unavailable(14),            
    ///     long-action-aborted(15),            
    ///     no-long-action-in-progress(16),            
    ///     other-reason(250)
    /// }
    /// </summary>
    public enum ActionResult : byte
    {
        /// <summary>
        /// success(0),
        /// </summary>
        Success = 0x00,

        /// <summary>
        /// hardware-fault(1),
        /// </summary>
        HardwareFault = 0x01,

        /// <summary>
        /// temporary-failure(2),
        /// </summary>
        TemporaryFailure = 0x02,

        /// <summary>
        /// read-write-denied(3),
        /// </summary>
        ReadWriteDenied = 0x03,

        /// <summary>
        /// object-undefined(4),
        /// </summary>
        ObjectUndefined = 0x04,

        /// <summary>
        /// object-class-inconsistent(9),
        /// </summary>
        ObjectClassInconsistent = 0x09,

        /// <summary>
        /// object-unavailable(11),
        /// </summary>
        ObjectUnavailable = 0x0B,

        /// <summary>
        /// type-unmatched(12),
        /// </summary>
        TypeUnmatched = 0x0C,

        /// <summary>
        /// scope-of-access-violated(13),
        /// </summary>
        ScopeOfAccessViolated = 0x0D,

        /// <summary>
        /// data-block-unavailable(14),
        /// </summary>
        DataBlockUnavailable = 0x0E,

        /// <summary>
        /// long-action-aborted(15),
        /// </summary>
        LongActionAborted = 0x0F,

        /// <summary>
        /// no-long-action-in-progress(16),
        /// </summary>
        NoLongActionInProgress = 0x10,

        /// <summary>
        /// other-reason(250)
        /// </summary>
        OtherReason = 0xFA
    };
}

namespace DlmsAPI
{
/// <summary>
/// Control bytes used in framing; the members are not in numeric order.
/// </summary>
public enum Ascii : byte
    {
        NAK = 0x15,
        CR = 0x0D,
        LF = 0x0A,
        ACK = 0x06,
        STX = 0x02,
        ETX = 0x03,
        SOH = 0x01,
    }
}

namespace DlmsAPI
{
/// <summary>
    /// CONFORMANCE BLOCK
    /// Parametry dotyczące możliwości komunikacyjnych obu stron.
    /// </summary>
    [System.Flags]
    public enum CONFORMANCE_BLOCK
    {
        /// <summary>
        /// Żaden bit nie jest ustawiony (brak wynegocjowanych usług)
        /// </summary>
        None = 0,

        /// <summary>
        /// Bit  na pozycji 24 (bit23) jest zarezerwowany dla innych przeznaczeń
        /// </summary>
        Reserved0 = (1 << 23),

        /// <summary>
        /// Bit na pozycji 23 (bit22) jest przeznaczony do sygnalizacji, ze zastosowanie ogólnego usługi ochrony będzie stosowane.
        /// </summary>
        GeneralProtection = (1 << 22),

        /// <summary>
        /// Bit na pozycji 22 (bit21) jest przeznaczony do sygnalizacji, ze zastosowanie ogólnego usługi transferu bloków będzie stosowane.
        /// </summary>
        GeneralBlockTransfer = (1 << 21),

        /// <summary>
        /// Bit na pozycji 21 (bit20) jest przeznaczony do sygnalizacji, ze usługa READ jak zdefiniowano w ARIB, będzie stosowane.
        /// </summary>
        Read = (1 << 20),

        /// <summary>
        /// Bit na pozycji 20 (bit19) jest przeznaczony do sygnalizacji, ze usługa WRITE jak zdefiniowano w ARIB, będzie stosowane.
        /// </summary>
        Write = (1 << 19),

        /// <summary>
        /// Bit na pozycji 19 (bit18) jest przeznaczony do sygnalizowania, ze niepotwierdzone  usługi WRITE  jak zdefiniowano w ARIB, będzie stosowana. 
        /// </summary>
        UnconfirmedWrite = (1 << 18),

        /// <summary>
        /// Bit na pozycji 18 (bit17) jest zarezerwowany dla innych przeznaczeń.
        /// </summary>
        Reserved6 = (1 << 17),

        /// <summary>
        /// Bit na pozycji 17 (bit16) jest zarezerwowany dla innych przeznaczeń.
        /// </summary>
        Reserved7 = (1 << 16),

        /// Bit na pozycji 16 (bit15) jest przeznaczony do sygnalizacji, ze atrybut-0 będzie wspierany w połączeniu z SET. 
        Attribute0SupportedWithSet = (1 << 15),

        /// Bit na pozycji 15 (bit14) jest przeznaczony do sygnalizacji, ze priorytetowe zarzadzanie jest wspierane.         
        PriorityMgmtSupported = (1 << 14),

        /// <summary>
        /// Bit na pozycji 14 (13bit) jest przeznaczony do sygnalizacji, ze atrybut-0 będzie wspierany w połączeniu z GET.
        /// </summary>
        Attribute0SupportedWithGet = (1 << 13),

        /// <summary>
        /// Bit na pozycji 13 (12bit) jest przeznaczony do sygnalizowania że kompleks blokow transferu jest wspierany w połączeniu z GET albo READ. Jeżeli ustawione na 1  serwer akceptuje Get-Request-With-List, Get-Request-Next Get-Response-With-List  Get-Response-Next , Read-Request-With-List Read-Request-Next Read-Response-With-List  Read-Response-Next
        /// </summary>
        BlockTransferWithGetOrRead = (1 << 12),

        /// <summary>
        /// Bit na pozycji 12 (bit11) jest przeznaczony do sygnalizowania ze transfer bloków jest wspierany w połączeniu z WRITE lub SET. Jeżeli ustawione na 1  serwer akceptuje Set-Request-With-List, Set-Request-With-First-Block Set-Request-With-Block Set-Request-With-List Set-Response-Next Set-Response-Normal , Write-Request-With-List Write-Request-With-First-Block Write-Request-With-Block Write-Request-With-List Write-Response-Next  Write-Response-Normal
        /// </summary>
        BlockTransferWithSetOrWrite = (1 << 11), //!< bit 11

        /// <summary>
        /// Bit na pozycji 11 (bit10) jest przeznaczony do sygnalizowania ze transfer bloków jest wspierany w połączeniu z ACTION 
        /// </summary>
        BlockTransferWithAction = (1 << 10), //!< bit 10, Jeżeli ustawione na 1  serwer akceptuje Action-Request-With-List, Action-Request-With-First-Blocok Action-Request-With-Block Action-Request-With-List Action-Response-Next Action-Response-Normal

        /// <summary>
        /// Bit na pozycji 10 (bit9) jest przeznaczony do sygnalizowania ze wielokrotne odniesienia są wspierane
        /// </summary>
        MultipleReferences = (1 << 9), //!< bit 9

        /// <summary>
        /// Bit na pozycji 9 (bit8) jest przeznaczony do sygnalizowania ze usługa wiadomości istotnych jest stosowana 
        /// </summary>
        InformationReport = (1 << 8), //!< bit 8

        /// <summary>
        /// Bit na pozycji 8 (bit7) jest przeznaczony do sygnalizowania ze usługa powiadomień danych jest stosowana 
        /// </summary>
        DataNotification = (1 << 7), //!<bit 7

        /// <summary>
        /// Bit na pozycji 7 (bit6) jest przeznaczony do sygnalizowania ze usługa ACCESS jest wspierana 
        /// </summary>
        Access = (1 << 6), //!< bit 6

        /// <summary>
        /// Bit na pozycji 6 (bit5) jest przeznaczony do sygnalizowania ze używana jest usługa parametryczna w połączeniu z ACCESS 
        /// </summary>
        ParametrizedAccess = (1 << 5), //!< bit 5

        /// <summary>
        /// Bit na pozycji 5 (bit4) jest przeznaczony do sygnalizowania ze używana jest usługa GET
        /// </summary>
        Get = (1 << 4), //!< bit 4

        /// <summary>
        /// Bit na pozycji 4 (bit3) jest przeznaczony do sygnalizowania ze używana jest usługa SET 
        /// </summary>
        Set = (1 << 3), //!< bit 3

        /// <summary>
        /// Bit na pozycji 3 (bit2) jest przeznaczony do sygnalizowania ze używana jest usługa SELECTIVE ACCESS 
        /// </summary>
        SelectiveAccess = (1 << 2), //!< bit 2

        /// <summary>
        /// Bit na pozycji 2 (bit1) jest przeznaczony do sygnalizowania ze usługa EVENT NOTIFICATION jest stosowana 
        /// </summary>
        EventNotification = (1 << 1), //!< bit 1

        /// <summary>
        /// Bit na pozycji 1 (bit0) jest przeznaczony do sygnalizowania ze usługa ACTION jest stosowana 
        /// </summary>
        Action = (1 << 0)
    }
}

namespace DlmsAPI
{
/// <summary>
/// Members are not in numeric order; lookups must go by value, not position.
/// </summary>
public enum COSEM_CLIENT
    {
        MANAGED = 0x01,
        READ = 0x02,
        FWU = 0x03,
        PUBLIC = 0x10,
        HAN = 0x04,
        PREPAID_1_PRE_ESTABLISHED = 0x29,
        PREPAID_2 = 0x2A,
        MANAGED_LANDIS = 0x40,
        /// <summary>
        /// Two members differ only in name from plain managed access; both values are sent exactly
        /// as listed.
        /// </summary>
        PRE_ESTABLISHED = 0x66,
        NOT_DEFINED = 0xFF
    };
}

namespace DlmsAPI
{
/// <summary>
/// Values start at 1, so a default of 0 matches no member.
/// </summary>
public enum COSEM_CONTEXT
    {
        LN = 1,
        SN = 2,
        LN_CIPHERING = 3
    };
}

namespace DlmsAPI
{
/// <summary>
/// Numbers match DataAccessResult, so a cast between the two keeps the meaning for shared codes.
/// Code 19 exists only in DataAccessResult.
/// </summary>
public enum COSEM_DATA_ACCESS_RESULT
    {
        DATA_ACCESS_RESULT_SUCCESS = 0,
        DATA_ACCESS_RESULT_HARDWARE_FAULT = 1,
        DATA_ACCESS_RESULT_TEMPORARY_FAILURE = 2,
        DATA_ACCESS_RESULT_READ_WRITE_DENIED = 3,
        DATA_ACCESS_RESULT_OBJECT_UNDEFINED = 4,
        DATA_ACCESS_RESULT_OBJECT_CLASS_INCONSISTENT = 9,
        DATA_ACCESS_RESULT_OBJECT_UNAVAILABLE = 11,
        DATA_ACCESS_RESULT_TYPE_UNMATCHED = 12,
        DATA_ACCESS_RESULT_SCOPE_OF_ACCESS_VIOLATED = 13,
        DATA_ACCESS_RESULT_DATA_BLOCK_UNAVAILABLE = 14,
        /// <summary>
        /// Codes 15 to 18 are named for GET and SET here, while DataAccessResult names them for
        /// get-or-read and set-or-write.
        /// </summary>
        DATA_ACCESS_RESULT_LONG_GET_ABORTED = 15,                   //!< DLMS_DATA_ACCESS_RESULT_LONG_GET_ABORTED			
        DATA_ACCESS_RESULT_NO_LONG_GET_IN_PROGRESS = 16,            //!< DLMS_DATA_ACCESS_RESULT_NO_LONG_GET_IN_PROGRESS    
        DATA_ACCESS_RESULT_LONG_SET_ABORTED = 17,                   //!< DLMS_DATA_ACCESS_RESULT_LONG_SET_ABORTED			
        DATA_ACCESS_RESULT_NO_LONG_SET_IN_PROGRESS = 18,            //!< DLMS_DATA_ACCESS_RESULT_NO_LONG_SET_IN_PROGRESS    
        /// <summary>
        /// Numbers 5 to 8, 10 and 19 to 249 have no member here, so a cast produces an unnamed
        /// value.
        /// </summary>
        DATA_ACCESS_RESULT_OTHER_REASON = 250
    }
}

namespace DlmsAPI
{
/// <summary>
    /// Identyfikatory typy danych klasy.
    /// </summary>
    public enum COSEM_VALUE_TYPE
    {
        /// <summary>
        /// Values are the type tags that precede encoded data. 253 to 255 lie outside the usual tag
        /// range and are used only inside this library.
        /// </summary>
        COSEM_NULL_DATA = 0,
        COSEM_ARRAY = 1,
        COSEM_STRUCTURE = 2,
        COSEM_BOOLEAN = 3,
        COSEM_BIT_STRING = 4,
        COSEM_DOUBLE_LONG = 5,
        COSEM_DOUBLE_LONG_UNSIGNED = 6,
        /// <summary>
        /// Numbering skips 7 and 8, and later 11 and 14. Casting those tags gives unnamed values.
        /// </summary>
        COSEM_OCTET_STRING = 9,
        COSEM_VISIBLE_STRING = 10,
        COSEM_UTF8_STRING = 12,
        COSEM_BCD = 13,
        COSEM_INTEGER = 15,
        COSEM_LONG = 16,
        COSEM_UNSIGNED = 17,
        COSEM_LONG_UNSIGNED = 18,
        COSEM_COMPACT_ARRAY = 19,
        COSEM_LONG64 = 20,
        COSEM_LONG64_UNSIGNED = 21,
        COSEM_ENUM = 22,
        COSEM_REAL32 = 23,
        COSEM_REAL64 = 24,
        COSEM_DATETIME = 25,
        COSEM_DATE = 26,
        COSEM_TIME = 27,
        /// <summary>
        /// These three are not ordinary data tags; they are never sent on the wire as types.
        /// </summary>
        COSEM_OBIS = 253,
        COSEM_SCALER_UNIT = 254,
        COSEM_DONT_CARE = 255,
    }
}

namespace DlmsAPI
{
/// <summary>
/// Values start at 1 and are consecutive up to 0x13, so they can be compared by range.
/// </summary>
public enum ConfirmedServiceError : byte
    {

        InitiateError = 0x01,
        GetStatus = 0x02,
        GetNameList = 0x03,
        GetVariableAttribute = 0x04,
        Read = 0x05,
        Write = 0x06,
        GetDataSetAttribute = 0x07,
        GetTIAttribute = 0x08,
        ChangeScope = 0x09,
        Start = 0x0A,
        Stop = 0x0B,
        Resume = 0x0C,
        MakeUsable = 0x0D,
        InitiateLoad = 0x0E,
        LoadSegment = 0x0F,
        TerminateLoad = 0x10,
        InitiateUpLoad = 0x11,
        UpLoadSegment = 0x12,
        TerminateUpLoad = 0x13
    };
}

namespace DlmsAPI
{
/// <summary>
    /// DataAccessResult ::= ENUMERATED {           
    ///     success(0),            
    ///     hardware-fault(1),            
    ///     temporary-failure(2),            
    ///     read-write-denied(3),            
    ///     object-undefined(4),            
    ///     object-class-inconsistent(9),            
    ///     object-unavailable(11),            
    ///     type-unmatched(12),            
    ///     scope-of-access-violated(13),            
    ///     data-block-unavailable(14),           
    ///     long-get-or-read-aborted(15),            
    ///     no-long-get-or-read-in-progress(16),            
    ///     long-set-or-write-aborted(17),           
    ///     no-long-set-or-write-in-progress(18),            
    ///     data-block-number-invalid(19),           
    ///     other-reason(250)
    /// }
    /// </summary>
    public enum DataAccessResult : byte
    {
        // The success indication shall be returned if the action has been carried out successfully.
        Success = 0x00,
        // The hardware-fault indication shall be returned if access to the object cannot succeed
        // due to detection of a fault condition in the hardware (e.g. memory error).
        HardwareFault = 0x01,
        // The temporary-failure indication shall be returned if access to the object attribute
        // cannot be completed for some internal implementation specific reason not described
        // by any other error code within this enumeration.
        TemporaryFailure = 0x02,
        // The read-write-denied indication shall be returned if the particular attribute cannot
        // be accessed in the fashion described (for any reason), for example in case of a
        // violation of access rights for the current association.
        ReadWriteDenied = 0x03,
        // The object-undefined indication shall be returned if the class_id/instance_id/attribute_id
        // combination referenced is unknown to the server.
        ObjectUndefined = 0x04,
        // The object-class-inconsistent indication shall be returned if the class_id of the object
        // does not match the class_id referenced by the client.
        ObjectClassInconsistent = 0x09,
        // The object unavailable indication shall be returned if, although available, the current
        // context does not support access to the object or its attribute.
        ObjectUnavailable = 0x0B,
        //The type-unmatched indication shall be returned if the service is requested with an invalid type.             
        TypeUnmatched = 0x0C,
        // The scope-of-access-violated indication shall be returned when no response can be given
        // because the implementation-or-security rules of the server will be violated, or if the
        // addressing scope does not allow access to the object.
        ScopeOfAccessViolated = 0x0D,
        // The data-block-unavailable error is returned when one of the following circumstances occur:
        // a) the server is unwilling or incapable of accepting service request information
        // spanning more than one block, there are multiple requests from the same client outstanding, and this shall be another request;
        // b) an attempt is made to retrieve a block of service response information but there are no blocks awaiting retrieval;
        // c) the server at the current time is unwilling to retrieve a block of service request information sent by the client.
        DataBlockUnavailable = 0x0E,
        // This error shall be returned when the user tries to abort a long GET or READ
        LongGetOrReadAborted = 0x0F,
        // This error shall be returned when the user tries to abort a non-existing LONG_GET or READ
        NoLongGetOrReadInProgress = 0x10,
        // This error shall be returned when the user tries to abort a long SET or WRITE
        LongSetOrWriteAborted = 0x11,
        // This error shall be returned when the user tries to abort a non-existing LONG_SET or WRITE
        NoLongSetOrWriteInProgress = 0x12,
        // This error shall be returned when the user provides an invalid datablock number in SET.
        DataBlockNumberInvalid = 0x13,

        // The other-reason indication shall be specified only if permitted by the implementation
        // conformance block otherwise an equivalent data access result shall be used.
        OtherReason = 0xFA
    };
}

namespace DlmsAPI
{
/// <summary>
/// Values start at 1. Decoding 0 or anything above 6 gives an unnamed value.
/// </summary>
public enum ExceptionServiceError : byte
    {
        OperationNotPossible = 0x01,
        ServiceNotSupported = 0x02,
        OtherReason = 0x03,
        PduTooLong = 0x04,

        /// <summary>
        /// Used for failures when decrypting or checking the message counter.
        /// </summary>
        DecipheringError = 0x05, //!< DLMS_EXCEPTION_SERVICE_ERROR_DECIPHERING_ERROR
        InvocationCounterError = 0x06, //!< DLMS_EXCEPTION_SERVICE_ERROR_INVOCATION_COUNTER_ERROR
    };
}

namespace DlmsAPI
{
/// <summary>
/// Only two states exist; any other byte is unnamed.
/// </summary>
public enum ExceptionStateError : byte
    {
        ServiceNotAllowed = 0x01,
        ServiceUnknown = 0x02
    };
}

namespace DlmsAPI
{
/// <summary>
    /// HDLC message type.
    /// </summary>
    public enum HDLC_CONTROL
    {
        /// <summary>
        /// The zero value means the frame type was not recognised; real types start at 1.
        /// </summary>
        unknown = 0,

        /// <summary>
        /// CONTROL_I Information Control message type.
        /// </summary>
        I = 1,

        /// <summary>
        /// RR Receive Ready Control message type.
        /// </summary>
        RR = 2,

        /// <summary>
        /// RNR Receive Not Ready Control message type.
        /// </summary>
        RNR = 3,

        /// <summary>
        /// SNRM, SNRM message type.
        /// </summary>
        SNRM = 4,

        /// <summary>
        /// DISC, Disconnect message type.
        /// </summary>
        DISC = 5,

        /// <summary>
        /// UA, service or protocol information message type.
        /// </summary>
        UA = 6,

        /// <summary>
        /// DM, service or protocol Disconnect Mode information message type.
        /// </summary>
        DM = 7,

        /// <summary>
        /// FRMR Frame reject message type.
        /// </summary>
        FRMR = 8,

        /// <summary>
        /// UI Unnumbered Information Control message type.
        /// </summary>
        UI = 9
    }
}

namespace DlmsAPI
{
/// <summary>
/// Zero is a valid reason here, so a default Initiate reads as Other, not as unset.
/// </summary>
public enum Initiate : byte
    {
        Other = 0x00,
        DlmsVersionTooLow = 0x01,
        IncompatibleConformance = 0x02,
        PduSizeTooShort = 0x03,
        RefusedByTheVdeHandler = 0x04
    }
}

namespace DlmsAPI
{
/// <summary>
/// Several names share a value. Enum.ToString and XML serialisation may return any of the aliases,
/// so compare by value and not by name.
/// </summary>
public enum PASSWORD_TYPE
    {
        /// <summary>
        /// NONE and LOWEST_LEVEL_SECURITY are both 0, so they are equal to each other.
        /// </summary>
        NONE = 0,

        //Alias dla hasła w formie niezabezpieczonej.
        LOWEST_LEVEL_SECURITY = 0x00,

        //Alias dla hasła w formie niezabezpieczonej.
        STATIC = 0x01,

        //Alias dla hasła w formie niezabezpieczonej.
        LOW_LEVEL_SECURITY = 0x01,

        //Alias dla hasła w formie niezabezpieczonej.
        LLS_STATIC = 0x01,

        //Alias dla hasła w formie niezabezpieczonej.
        LLS = 0x01,

        //Alias dla hasła w formie hasła do logowania poziomu HLS GMAC. Hasło musi mieć 16 bajtów.
        HIGH_LEVEL_SECURITY_GMAC = 0x05,

        // Alias dla hasła w formie hasła do logowania poziomu HLS GMAC. Hasło musi mieć 16 bajtów.
        HLS_GMAC = 0x05
    };
}
