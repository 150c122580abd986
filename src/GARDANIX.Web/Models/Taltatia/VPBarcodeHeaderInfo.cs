/*
 * Holds vpName, the product name, the barcode text, the start time and a float PWI for one barcode
 * entry.
 */
using GARDANIXDataStructure;
using GARDANIX.Web.Models;
using System;
namespace GARDANIX.Web.Models.Taltatia
{
    public class VPBarcodeHeaderInfo
    {
        public string vpName { get; set; }
        public string productName { get; set; }
        public string barcodeString { get; set; }
        public DateTime startTime { get; set; }
        public float pwi { get; set; }
        public VPBarcodeHeaderInfo()
        {
        }

    }
}
