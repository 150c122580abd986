/*
 * Interfaces for a thermal profile and its process window. The window's processSpecTCForSections
 * holds ProcessSpecForTCInterface items per section, and each holds a list of
 * ProcessSpecEntryInterface statistics with named limits. statisticInformationTable,
 * processSpecEntrys and processSpecTCForSections have only getters, so callers change their
 * contents rather than replace them.
 */
using System.Collections.Generic;

namespace GARDANIXDataStructure
{
    /// <summary>One statistic of a process spec for one TC, with its limits in statisticInformationTable.</summary>
    public interface ProcessSpecEntryInterface
    {
        int specType { get; set; }
        int specTypeIndex { get; set; }
        string specEntryName { get; set; }
        string specShortEntryName { get; set; }
        bool showPWI { get; set; }
        bool checkedFlag { get; set; }
        float predictedStatisticValue { get; set; }
        float predictedPWIValue { get; set; }
        float originalStatisticValue { get; set; }
        float originalPWIValue { get; set; }
        /// <summary>
        /// This is a list of name/value pairs rather than a dictionary, so it keeps order and does
        /// not itself forbid a repeated name; SetStatisticInfo sets a value by name.
        /// </summary>
        List<KeyValuePair<string, float>> statisticInformationTable { get; }
        void SetStatisticInfo(string InfoName, float fValue);
    }

    /// <summary>The spec entries of one TC in one section of a process window.</summary>
    public interface ProcessSpecForTCInterface
    {
        int numberOfSpecEntry { get; set; }
        int theTCID { get; set; }
        string label { get; set; }
        bool checkedFlag { get; set; }
        List<ProcessSpecEntryInterface> processSpecEntrys { get; }
    }

    /// <summary>A process window: the specs of each TC, per section.</summary>
    public interface ProcessWindowSpecInterface
    {
        /// <summary>
        /// The outer index is a SectionType value, ZONES being 0.
        /// </summary>
        List<List<ProcessSpecForTCInterface>> processSpecTCForSections { get; }
        bool sameSpecForAllTCs { get; set; }
        string processSpecName { get; set; }
        string solderPasteSpecName { get; set; }
        string processSpecDescription { get; set; }
        bool beltOrRail { get; set; }
        float distanceToCalculateExitTemperature { get; set; }
        string baseOvenRecipe { get; set; }
        int thermalProcessType { get; set; }
        int numberOfProcessSpecInputValues { get; set; }
        int numberOfProductTCs { get; set; }
        int numberOfSections { get; set; }
        string[] pwNameIsUsedForEachTC { get; set; }
        ProcessSpecForTCInterface GetProcessSpecForTC(int nSection, int nTC);
    }

    /// <summary>A thermal profile: its identity, its TCs, its process window and its prediction settings.</summary>
    public interface MainProfileInterface
    {
        bool prophetEnabled { get; }
        bool mvpEnable { get; }
        bool mvpBaselineEnable { get; }
        int vpCreationStatus { get; }
        float highestPWI { get; set; }
        float originalPWI { get; set; }
        float predictedPWI { get; set; }
        int atEndOfProfileUserSaidThatTCsWereNotProperlyAttached { get; }
        int[] tcUsed { get; set; }
        /// <summary>
        /// This is read-only while tcUsed is settable, so through this interface a caller can
        /// change which TCs are used but not which are valid.
        /// </summary>
        int[] tcValid { get; }
        int numberOfZone { get; }
        int numberOfProductTCs { get; }
        int thermalProcessType { get; }
        ProcessWindowSpecInterface processWindowSpecs { get; }
        string[] productTCLabels { get; }
        string productName { get; set; }
        string productNameXML { get; set; }
        string profileName { get; set; }
        string ovenName { get; set; }
        string computerID { get; set; }
        string profileDescription { get; }
        long profileStartTime { get; }
        /// <summary>
        /// This is an int here, while ProfileHeaderInfo.lastModified is a long, so copying it there
        /// widens without loss.
        /// </summary>
        int lastModified { get; set; }
        bool useCompensationFactorForBaseline { get; }
        bool useAlternateFormulaForCompensation { get; }
        float predictedConveyorSpeed { get; }
        /// <summary>
        /// These are get-only, yet the returned arrays can still have their elements written.
        /// </summary>
        float[] predictedZoneSetpointsTop { get; }
        float[] predictedZoneSetpointsBottom { get; }
        /// <summary>
        /// These share their names with the Nav* defaults of GARDANIXAutoPredictSetting, which sets
        /// the speed range to 10 through 80 and lets speed and setpoints vary.
        /// </summary>
        int autoPredictAlgorithmToUse { get; set; }
        bool autoPredictAllowConveyorSpeedToVary { get; set; }
        float autoPredictMinimumConveyorSpeed { get; set; }
        float autoPredictMaximumConveyorSpeed { get; set; }
        bool autoPredictAllowSetpointsToVary { get; set; }
        float autoPredictTargetPWI { get; set; }
    }
}
