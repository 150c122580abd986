/*
 * Exposes an authorized recipe search at api/vtrecipes/searchRecipes, with each action gated by a
 * named access permission. The POST action unpacks the JSON filter into a search text plus product
 * and oven name lists and hands them to _searchRecipes. It stores the list in returnObject, or an
 * error in returnMessage, and then calls CreateActionResult. _searchRecipes keeps a recipe when a
 * case-insensitive substring match hits any of four chosen properties.
 */
using GARDANIX.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using Newtonsoft.Json.Linq;


namespace GARDANIX.Web.Controllers.Taltatia
{
    [Authorize]
    [RoutePrefix("api/vtrecipes")]
    public class VTRecipesController : BaseApiController
    {
        #region Công thức        
        [HttpPost]
        [Route("searchRecipes")]
        [AccessPermission("SearchRecipes")]
        public IHttpActionResult SearchRecipes(JObject obj)
        {
            // When PrepareBeforeCallWebApi reports false, the response is built at once and the
            // filter is never read.
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();
            try
            {
                string searchText = "";
                // A missing searchText leaves the empty string, which IndexOf finds at position 0
                // in any value, so every recipe with a non-null searchable property matches.
                if (obj["filter"]["searchText"] != null)
                {
                    searchText = obj["filter"]["searchText"].ToString();
                }
                List<String> productNames = new List<string>();
                List<String> ovenNames = new List<String>();
                if (obj["filter"]["products"] != null)
                {
                    // Each selected product is an object whose "text" member supplies the name; a
                    // child without that member adds a null entry.
                    productNames.AddRange(obj["filter"]["products"].Children().Select(product=> (string) product["text"]));
                }
                if (obj["filter"]["ovenIDs"] != null)
                {
                    // Oven filters are read the same way, by their "text" member rather than by an
                    // ID field.
                    ovenNames.AddRange(obj["filter"]["ovenIDs"].Children().Select(ovenId => (string) ovenId["text"]));
                }
                List<RecipeModel> listRecipe = _searchRecipes(productNames, ovenNames, searchText);
                returnObject = listRecipe;
            }
            catch (Exception ex)
            {
                // Any exception becomes an error message tagged with this method, and
                // CreateActionResult still runs afterwards.
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }

            return CreateActionResult();
        }
        public List<RecipeModel> _searchRecipes(List<String> productNames, List<string> ovenNames, string searchText)
        {
            if (IS_GET_LOG) GARDANIXFileIO.Log.LogFile.WriteLog("HTTP Post: searchRecipes", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG); ;
            List<RecipeModel> listRecipe = null;
            if (productNames != null && productNames.Count == 0) productNames = null;
            if (ovenNames != null && ovenNames.Count == 0) ovenNames = null;
            try
            {
                // Reflection gathers every public property of RecipeModel, but only those named in
                // validCols are tested.
                System.Reflection.PropertyInfo[] allCols = typeof(GARDANIX.Web.Models.RecipeModel).GetProperties();
                String[] validCols = { "Product", "ProcessWindow", "OvenID", "LastModifiedString" };

                // For example, with searchText "bake" and Product "Bread BAKE", IndexOf returns 6,
                // so the recipe is kept.
                listRecipe =
                    listRecipe.Where(
                        x =>
                            allCols.Any(
                                p =>
                                    validCols.Contains(p.Name) && p.GetValue(x) != null &&
                                    p.GetValue(x).ToString().IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();


            }
            catch (GARDANIXDataStructure.GARDANIXException ex)
            {
                // On either failure the method returns null and records the error; a
                // GARDANIXException is reported without the method tag.
                listRecipe = null;
                returnMessage = CreateError(ex);
            }
            catch (Exception ex)
            {
                listRecipe = null;
                returnMessage = CreateError(ex, MethodBase.GetCurrentMethod());
            }
            return listRecipe;
        }
        [HttpPut]
        [Route("")]
        [AccessPermission("UpdateRecipe")]
        public IHttpActionResult UpdateRecipe()
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();
            return Ok("Not implement");

        }
        [HttpPost]
        [Route("")]
        [AccessPermission("AddRecipe")]
        public IHttpActionResult AddRecipe()
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();
            return Ok("Not implement");
        }
        [HttpDelete]
        [Route("")]
        [AccessPermission("DeleteRecipe")]
        public IHttpActionResult DeleteRecipe()
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();
            return Ok("Not implement");
        }

        #endregion
    }
}
