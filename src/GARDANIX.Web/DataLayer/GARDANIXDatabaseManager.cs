/*
 * Declares an empty manager class that holds no state and has no members.
 */
using GARDANIXDataStructure;
using GARDANIXFileIO.Log;

namespace GARDANIX.Web.DataLayer
{
    public class GARDANIXDatabaseManager
    {

    }
}
