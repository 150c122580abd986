/*
 * Lists the spec kinds, each position being its integer code. Entries store specType as an int,
 * and the solder-paste file names its columns by these member names, so renaming a member breaks
 * those files, and inserting or reordering members shifts every later code.
 */
namespace GARDANIXDataBusiness.Common
{
    /// <summary>
    /// The statistic a process-spec entry measures (ProcessSpecEntryInterface.specType): the profile (PS)
    /// specs first, then the RPI (virtual profile) specs.
    /// </summary>
    public enum eSpecType
    {
        /// <summary>
        /// ePeakTemperature is 0 and each member after it adds one, e.g. eMTP is 7.
        /// </summary>
        ePeakTemperature,
        eEntranceTemperature,
        eMaxExitTempInGivenRange,
        eSolderWaveTemperature,
        eTargetTvsTTime,
        eTargetTvsTTime2,
        eFatTemperature,
        eMTP,
        eMaxTemperature,
        eSlopeBetweenTemperature1AndTemperature2,
        eMaxRisingSlope,
        eMaxFallingSlope,
        eSlopeRampUp,
        eSlopeRampDown,
        eRampAnyTwoTimes,
        eTimeToPreHeatTemp,
        eSoakTime,
        ePreheatTime,
        eTimeBetweenFalling34,
        eTimeTemperature1AndTemperature2,
        eTimeBetweenTemperature1AndTemperature2,
        eTotalReflowTime,
        eTotalTimeAbove1PlusFallingTime23,
        eTimeWithinPeakTemperature,
        eTargetDeltaPreheatAndWave,
        MaximumPeakTemperature,
        MaximumHeatingRate,
        PackageTemperature,
        Gradient,
        Temperature,
        GradientOfZones,
        AreaOfPreheat,
        DeltaTOfZones,
        MinimumCoolingRate,
        MinimumFanSpeed,
        MaximumFanSpeed,
        TimeAbove,
        TotalTimePreHeatZoneFanSpeedViolation,
        PeakSoakViolation,
        TSoakAboveSlopeViolation,
        TSoakBelowSlopeViolation,
        TLSlopeViolation,
        BelowLiquidusSlopeViolation,
        WeldabilityTimeViolation,
        TotalTimePreHTCSlopeViolation,
        CoolingSlopeViolation,
        /// <summary>
        /// OtherViolation is the last member, at 46; a member added after it takes 47 and leaves
        /// the earlier codes unchanged.
        /// </summary>
        OtherViolation
    }
}
