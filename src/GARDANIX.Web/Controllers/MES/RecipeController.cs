/*
 * Returns one oven's recipe to MES. The recipe is read asynchronously through the profile model
 * and wrapped in a MESRecipe. CreateResult places it in a RecipeMessage, and the base marks it
 * successful.
 */
using GARDANIX.Web.Controllers.MES.JsonClass;
using GARDANIX.Web.Models.Business;
using KICARMViewerDll.LiveOvenManager;
using GARDANIXDataStructure;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Web.Http;

namespace GARDANIX.Web.Controllers.MES
{
    [AllowAnonymous]
    [Route("api/Recipe")]
    public class RecipeController : MESBaseApiController
    {
        public RecipeController()
        {
            MessageName = "CALRELOR.ReflowInspection.SendRecipe";
        }

        public async Task<Message> Get(string ovenID)
        {
            try
            {
                using (ProfileSupportMESModel profileModel = new ProfileSupportMESModel())
                {
                    // The model is disposed only after this await completes, when the using block
                    // ends.
                    GARDANIXDataStructure.RestAPI.Recipe recipe = await profileModel.GetRecipe(ovenID);
                    
                    // Set without a null check, unlike the other controllers, so any recipe
                    // returned without an exception, even a null one passed to MESRecipe, yields a
                    // non-null returnObject and a Success status.
                    returnObject = new MESRecipe(recipe);
                }
            }
            catch (GARDANIXException gardanixEx)
            {
                returnMessage = CreateError(gardanixEx);
            }
            catch (Exception Ex)
            {
                returnMessage = CreateError(Ex, System.Reflection.MethodBase.GetCurrentMethod());
            }

            return CreateResult();
        }

        /// <summary>
        /// The cast throws InvalidCastException if returnObject holds anything other than a
        /// MESRecipe or null.
        /// </summary>
        protected override Message CreateResult()
        {
            message = new RecipeMessage();
            ((RecipeMsgBody)message.MsgBody).Recipe = (MESRecipe)returnObject;

            return base.CreateResult();
        }
    }

    public class RecipeMessage : Message
    {
        public RecipeMessage()
        {
            MsgBody = new RecipeMsgBody();
        }
    }

    public class RecipeMsgBody : MsgBody
    {
        [JsonProperty("recipe")]
        public MESRecipe Recipe { get; set; }

        public RecipeMsgBody()
        {
            Recipe = null;
        }
    }
}
