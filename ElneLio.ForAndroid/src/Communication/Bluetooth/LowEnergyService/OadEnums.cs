/*
 * Defines two internal enumerations with explicit integer values: status codes numbered 0 to 16 in
 * sequence, and a set of command codes. The explicit values fix each member's number, so
 * converting between an int and these types uses exactly these codes.
 */
namespace ElneLio.ForAndroid.Communication.Bluetooth.LowEnergyService
{
    /* OAD enumerations */
    //****************************
    internal enum OadStatus 
    { 
        OAD_SUCCESS = 0,
        OAD_CRC_ERR = 1, 
        OAD_FLASH_ERR = 2, 
        OAD_BUFFER_OFL = 3, 
        OAD_ALREADY_STARTED = 4, 
        OAD_NOT_STARTED = 5, 
        OAD_DL_NOT_COMPLETE = 6, 
        OAD_NO_RESOURCES = 7, 
        OAD_IMAGE_TOO_BIG = 8, 
        OAD_INCOMPATIBLE_IMAGE = 9, 
        OAD_INVALID_FILE = 10, 
        OAD_INCOMPATIBLE_FILE = 11, 
        OAD_AUTH_FAIL = 12, 
        OAD_EXT_NOT_SUPPORTED = 13, 
        OAD_DL_COMPLETE = 14, 
        OAD_CCCD_NOT_ENABLED = 15, 
        OAD_IMG_ID_TIMEOUT = 16, 
    }
    //****************************
    internal enum OadCmd 
    { 
        /// <summary>
        /// The command codes are not contiguous: 2, 6 and 9 to 17 have no member, and casting such
        /// an int gives an unnamed value rather than an error.
        /// </summary>
        GET_BLOCK_SIZE = 1 ,
        START_PROCESS = 3,
        ENABLE_IMAGE = 4,
        CANCEL_COMMAND = 5,
        GET_SOFTWARE_VERSION = 7,
        GET_IMAGE_STATUS = 8,
        IMAGE_BLOCK_WRITE = 18
    }
}
