/*
 * Declares LogManager, an empty class with no members or state.
 */
namespace GARDANIX.Web.Models.Logs
{
    public class LogManager
    {
    }
}
