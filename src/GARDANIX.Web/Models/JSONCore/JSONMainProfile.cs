/*
 * Declares nothing beyond a public parameterless constructor, so its instances carry no data.
 */
using GARDANIXDataStructure;

namespace GARDANIX.Web.Models.JSONCore
{
    public class JSONMainProfile
    {
        #region constructors of JSONMainProfile
        public JSONMainProfile()
        {
        }
        #endregion
    }
}
