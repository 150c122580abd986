/*
 * Envelope structure shared by all MES messages: an interface type, an envelope and a body. The
 * envelope is stamped with a version and the current local time when it is constructed. The body
 * starts as a failure status, so any response whose Status is never overwritten reports failure.
 * Endpoint messages derive from Message and MsgBody to attach their own payload.
 */
using GARDANIX.Web.Controllers.MES.JsonClass;
using Newtonsoft.Json;

namespace GARDANIX.Web.Controllers.MES
{
    [JsonObject("message")]
    public class Message
    {
        [JsonProperty(PropertyName = "intType")]
        public string IntType { get; set; }

        [JsonProperty(PropertyName = "msgEnvelope")]
        public MsgEnvelope Envelope { get; set; }

        [JsonProperty("msgBody")]
        public MsgBody MsgBody { get; set; }

        /// <summary>
        /// Marks every message as an "Event" and creates the envelope. MsgBody stays null here;
        /// derived message types assign their own body.
        /// </summary>
        public Message()
        {
            IntType = "Event";
            Envelope = new MsgEnvelope();
        }
    }

    [JsonObject("msgEnvelope")]
    public class MsgEnvelope
    {
        const string VERSION = "V1.0";

        [JsonProperty(PropertyName = "msgName")]
        public string MsgName { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "dateTime")]
        public string DateTime { get; set; }

        [JsonProperty(PropertyName = "lineName")]
        public string LineName { get; set; }

        [JsonProperty(PropertyName = "lineID")]
        public string LineID { get; set; }

        [JsonProperty(PropertyName = "machineName")]
        public string MachineName { get; set; }

        [JsonProperty(PropertyName = "machineID")]
        public string MachineID { get; set; }

        [JsonProperty(PropertyName = "machineHostName")]
        public string MachineHostName { get; set; }

        [JsonProperty("msgUniqueID")]
        public string MsgUniqueID { get; set; }

        [JsonProperty(PropertyName = "msgAckReq")]
        public bool MsgAckReq { get; set; }

        public MsgEnvelope()
        {
            CreateEnvelope();
        }

        /// <summary>
        /// Public so an envelope can be stamped again. It resets only the version, the timestamp
        /// and the ack flag; names, IDs and MsgUniqueID are left as they are.
        /// </summary>
        public void CreateEnvelope()
        {
            Version = VERSION;
            DateTime = CreateDateTime(System.DateTime.Now);
            MsgAckReq = false;
        }

        /// <summary>
        /// The shared DATETIME_FORMAT gives envelope timestamps the same layout as the other date
        /// strings in MES payloads.
        /// </summary>
        private string CreateDateTime(System.DateTime time)
        {
            //Datetime should be 'Year + Month + Day + Hour + Minute + Second + Millisecond + Time zone offset'. 
            return time.ToString(MESBaseApiController.DATETIME_FORMAT);
        }
    }

    [JsonObject("msgBody")]
    public class MsgBody
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Status_Fail is the default, so a body counts as a failure unless something sets Status
        /// later.
        /// </summary>
        public MsgBody()
        {
            Status = MESBaseApiController.Status_Fail;
        }
    }
}
