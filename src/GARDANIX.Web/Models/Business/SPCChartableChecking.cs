/*
 * Decides whether a set of profiles can be drawn together on one SPC chart. SPCChartableChecking
 * first checks the profile count and product list, and after Init it feeds each profile together
 * with a root profile to an SPCChartableCondition. That condition compares each profile with the
 * root (thermocouple count, process window spec, statistics that are switched on, baseline mode,
 * thermal process type, wave specs and PWI) and keeps only flags, which stay set once a mismatch
 * has been seen. IsChartable then reads the flags in a fixed order. Each comparison method has two
 * overloads with the same logic, one for MainProfileInterface and one for ProfileSPCInfor.
 */
using GARDANIX.Web.Utility;
using GARDANIXDataStructure;
using System.Collections.Generic;
using System.Web;

namespace GARDANIX.Web.Models.Business
{    
    /// <summary>
    /// SPC chartable conditions
    /// </summary>
    public class SPCChartableCondition
    {
        #region IsChartable criteria

        public bool IsAllPXAreSameTC { get; set; }
        public bool IsAllSameSpec { get; set; }
        public bool IsAllPWNameAreSame { get; set; }
        public bool IsAllSameStatistic { get; set; }
        public bool IsMixedBaseline { get; set; }
        public bool IsMixedThermalProcessType { get; set; }
        public bool IsSameWaveSpecs { get; set; }
        public bool IsSelectedBadProfile { get; set; }

        public string StatisticInfo { get; set; }
        public string Message { get; set; }
        public bool IsMessageBoxOn { get; set; }
        
        #endregion

        /// <summary>
        /// Starts in the all-compatible state: the "same" flags are true and the "mixed" or "bad"
        /// flags are false, so a profile only ever pushes a flag toward not chartable.
        /// IsMessageBoxOn is left false until IsChartable runs.
        /// </summary>
        public SPCChartableCondition()
        {
            this.IsAllPXAreSameTC = true;
            this.IsAllSameSpec = true;
            this.IsAllPWNameAreSame = true;
            this.IsAllSameStatistic = true;
            this.IsMixedBaseline = false;
            this.IsMixedThermalProcessType = false;
            this.IsSameWaveSpecs = true;
            this.IsSelectedBadProfile = false;

            this.StatisticInfo = "";
            this.Message = "";
        }

        /// <summary>
        /// Called once per profile against the same root. No flag is ever set back, so after
        /// several calls each flag holds the result for all of them, and the spec text from every
        /// call is added to StatisticInfo.
        /// </summary>
        public void CompareEachProfiles(MainProfileInterface rootMainProfile, MainProfileInterface mainProfile)
        {
            // Works on a local copy passed by ref into CheckStatistic and writes it back at the
            // end, so the text from both the zone check and the wave check is kept.
            string csInfo = this.StatisticInfo;

            int rootNumberOfUsedTCs = MainProfileUtility.GetValidTCsCount(rootMainProfile);
            int profileNumberOfUsedTCs = MainProfileUtility.GetValidTCsCount(mainProfile); 
            if (rootNumberOfUsedTCs != profileNumberOfUsedTCs) {
                IsAllPXAreSameTC = false;
            }

            if (rootMainProfile.processWindowSpecs.sameSpecForAllTCs != mainProfile.processWindowSpecs.sameSpecForAllTCs){
                IsAllSameSpec = false;
            }

            if (rootMainProfile.processWindowSpecs.processSpecName != mainProfile.processWindowSpecs.processSpecName) {
                IsAllPWNameAreSame = false;
            }

            // Compares which statistics are switched on in the zones section; CheckStatistic also
            // adds the profile's enabled specs to the info text.
            if (!CheckStatistic(rootMainProfile, mainProfile, (int)SectionType.ZONES, ref csInfo))	{
                IsAllSameStatistic = false;
            }

            // Set when exactly one of the two profiles has mvpEnable, so the baseline and
            // non-baseline modes would be mixed.
            if ((rootMainProfile.mvpEnable == false && mainProfile.mvpEnable == true)
                || (rootMainProfile.mvpEnable == true && mainProfile.mvpEnable == false)) {
                IsMixedBaseline = true;
            }

            if (rootMainProfile.thermalProcessType != mainProfile.thermalProcessType) {
                IsMixedThermalProcessType = true;
            }

            // The wave spec comparison, on section index 1, runs only when the compared profile is
            // wave thermal; CheckStatistic is not called at all for other profiles, which keeps
            // their text out of StatisticInfo.
            if (MainProfileUtility.IsWaveThermal(mainProfile) && !CheckStatistic(rootMainProfile, mainProfile, 1, ref csInfo))
            {
                IsSameWaveSpecs = false;
            }

            // A highestPWI of -1 marks the selection as holding a bad profile.
            if (mainProfile.highestPWI == -1)
            {
                IsSelectedBadProfile = true;
            }

            StatisticInfo = csInfo;
        }

        /// <summary>
        /// Same comparisons as the overload above, read from the ProfileSPCInfor property names.
        /// </summary>
        public void CompareEachProfiles(
            GARDANIXDataStructure.SPC.ProfileSPCInfor rootMainProfile, 
            GARDANIXDataStructure.SPC.ProfileSPCInfor mainProfile)
        {
            string csInfo = this.StatisticInfo;

            int rootNumberOfUsedTCs = MainProfileUtility.GetValidTCsCount(rootMainProfile);
            int profileNumberOfUsedTCs = MainProfileUtility.GetValidTCsCount(mainProfile);
            if (rootNumberOfUsedTCs != profileNumberOfUsedTCs)
            {
                IsAllPXAreSameTC = false;
            }

            if (rootMainProfile.ProcessWindow.sameSpecForAllTCs != mainProfile.ProcessWindow.sameSpecForAllTCs)
            {
                IsAllSameSpec = false;
            }

            if (rootMainProfile.ProcessWindow.processSpecName != mainProfile.ProcessWindow.processSpecName)
            {
                IsAllPWNameAreSame = false;
            }

            if (!CheckStatistic(rootMainProfile, mainProfile, (int)SectionType.ZONES, ref csInfo))
            {
                IsAllSameStatistic = false;
            }

            if ((rootMainProfile.MVPEnable == false && mainProfile.MVPEnable == true)
                || (rootMainProfile.MVPEnable == true && mainProfile.MVPEnable == false))
            {
                IsMixedBaseline = true;
            }

            if (rootMainProfile.ThermalProcessType != mainProfile.ThermalProcessType)
            {
                IsMixedThermalProcessType = true;
            }

            if (MainProfileUtility.IsWaveThermal(mainProfile) && !CheckStatistic(rootMainProfile, mainProfile, 1, ref csInfo))
            {
                IsSameWaveSpecs = false;
            }

            if (mainProfile.HighestPWI == -1)
            {
                IsSelectedBadProfile = true;
            }

            StatisticInfo = csInfo;
        }

        /// <summary>
        /// Checks the flags in a fixed order and returns at the first failure. IsMessageBoxOn is
        /// set true for every failure except mixed baseline and bad profile. For example, with
        /// IsAllSameSpec false and IsMixedBaseline true the spec check comes first, so the result
        /// is false and IsMessageBoxOn is true.
        /// </summary>
        public bool IsChartable()
        {
            // Reset on every call so a previous result does not carry over.
            IsMessageBoxOn = false;

            if (!IsAllPXAreSameTC) 
            {
                IsMessageBoxOn = true;

                return false;
            }

            if (!IsAllSameSpec) 
            {
                IsMessageBoxOn = true;

                return false;
            }

            if (!IsAllPWNameAreSame) 
            {
                IsMessageBoxOn = true;

                return false;
            }

            if(!IsAllSameStatistic)
            {
                IsMessageBoxOn = true;

                return false;
            }

            if (!IsSameWaveSpecs)
            {
                IsMessageBoxOn = true;

                return false;
            }

            if (IsMixedBaseline)
            {
                return false;
            }

            if (IsMixedThermalProcessType)
            {
                IsMessageBoxOn = true;

                return false;
            }

            if (IsSelectedBadProfile)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false if the enabled statistics of the two profiles differ in the given section,
        /// and adds "Spec_{type}_{index}, " for every spec enabled in the compared profile, then a
        /// CRLF. The spec count comes from section 0, TC 0 of the root, and each section is
        /// expected to have at least that many entries. A mismatch does not stop the loop, so the
        /// text is always fully built.
        /// </summary>
        private bool CheckStatistic(
            GARDANIXDataStructure.MainProfileInterface rootMainProfile, 
            GARDANIXDataStructure.MainProfileInterface mainProfile, int section, ref string csInfo)
        {
            bool isStatisticSame = true;

            GARDANIXDataStructure.ProcessWindowSpecInterface rootProcessWindowSpec = rootMainProfile.processWindowSpecs;
            GARDANIXDataStructure.ProcessWindowSpecInterface processWindowSpec = mainProfile.processWindowSpecs;

            // Section 0, TC 0 of the root sets how many spec entries are walked in any section.
            int sectionNumber = rootProcessWindowSpec.processSpecTCForSections[0][0].processSpecEntrys.Count;

            // With one spec shared by all TCs, only TC 0's entries are compared, and the branch
            // follows the root's setting, not the profile's.
            if (rootProcessWindowSpec.sameSpecForAllTCs)
            {
                for (int specIndex = 0; specIndex < sectionNumber; specIndex++)
                {
                    if (rootProcessWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex].checkedFlag != processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex].checkedFlag)
                    {
                        isStatisticSame = false;
                    }

                    if (processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex].checkedFlag)
                    {
                        string info = string.Format(
                            "Spec_{0}_{1}, ",
                            processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex].specType,
                            processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex].specTypeIndex);

                        csInfo += info;
                    }
                }

                csInfo += "\r\n";
            }
            else
            {
                // With specs per TC, each spec counts as enabled if any valid, used TC from the
                // start TC onward has it checked, and the two results are compared.
                int startTC = MainProfileUtility.GetRightStartTC(rootMainProfile);
                List<bool> rootValidStatistics = CheckToSeeStatisticValidInOtherTCs(rootMainProfile, section);
                List<bool> profileValidStatistics = CheckToSeeStatisticValidInOtherTCs(mainProfile, section);

                // tcIndex is not used inside this loop, so the compare and the append repeat once
                // per TC in range; with 3 TCs from startTC, each enabled spec's text is added
                // three times.
                for (int tcIndex = startTC; tcIndex < rootMainProfile.numberOfProductTCs; tcIndex++)
                {
                    for (int specIndex = 0; specIndex < sectionNumber; specIndex++)
                    {
                        bool validRootStatistic = rootValidStatistics[specIndex];
                        bool validProfileStatistic = profileValidStatistics[specIndex];

                        if (validRootStatistic != validProfileStatistic)
                        {
                            isStatisticSame = false;
                        }

                        if (validProfileStatistic)
                        {
                            // The label text always comes from TC 0's entry, whichever TC made the
                            // spec count as valid.
                            GARDANIXDataStructure.ProcessSpecEntryInterface specEntry = processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex];

                            string info = string.Format("Spec_{0}_{1}, ", specEntry.specType, specEntry.specTypeIndex);

                            csInfo += info;
                        }
                    }
                }

                csInfo += "\r\n";
            }

            return isStatisticSame;
        }


        /// <summary>
        /// Same logic as the MainProfileInterface overload, reading ProcessWindow and
        /// NumberOfProductTCs.
        /// </summary>
        private bool CheckStatistic(GARDANIXDataStructure.SPC.ProfileSPCInfor rootMainProfile,
            GARDANIXDataStructure.SPC.ProfileSPCInfor mainProfile, int section, ref string csInfo)
        {
            bool isStatisticSame = true;

            ProcessWindowSpecInterface rootProcessWindowSpec = rootMainProfile.ProcessWindow;
            ProcessWindowSpecInterface processWindowSpec = mainProfile.ProcessWindow;

            int sectionNumber = rootProcessWindowSpec.processSpecTCForSections[0][0].processSpecEntrys.Count;

            if (rootProcessWindowSpec.sameSpecForAllTCs)
            {
                for (int specIndex = 0; specIndex < sectionNumber; specIndex++)
                {
                    if (rootProcessWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex].checkedFlag
                        != processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex].checkedFlag)
                    {
                        isStatisticSame = false;
                    }

                    if (processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex].checkedFlag)
                    {
                        string info = string.Format(
                            "Spec_{0}_{1}, ",
                            processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex].specType,
                            processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex].specTypeIndex);

                        csInfo += info;
                    }
                }

                csInfo += "\r\n";
            }
            else
            {
                int startTC = MainProfileUtility.GetRightStartTC(rootMainProfile);
                List<bool> rootValidStatistics = CheckToSeeStatisticValidInOtherTCs(rootMainProfile, section);
                List<bool> profileValidStatistics = CheckToSeeStatisticValidInOtherTCs(mainProfile, section);

                for (int tcIndex = startTC; tcIndex < rootMainProfile.NumberOfProductTCs; tcIndex++)
                {
                    for (int specIndex = 0; specIndex < sectionNumber; specIndex++)
                    {
                        bool validRootStatistic = rootValidStatistics[specIndex];
                        bool validProfileStatistic = profileValidStatistics[specIndex];

                        if (validRootStatistic != validProfileStatistic)
                        {
                            isStatisticSame = false;
                        }

                        if (validProfileStatistic)
                        {
                            ProcessSpecEntryInterface specEntry = processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys[specIndex];

                            string info = string.Format("Spec_{0}_{1}, ", specEntry.specType, specEntry.specTypeIndex);

                            csInfo += info;
                        }
                    }
                }

                csInfo += "\r\n";
            }

            return isStatisticSame;
        }


        /// <summary>
        /// For each spec entry of the section, reports whether any TC from the start TC up to
        /// numberOfProductTCs - 1 is valid (nonzero), used (nonzero) and has that spec checked. The
        /// inner loop stops at the first such TC. If startTC is not below the TC count, every entry
        /// is false.
        /// </summary>
        private List<bool> CheckToSeeStatisticValidInOtherTCs(GARDANIXDataStructure.MainProfileInterface mainProfile, int section)
        {
            GARDANIXDataStructure.ProcessWindowSpecInterface processWindowSpec = mainProfile.processWindowSpecs;

            // Here the count comes from the section being checked, while CheckStatistic takes its
            // count from section 0; CheckStatistic indexes this list using its own count.
            int sectionNumber = processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys.Count;
            List<bool> validStatisticInOtherTCs = new List<bool>();

            int startTC = MainProfileUtility.GetRightStartTC(mainProfile);

            for (int specIndex = 0; specIndex < sectionNumber; specIndex++)
            {
                bool validStatistic = false;

                for (int tcIndex = startTC; tcIndex < mainProfile.numberOfProductTCs && !validStatistic; tcIndex++)
                {
                    validStatistic = mainProfile.tcValid[tcIndex] != 0 && mainProfile.tcUsed[tcIndex] != 0 
                        && processWindowSpec.processSpecTCForSections[section][tcIndex].processSpecEntrys[specIndex].checkedFlag;
                }

                validStatisticInOtherTCs.Add(validStatistic);
            }

            return validStatisticInOtherTCs;
        }

        /// <summary>
        /// Same logic for ProfileSPCInfor, using TCValid, TCUsed and NumberOfProductTCs.
        /// </summary>
        private List<bool> CheckToSeeStatisticValidInOtherTCs(
            GARDANIXDataStructure.SPC.ProfileSPCInfor mainProfile, int section)
        {
            GARDANIXDataStructure.ProcessWindowSpecInterface processWindowSpec = mainProfile.ProcessWindow;

            int sectionNumber = processWindowSpec.processSpecTCForSections[section][0].processSpecEntrys.Count;
            List<bool> validStatisticInOtherTCs = new List<bool>();

            int startTC = MainProfileUtility.GetRightStartTC(mainProfile);

            for (int specIndex = 0; specIndex < sectionNumber; specIndex++)
            {
                bool validStatistic = false;

                for (int tcIndex = startTC; tcIndex < mainProfile.NumberOfProductTCs && !validStatistic; tcIndex++)
                {
                    validStatistic = mainProfile.TCValid[tcIndex] != 0 && mainProfile.TCUsed[tcIndex] != 0 
                        && processWindowSpec.processSpecTCForSections[section][tcIndex].processSpecEntrys[specIndex].checkedFlag;
                }

                validStatisticInOtherTCs.Add(validStatistic);
            }

            return validStatisticInOtherTCs;
        }
    }

    /// <summary>
    /// Wraps an SPCChartableCondition that is only created by Init; before Init the per-profile
    /// checks do nothing and IsChartable returns false.
    /// </summary>
    public class SPCChartableChecking
    {
        #region Private member

        /// <summary>
        /// Together the two limits let 2 to 50 profiles be charted, both counts included.
        /// </summary>
        private const int MAX_NUMBER_OF_PROFILE_TO_SPC_CHARTABLE = 50;
        private const int MIN_NUMBER_OF_PROFILE_TO_SPC_CHARTABLE = 2;

        private SPCChartableCondition condition;

        #endregion

        /// <summary>
        /// Checks only the count and product list before any profile is loaded: 1 profile, 51
        /// profiles, a null list or a list with two products all give false, and 10 profiles of one
        /// product give true.
        /// </summary>
        public bool CheckIfChartableForAllProfiles(List<string> productList, int numberOfProfiles)
        {
            if (numberOfProfiles < MIN_NUMBER_OF_PROFILE_TO_SPC_CHARTABLE)
            {
                return false;
            }

            if (productList == null || productList.Count != 1)
            {
                return false;
            }

            if (numberOfProfiles > MAX_NUMBER_OF_PROFILE_TO_SPC_CHARTABLE)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces any earlier condition, clearing all flags and the collected text; call it
        /// before each new set of per-profile checks.
        /// </summary>
        public void Init()
        {
            this.condition = new SPCChartableCondition();
        }

        /// <summary>
        /// Does nothing without Init, so the profiles compared before Init leave no mark on the
        /// result.
        /// </summary>
        public void CheckIfChartableForEachProfiles(GARDANIXDataStructure.MainProfileInterface rootMainProfile, GARDANIXDataStructure.MainProfileInterface mainProfile)
        {
            if (this.condition != null)
            {
                this.condition.CompareEachProfiles(rootMainProfile, mainProfile);
            }
        }

        public void CheckIfChartableForEachProfiles(GARDANIXDataStructure.SPC.ProfileSPCInfor rootMainProfile, GARDANIXDataStructure.SPC.ProfileSPCInfor profileSPC)
        {
            if (this.condition != null)
            {
                this.condition.CompareEachProfiles(rootMainProfile, profileSPC);
            }
        }

        /// <summary>
        /// Null-safe: without Init the result is false, not an exception.
        /// </summary>
        public bool IsChartable()
        {
            return this.condition != null && this.condition.IsChartable();
        }

        /// <summary>
        /// Returns an empty string when Init has not been called.
        /// </summary>
        public string GetMessage()
        {
            if (condition != null)
            {
                return this.condition.Message;
            }

            return "";
        }
    }
}
