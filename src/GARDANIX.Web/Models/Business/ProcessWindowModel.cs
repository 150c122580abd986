/*
 * Loads a process window's structure by name, copies an edited JSON process-window spec into a
 * spec object, and converts process-window JSON between unit systems. A database manager is
 * created in the constructor, used for structure lookups and released in Dispose. Unit conversion
 * needs a user setting for its language. If the caller passes none, the conversion uses the one
 * cached by InitUserSetting, so InitUserSetting should run first for the user's language to apply.
 * Exceptions other than GARDANIXException are wrapped in GARDANIXException, so callers handle a
 * single exception type.
 */
using System;
using System.Collections.Generic;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXDataStructure.PWISetting;
using GARDANIXUtility;
using GARDANIXFileIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GARDANIX.Web.Models.DataClasses;
using GARDANIX.Web.Models.Taltatia;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Utility;
using GARDANIXPredictionCrossPlatform;

namespace GARDANIX.Web.Models.Business
{
    public class ProcessWindowModel : IDisposable
    {
        /// <summary>
        /// Parsed JSON of the user's stored setting, or null until InitUserSetting runs or when the
        /// user has no stored setting data. It is read only as the fallback in
        /// _ConvertProcessWindow.
        /// </summary>
        private JObject userSettingData;
        #region PrivateVariables

        readonly GARDANIXProcessWindowManagers _dbGARDANIXProcessWindowManager;

        #endregion

        #region Public Function

        public ProcessWindowModel()
        {
            try
            {
                // A GARDANIXException is rethrown unchanged. Any other failure while creating the
                // manager is wrapped, so construction only ever fails with GARDANIXException.
                _dbGARDANIXProcessWindowManager = new GARDANIXProcessWindowManagers();
            }
            catch (GARDANIXException)
            {

                throw;
            }
            catch (Exception ex)
            {

                throw new GARDANIXException(ex);
            }
        }

        public void InitUserSetting(string userName)
        {
            using (UserSettingManager userSetting = new UserSettingManager(GardanixContext.GetLoginDBConnectionString()))
            {
                var userSettingObj = userSetting.GetUserSetting(userName);
                // Cleared before lookup so a repeat call for a user with no stored setting does
                // not keep the previous user's parsed data.
                userSettingData = null;
                if (userSettingObj != null && !string.IsNullOrEmpty(userSettingObj.settingData))
                {
                    userSettingData = JObject.Parse(userSettingObj.settingData);
                }
            }
        }

        public ProcessWindowSpecInterface GetProcessWindowSystemStructure(string processName)
        {
            // The manager fills this new spec through a ref parameter and may replace the
            // reference, so the returned object is whatever the manager leaves in
            // processWindowSpec.
            ProcessWindowSpecInterface processWindowSpec = new CPFProcessWindowSpec();
            try
            {
                _dbGARDANIXProcessWindowManager.GetProcessWindowSystemStructure(ref processWindowSpec, processName);
            }
            catch (GARDANIXException)
            {

                throw;
            }
            catch (Exception ex)
            {

                throw new GARDANIXException(ex);
            }

            return processWindowSpec;
        }

        public bool PutProcessWindowSpecToProfileFromJSON(ref ProcessWindowSpecInterface processWindowSpec, JSONCore.JSONProcessWindowSpec jsonProcessWindowSpec)
        {
            // Nothing is copied unless the JSON's section count and product TC count both equal
            // the target's. For example, 3 sections by 4 TCs against a target of 3 by 5 returns
            // false and leaves the target untouched.
            int numberOfSections = jsonProcessWindowSpec.processSpecTCForSections.Count;
            int numberOfTCs = jsonProcessWindowSpec.numberOfProductTCs;
            bool result = false;
        
            if (numberOfSections == processWindowSpec.processSpecTCForSections.Count && numberOfTCs == processWindowSpec.numberOfProductTCs)
            {
                processWindowSpec.baseOvenRecipe = jsonProcessWindowSpec.baseOvenRecipe;
                processWindowSpec.beltOrRail = jsonProcessWindowSpec.beltOrRail;
                processWindowSpec.distanceToCalculateExitTemperature = jsonProcessWindowSpec.distanceToCalculateExitTemperature;
                processWindowSpec.numberOfProcessSpecInputValues = jsonProcessWindowSpec.numberOfProcessSpecInputValues;
                processWindowSpec.processSpecDescription = jsonProcessWindowSpec.processSpecDescription;
                processWindowSpec.processSpecName = jsonProcessWindowSpec.processSpecName;
                processWindowSpec.pwNameIsUsedForEachTC = jsonProcessWindowSpec.pwNameIsUsedForEachTC;
                processWindowSpec.sameSpecForAllTCs = jsonProcessWindowSpec.sameSpecForAllTCs;
                processWindowSpec.solderPasteSpecName = jsonProcessWindowSpec.solderPasteSpecName;
                processWindowSpec.thermalProcessType = jsonProcessWindowSpec.thermalProcessType;

                // The header fields above are already overwritten at this point. Per-TC data is
                // copied, and true returned, only for a CPFProcessWindowSpec; any other
                // implementation returns false.
                if (processWindowSpec is CPFProcessWindowSpec)
                {
                    for (int i = 0; i < numberOfSections; i++)
                    {
                        for (int j = 0; j < numberOfTCs; j++)
                        {
                            CPFProcessSpecTC processSpecTC = (CPFProcessSpecTC)processWindowSpec.processSpecTCForSections[i][j];
                            JSONCore.JSONProcessSpecTC jsonProcessSpecTC = jsonProcessWindowSpec.processSpecTCForSections[i][j];

                            processSpecTC.checkedFlag = jsonProcessSpecTC.checkedFlag;
                            processSpecTC.label = jsonProcessSpecTC.label;

                            // All existing entries are removed before the JSON entries are added,
                            // so each TC ends with exactly the JSON's entry list rather than a
                            // merge of old and new.
                            var specArr = processSpecTC.GetProcessSpecEntryArray();
                            foreach (var t in specArr)
                            {
                                processSpecTC.Remove_A_Spec_Entry(t.specType, t.specTypeIndex);
                            }

                            foreach (JSONCore.JSONProcessSpecEntry t in jsonProcessSpecTC.processSpecEntrys)
                            {
                                // The entry created for the JSON's type and index is then filled
                                // field by field, including every statistic key/value pair from
                                // the JSON table.
                                ProcessSpecEntryInterface processEntry = processSpecTC.Add_A_Spec_Entry(t.specType, t.specTypeIndex);
                                processEntry.checkedFlag = t.checkedFlag;
            
                                processEntry.originalPWIValue = t.originalPWIValue;
                                processEntry.originalStatisticValue = t.originalStatisticValue;
                                processEntry.predictedPWIValue = t.predictedPWIValue;
                                processEntry.predictedStatisticValue = t.predictedStatisticValue;
                                processEntry.showPWI = t.showPWI;

                                foreach (JSONCore.JSONProcessSpecEntry.MyKeyValuePair kvp in t.statisticInformationTable)
                                {
                                    processEntry.SetStatisticInfo(kvp.Key, kvp.value);
                                }
                            }
                        }
                    }
                    result = true;
                }

            }

            return result;
        }

        public void ConvertProcessWindowToStandardUnit(JObject processWindow, bool bIsRPIProfile, JObject userSetting = null)
        {
            // Passes false as the conversion flag; ConvertProcessWindowUnit passes true. The flag
            // becomes converter.IsConvertFrom, which sets the direction of the conversion.
            _ConvertProcessWindow(processWindow, bIsRPIProfile, userSetting, false);
        }

        public void ConvertProcessWindowUnit(JObject processWindow, bool bIsRPIProfile, JObject userSetting = null)
        {
            _ConvertProcessWindow(processWindow, bIsRPIProfile, userSetting, true);
        }

        private void _ConvertProcessWindow(JObject processWindow, bool bIsRPIProfile, JObject userSetting, bool isFromStandard)
        {
            if (userSetting == null)
            {
                // An explicit setting takes priority over the cached one. If neither exists, or
                // the setting has no "system" section, language stays null when the converter is
                // built.
                userSetting = userSettingData;
            }

            string language = null;
            if (userSetting != null && userSetting["system"] != null)
            {
                language = (string)userSetting["system"]["language"];
            }

            using(GARDANIXUnitConvertor converter = new GARDANIXUnitConvertor(language))
            {
                // Unit settings are loaded before the direction flag is set and the conversion
                // runs. The processWindow JObject is modified in place rather than returned.
                converter.GetUnitSetting();
                converter.IsConvertFrom = isFromStandard;
                converter.ConvertProcessWindowUnit(processWindow, bIsRPIProfile);
            }
        }

        
        public List<SimpleSpecWithName> GetAvailableSpecList(string userName)
        {
            using (var profileModel = new ProfileModel())
            {
                // The language comes from the named user's stored setting through ProfileModel,
                // not from this instance's cached setting. Both the ProfileModel and the converter
                // are disposed before the list is returned.
                String language = profileModel.GetUserLanguageByUserName(userName);
                using (var converter = new GARDANIXUnitConvertor(language))
                {
                    return new ProcessSpecInVPMapping().GetAvailableSpecList(converter);
                }
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _dbGARDANIXProcessWindowManager.Dispose();
            // After the manager is released, a full garbage collection is forced on every Dispose.
            GC.Collect();
        }

        #endregion
    }
}
