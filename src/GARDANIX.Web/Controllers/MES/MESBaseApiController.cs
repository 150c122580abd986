/*
 * Base class for the MES request endpoints. Each subclass sets MessageName in its constructor and
 * puts its result in returnObject, or an error in returnMessage. Its CreateResult override then
 * builds a typed message and calls this CreateResult, which stamps the name and marks success when
 * a result exists. enTextDictionary is static and shared by all controllers, and it is filled only
 * when LoadMessageTextDictionary is called.
 */
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Models.Business;
using GARDANIXDataStructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web.Http;

namespace GARDANIX.Web.Controllers.MES
{
    public class MESBaseApiController : BaseApiController
    {
        /// <summary>
        /// Expects digits only for the date and time, down to milliseconds, followed by an offset
        /// with a colon such as +02:00.
        /// </summary>
        public const string DATETIME_FORMAT = "yyyyMMddHHmmssfffzzz";

        public const string Status_Fail = "Fail";
        public const string Status_Success = "Success";

        public static Dictionary<string, string> enTextDictionary;

        public static void LoadMessageTextDictionary()
        {
            // Reads Translations/lang-en-US.json from the application base directory, so a missing
            // file or JSON that is not a flat string-to-string map throws here.
            enTextDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Translations/lang-en-US.json")));
        }

        protected string MessageName { get; set; }
        protected Message message { get; set; }

        /// <summary>
        /// Subclasses must assign message before calling this; otherwise it returns null.
        /// </summary>
        protected virtual Message CreateResult()
        {
            if (message != null)
            {
                message.Envelope.MsgName = MessageName;

                // With no returnObject the status is left at whatever the message body holds by
                // default.
                if (returnObject != null)
                {
                    message.MsgBody.Status = Status_Success;
                }
            }

            return message;
        }

        protected DateTime ConvertStringToDateTime(string dateTimeString)
        {
            // ParseExact throws FormatException when the text does not match the format exactly. A
            // local time of 10:00 with offset +02:00 comes back as 08:00 UTC.
            return DateTime.ParseExact(dateTimeString, DATETIME_FORMAT, CultureInfo.InvariantCulture).ToUniversalTime();
        }
    }
}
