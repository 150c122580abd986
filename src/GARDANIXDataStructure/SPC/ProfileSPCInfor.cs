/*
 * Holds, as settable properties keyed by the stored profile's Guid, the MainProfileInterface
 * values of matching names: process window, MVP flag, process type, highest PWI and TC counts.
 */
using System;

namespace GARDANIXDataStructure.SPC
{
    /// <summary>What the SPC chartable check needs of a stored profile.</summary>
    public class ProfileSPCInfor
    {
        public Guid ProfileID { get; set; }
        public ProcessWindowSpecInterface ProcessWindow { get; set; }
        public bool MVPEnable { get; set; }
        public int ThermalProcessType { get; set; }
        public float HighestPWI { get; set; }
        public int NumberOfProductTCs { get; set; }
        public int[] TCValid { get; set; }
        public int[] TCUsed { get; set; }
    }
}
