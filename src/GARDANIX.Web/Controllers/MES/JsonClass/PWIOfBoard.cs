/*
 * JSON payload shapes nested in MES responses. PWIOfBoard copies a database PWI row and turns its
 * stored entry time into a formatted string. SetPointValue and StatisticValue are plain value
 * holders used inside recipe and production data.
 */
using GARDANIX.Web.Utility;
using GARDANIXDataStructure.RestAPI;
using GARDANIXUtility;
using Newtonsoft.Json;

namespace GARDANIX.Web.Controllers.MES.JsonClass
{
    /// <summary>
    /// PWI of the passed board
    /// </summary>
    public class PWIOfBoard
    {
        [JsonProperty("product")]
        public string Product { get; set; }

        [JsonProperty("ovenId")]
        public string OvenID { get; set; }

        [JsonProperty("timeBoardEnteredOven")]
        public string TimeBoardEnteredOven { get; set; }

        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        [JsonProperty("pwi")]
        public float PWI { get; set; }

        /// <summary>
        /// The database row stores the oven entry time as seconds. SecondToDate turns it into a
        /// date, and the shared DATETIME_FORMAT makes it match the envelope timestamps.
        /// </summary>
        public PWIOfBoard(GARDANIXDataStructure.RestAPI.PWIOfBoard dbPWIOfBoard)
        {
            Product = dbPWIOfBoard.Product;
            OvenID = dbPWIOfBoard.OvenID;
            Barcode = dbPWIOfBoard.Barcode;
            PWI = dbPWIOfBoard.PWI;

            TimeBoardEnteredOven = DBUtility.SecondToDate(dbPWIOfBoard.TimeBoardEnteredOven).ToString(MESBaseApiController.DATETIME_FORMAT);
        }
    }

    /// <summary>
    /// One zone's top and bottom temperature setpoint.
    /// </summary>
    public class SetPointValue
    {
        [JsonProperty("top")]
        public float Top { get; set; }

        [JsonProperty("bottom")]
        public float Bottom { get; set; }
    }
    
    /// <summary>
    /// One checked spec entry for a thermocouple, holding its predicted statistic and its PWI.
    /// </summary>
    public class StatisticValue
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public float Value { get; set; }

        [JsonProperty("pwi")]
        public float PWI { get; set; }
    }
}
