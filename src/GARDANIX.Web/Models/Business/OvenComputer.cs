/*
 * Data holder pairing an oven name with a computer's ID and name and a UTC issue time.
 */
using System;

namespace GARDANIX.Web.Models.Business
{
    public class OvenComputer
    {
        public string OvenName { get; set; }
        public string ComputerID { get; set; }
        public string ComputerName { get; set; }
        public DateTime IssuedUtc { get; set; }
    }
}
