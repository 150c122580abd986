/*
 * Holds process-wide state shared by all requests. OvenComputerList is set up before
 * GardanixDongleModel, which is given that same list, so the field order matters.
 * GlobalMeasureUnits and MyGlobalSettingData stay null until other code assigns them.
 */
using System.Collections.Generic;
using GARDANIX.Web.Models.Business;

namespace GARDANIX.Web.Utility
{
    /// <summary>Process-wide objects, built when the type loads, before any controller copies them.</summary>
    public static class MyStatic
    {
        public static List<OvenComputer> OvenComputerList = new List<OvenComputer>();
        public static DongleModel GardanixDongleModel = new DongleModel(OvenComputerList);
        public static MeasureUnit GlobalMeasureUnits { get; set; }
        public static ConfigModel.GlobalSettingData MyGlobalSettingData { get; set; }
        public static KICARMViewerDll.LiveOvenManager.LiveOvenManager MyLiveOvenManager = new KICARMViewerDll.LiveOvenManager.LiveOvenManager();
    }
}
