/*
 * Kinds of saved search filter. Numbering starts at 1, so 0 matches no named member.
 */
namespace GARDANIX.Web
{
    public enum FilterType
    {
        PROFILE_SEARCH = 1,
        PRODUCTIONRUN_SEARCH = 2,
        PRODUCT_SEARCH = 3,
        LOSTID_SEARCH = 4,
        RUN_SEARCH = 5,
        SPC_PROFILE_SEARCH = 6,
        SPC_PRODUCTIONRUN_SEARCH = 7
    }
}
