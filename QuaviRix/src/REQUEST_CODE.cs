/*
 * Names four request codes, numbered 0 to 3 in declaration order.
 */
namespace QuaviRix
{
    public enum REQUEST_CODE
    {
        SETTINGS_PAGE,
        GET_BLUETOOTH_ADDRESS,
        WRITE_EXTERNAL_STORAGE_RESULT,
        MANAGE_EXTERNAL_STORAGE_RESULT,
    }
}
