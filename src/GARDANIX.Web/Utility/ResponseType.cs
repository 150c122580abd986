/*
 * Result codes for insert and update operations. Only the first member is numbered explicitly; the
 * rest follow as 1 through 7.
 */
namespace GARDANIX.Web.Utility
{
    public enum ResponseType
    {
        IS_SUCCESS_INSERT = 0,
        IS_ERROR,
        IS_DUPLICATE_OVEN_SERIALNUM,
        IS_DUPLICATE_PROFILE,
        IS_CREATE_OVEN,
        IS_SUCCESS_UPDATE,
        IS_NO_UPDATE,
        IN_PROGRESS
    }
}
