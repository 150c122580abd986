/*
 * Extends VirtualProfileModel with a MES REST client. The constructor creates a KICMESRestAPI,
 * GetPWIOfBoard converts the timestamp to seconds and forwards the query to it, and Dispose
 * releases the client before the base model. Construction errors other than GARDANIXException are
 * wrapped in one.
 */
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXDataStructure.RestAPI;
using GARDANIXDatabaseModels.DatabaseModel;
using GARDANIXUtility;
using System;
using System.IO.Compression;
using System.Web.Script.Serialization;
using System.Threading.Tasks;
using GARDANIXDataStructure.KICMES.RestApi;
using GARDANIXDatabaseModels.DataAccessBusiness;

namespace GARDANIX.Web.Models.Business
{
    public class VirtualProfileSupportMESModel : VirtualProfileModel
    {

        protected readonly IDaMESRestAPI gardanixMESRestAPI;

        public VirtualProfileSupportMESModel() : base()
        {
            try
            {
                // A GARDANIXException is rethrown unchanged and anything else is wrapped, so
                // callers only need to catch one exception type.
                gardanixMESRestAPI = new KICMESRestAPI();
            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new GARDANIXException(e);
            }
        }

        /// <summary>
        /// Get PWI of board
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="ovenName"></param>
        /// <returns></returns>
        public Task<PWIOfBoard> GetPWIOfBoard(String productName, String ovenName, DateTime dateTime)
        {
            // The task from the API is returned without being awaited, so its errors surface where
            // the caller awaits it.
            var timeInSeconds = DBUtility.DateToSecs(dateTime);
            return gardanixMESRestAPI.GetPWIOfBoard(productName, ovenName, timeInSeconds);
        }

        #region "IDisposable"
        /// <summary>
        /// Disposes the client before the base model.
        /// </summary>
        public override void Dispose()
        {
            gardanixMESRestAPI.Dispose();
            base.Dispose();
        }
        #endregion "IDisposable"
        
    }
}
