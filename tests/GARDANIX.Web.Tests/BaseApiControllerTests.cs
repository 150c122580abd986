/*
 * Tests CreateError of BaseApiController through a subclass that exposes it. A known error code
 * comes back with its message. An unexpected exception's own text is kept out of both the code and
 * the message of the JSON error.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using GARDANIX.Web.Controllers.Taltatia;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class BaseApiControllerTests
    {
        /// <summary>Opens the protected members that every action uses.</summary>
        private class ProbeController : BaseApiController
        {
            public string Error(string errorCode) { return CreateError(errorCode); }
            /// <summary>
            /// MethodBase.GetCurrentMethod passes this Error method as the place where the
            /// exception was caught.
            /// </summary>
            public string Error(Exception ex) { return CreateError(ex, MethodBase.GetCurrentMethod()); }
        }

        [Fact]
        public void CreateErrorGivesTheMessageOfTheCode()
        {
            var controller = new ProbeController();
            var known = JObject.Parse(controller.Error(GARDANIXErrorManager.SearchFilterError.DUPLICATE_FILTER_NAME));
            Assert.Equal("A search filter with this name already exists.", (string)known["errorMessage"]);

            // The exception text must not reach the reply.
            var unexpected = JObject.Parse(controller.Error(new InvalidOperationException("disk on fire")));
            Assert.NotEqual("disk on fire", (string)unexpected["errorCode"]);
            Assert.DoesNotContain("disk on fire", (string)unexpected["errorMessage"]);
        }
    }
}
