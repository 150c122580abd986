using System;
using System.Threading.Tasks;
using GARDANIXDataStructure.RestAPI;

namespace GARDANIXDatabaseModels.DataAccessBusiness
{
    /// <summary>The stored data that the MES queries read.</summary>
    public interface IDaMESRestAPI : IDisposable
    {
        Task<Recipe> GetRecipe(string ovenName);

        Task<PWIOfBoard> GetPWIOfBoard(string productName, string ovenName, long boardEnteredEpochSecs);
    }
}
