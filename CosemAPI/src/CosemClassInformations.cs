namespace CosemAPI.CosemClassInformations;

/// <summary>
///     COSEM interface class identifiers (class_id) used when checking attribute value types.
/// </summary>
public enum CosemClassIds : ushort
{
    Data = 1,
    Register = 3,
    ExtendedRegister = 4,
    DemandRegister = 5
}

/// <summary>
///     Attribute identifiers of the Data interface class (class_id 1).
/// </summary>
public enum CosemDataAttributes : byte
{
    Value = 2
}

/// <summary>
///     Attribute identifiers of the Register interface class (class_id 3).
/// </summary>
public enum CosemRegisterAttributes : byte
{
    Value = 2
}

/// <summary>
///     Attribute identifiers of the Extended register interface class (class_id 4).
/// </summary>
public enum CosemExtendedRegisterAttributes : byte
{
    Status = 4
}

/// <summary>
///     Attribute identifiers of the Demand register interface class (class_id 5).
/// </summary>
public enum CosemDemandRegisterAttributes : byte
{
    LastAveragedValue = 3,
    Status = 5
}
