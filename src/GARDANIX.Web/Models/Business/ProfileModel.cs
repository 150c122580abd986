/*
 * Loads stored profiles through a profile manager and runs auto-prediction, MVP calculation or
 * manual prediction on them. Each run's outcome is recorded in ErrorCode, ErrorMessage,
 * IsOkToDisplay and CanRunVP. Most calculation methods first call InitUserSetting and then
 * CleanError, so the cached user setting and the error properties describe only the most recent
 * call on the instance. Process-window edits are converted to standard units and copied through
 * ProcessWindowModel, validated against the profile's current spec, and then followed by a fresh
 * auto-prediction. Results are packaged for return with capped PWI values and converted units, and
 * a separate path checks whether a set of profiles can be charted together for SPC.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXPredictionCrossPlatform;
using System.Linq;
using System.IO;
using GARDANIX.Web.Models.JSONCore;
using GARDANIXUtility;
using System.Collections.Concurrent;
using GARDANIXDataStructure.UtilityMethod;
using GARDANIX.Web.Entities;
using GARDANIX.Web.DataLayer;
using GARDANIXDataStructure.PWISetting;
using GARDANIX.Web.Models.DataClasses;
using GARDANIXDataBusiness;
using System.Threading.Tasks;
using GARDANIX.Web.Utility;
using MigrationData.App_Start;
using GARDANIX.Web.Business;
using GARDANIX.Web.DataContext;
using GARDANIX.Web.Models.Taltatia;
using GARDANIX.Web.Models.Entities;
using Newtonsoft.Json.Linq;
using GARDANIXFileIO.INI;
using GARDANIXDataStructure.SPC;

namespace GARDANIX.Web.Models.Business
{
    public class ProfileModel: IDisposable
    {
        protected readonly GARDANIXProfileManagers dbGARDANIXProfileManager;
        /// <summary>
        /// Parsed user setting. After InitUserSetting it is never null, because missing data
        /// becomes an empty JObject; before that call it is null.
        /// </summary>
        JObject userSettingData;
        protected const String DEFAULT_ERROR_TEXT = "Unknown Error";

        public ProfileModel()
        {
            try
            {
                dbGARDANIXProfileManager = new GARDANIXProfileManagers();
                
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
            using (var userSetting = new ConfigModel(GardanixContext.GetLoginDBConnectionString()))
            {
                // Null or empty stored data yields an empty JObject, so later lookups of
                // "system"/"language" find nothing and the language resolves to null.
                if (string.IsNullOrEmpty(userSetting.GetUserSettingData(userName)))
                {
                   userSettingData = new JObject();
                }
                else
                {
                    userSettingData = JObject.Parse(userSetting.GetUserSettingData(userName));
                }
            }
        }

        #region Public Functions.

        /// <summary>
        /// Builds topProfile placeholder entries and lets the manager fill them by ref. It then
        /// walks the list from last to first, so the output is in reverse order. Entries whose
        /// profileID is still Guid.Empty are dropped. For example, with topProfile 5 and three
        /// filled entries A, B, C, the result is C, B, A.
        /// </summary>
        public List<DashBoardRecentProfile> GetTopProfile(int topProfile)
        {
            var profileToDisplay = new List<DashBoardRecentProfile>();//create new output list
            List<DashBoardRecentProfile> profiles = null;
            try
            {
                profiles = GetNewDashBoardRecentProfile(topProfile);
                dbGARDANIXProfileManager.GetTopProfileStructure(ref profiles);
                if (profiles != null)
                {
                    for (int i = profiles.Count - 1; i >= 0; i--)
                    {
                        MainProfileInterface managedPx = profiles[i].mainProfile;

                        if (profiles[i].profileID != Guid.Empty)
                        {
                            // No prediction parameters are passed here, so unlike the overload
                            // taking a user name, no user setting reaches AutoPrediction.
                            VTCalculation.AutoPrediction(managedPx, false, true, null);
                            profileToDisplay.Add(profiles[i]);
                        }
                    }
                }
            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXException(ex);
            }
            return profileToDisplay;
        }


        public List<DashBoardRecentProfile> GetTopProfile(string userName, int topProfile)
        {
            // Loads the user's setting first so each profile's auto-prediction runs with that
            // user's settings.
            InitUserSetting(userName);

            var profileToDisplay = new List<DashBoardRecentProfile>();//create new output list
            List<DashBoardRecentProfile> profiles = null;
            try
            {
                profiles = GetNewDashBoardRecentProfile(topProfile);
                dbGARDANIXProfileManager.GetTopProfileStructure(ref profiles);
                if (profiles != null)
                {
                    for (int i = profiles.Count - 1; i >= 0; i--)
                    {
                        MainProfileInterface managedPx = profiles[i].mainProfile;

                        if (profiles[i].profileID != Guid.Empty)
                        {
                            VTCalculation.AutoPrediction(managedPx, false, true, new VTCalculation.AutoPredictParameters(){ setpointsCheck = null, userSetting = this.userSettingData });
                            profileToDisplay.Add(profiles[i]);
                        }
                    }
                }
            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXException(ex);
            }
            return profileToDisplay;
        }

        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        public bool IsOkToDisplay { get; private set; }
        public bool CanRunVP { get; private set; }
        /// <summary>
        /// Resets all four outcome properties. CanRunVP starts as false, and only RunAutoPrediction
        /// sets it to anything else.
        /// </summary>
        private void CleanError()
        {
            ErrorCode = 0;
            ErrorMessage = "";
            IsOkToDisplay = true;
            CanRunVP = false;
        }

        public Boolean GetMainProfile(Guid profileID, ref MainProfileInterface mainInterface)
        {
            return dbGARDANIXProfileManager.GetMainProfile(profileID, ref mainInterface);
        }

        /// <summary>
        /// Runs MVP calculation with the user's settings and records the code, message and display
        /// flag. It returns the full profile when it is displayable. Otherwise it returns an
        /// anonymous object with only identifying and process-window fields.
        /// </summary>
        public object CalculateMVP(string userName, ref MainProfileInterface managedPx)
        {
            InitUserSetting(userName);
            CleanError();

            ErrorCode = VTCalculation.CalculateMVP(managedPx, new VTCalculation.AutoPredictParameters(){ setpointsCheck = null, userSetting = this.userSettingData });
            ErrorMessage = VTCalculation.GetBadProfileMessage(managedPx, ErrorCode);
            IsOkToDisplay = VTCalculation.ProfileIsOkToDisplay(managedPx, ErrorCode);

            object profile;
            if (IsOkToDisplay)
            {
                profile = managedPx;
            }
            else
            {
                // Reduced view for a profile that is not displayable: labels, names, oven, specs,
                // description and start time, without any prediction data.
                profile = new
                {
                    productTCLabels = managedPx.productTCLabels,
                    productName = managedPx.productName,
                    profileName = managedPx.profileName,
                    ovenName = managedPx.ovenName,
                    processWindowSpecs = managedPx.processWindowSpecs,
                    profileDescription = managedPx.profileDescription,
                    profileStartTime = managedPx.profileStartTime
                };
            }
            return profile;
        }

        public object RunAutoPrediction(string userName, ref MainProfileInterface managedPx)
        {
            InitUserSetting(userName);
            CleanError();
            
            // AutoPrediction is called with false, true here. UpdateTCsUsing and OptimizeProfile
            // call it with true, false.
            ErrorCode = VTCalculation.AutoPrediction(managedPx, false, true, new VTCalculation.AutoPredictParameters(){ setpointsCheck = null, userSetting = this.userSettingData });
            ErrorMessage = VTCalculation.GetBadProfileMessage(managedPx, ErrorCode);
            IsOkToDisplay = VTCalculation.ProfileIsOkToDisplay(managedPx, ErrorCode);
            // Only this method computes CanRunVP; every other calculation method leaves it false
            // after CleanError.
            CanRunVP = CheckCanRunVP(managedPx);

            object profile ;
            if (IsOkToDisplay)
            {
                profile = managedPx;
            }
            else
            {
                profile = new
                {
                    productTCLabels = managedPx.productTCLabels,
                    productName = managedPx.productName,
                    profileName = managedPx.profileName,
                    ovenName = managedPx.ovenName,
                    processWindowSpecs = managedPx.processWindowSpecs,
                    profileDescription = managedPx.profileDescription,
                    profileStartTime = managedPx.profileStartTime
                };
            }
            return profile;
        }

        /// <summary>
        /// All four conditions must hold: prophet enabled, VP creation status successful,
        /// highestPWI not above the configured maximum, and the not-properly-attached flag not
        /// equal to 1. The comparison is inclusive, so if the maximum were 100, a highestPWI of 100
        /// passes and 100.5 fails.
        /// </summary>
        private bool CheckCanRunVP(MainProfileInterface managedPx)
        {
            var isVpEnable = managedPx.prophetEnabled;
            var vpStatus = (eVPCreationStatus)managedPx.vpCreationStatus;
            return isVpEnable
                   && vpStatus == eVPCreationStatus.VP_CREATION_SUCCESSFUL
                   && managedPx.highestPWI <= VTCalculation.GARDANIXAutoPredictSetting.MaxAllowablePWIToStartAVirtualProfile
                   && managedPx.atEndOfProfileUserSaidThatTCsWereNotProperlyAttached != 1 ;
        }

        public object UpdateTCsUsing(string userName, ref MainProfileInterface managedPx, Int32[] tcUsed)
        {
            InitUserSetting(userName);
            CleanError();
            // The TC selection is stored on the profile before prediction, so the AutoPrediction
            // call below uses the new set.
            managedPx.tcUsed = tcUsed;
            ErrorCode = VTCalculation.AutoPrediction(managedPx, true, false, new VTCalculation.AutoPredictParameters(){ setpointsCheck = null, userSetting = this.userSettingData });
            ErrorMessage = VTCalculation.GetBadProfileMessage(managedPx, ErrorCode);
            IsOkToDisplay = VTCalculation.ProfileIsOkToDisplay(managedPx, ErrorCode);

            object profile;
            if (IsOkToDisplay)
            {
                profile = managedPx;
            }
            else
            {
                profile = new
                {
                    productTCLabels = managedPx.productTCLabels,
                    productName = managedPx.productName,
                    profileName = managedPx.profileName,
                    ovenName = managedPx.ovenName,
                    processWindowSpecs = managedPx.processWindowSpecs,
                    profileDescription = managedPx.profileDescription,
                    profileStartTime = managedPx.profileStartTime
                };
            }
            return profile;
        }

        /// <summary>Predicts the profile for the conveyor speed and zone setpoints the user chose.</summary>
        public bool UpdateManualPrediction(string userName, MainProfileInterface managedPx, float conveyorSpeed, float[] zoneSetpointsTop, float[] zoneSetpointsBottom)
        {
            // The predicted speed and setpoints are written straight onto the profile before it is
            // calculated. A profile that is not a CMainProfileStructure returns false with
            // ErrorCode still 0 from CleanError. Otherwise the result is true only when the
            // calculator returns PREDICTION_OK.
            InitUserSetting(userName);
            CleanError();
            var profile = managedPx as CMainProfileStructure;
            if (profile == null)
            {
                return false;
            }
            profile.predictedConveyorSpeed = conveyorSpeed;
            profile.predictedZoneSetpointsTop = zoneSetpointsTop;
            profile.predictedZoneSetpointsBottom = zoneSetpointsBottom;
            ErrorCode = CPFProfileCalculator.Calculate(profile);
            ErrorMessage = VTCalculation.GetBadProfileMessage(managedPx, ErrorCode);
            IsOkToDisplay = VTCalculation.ProfileIsOkToDisplay(managedPx, ErrorCode);
            return ErrorCode == CPFProfileCalculator.PREDICTION_OK;
        }

        protected String GetUserLanguage(JObject userSetting = null)
        {
            // An explicit setting overrides the cached one. The result is null when there is no
            // setting, no "system" section or no language value.
            if (userSetting == null)
            {
                userSetting = userSettingData;
            }

            String language = null;
            if (userSetting != null && userSetting["system"] != null)
            {
                language = (string)userSetting["system"]["language"];
            }
            return language;
        }

        public void OptimizeProfile(string userName, ref MainProfileInterface mainProfile, CPFAutoPredictConfiguration autoPredictConfig)
        {
            InitUserSetting(userName);
            CleanError();

            // The configuration is copied onto the profile before AutoPrediction reads it. Only
            // zonesAllowToChange is passed separately, as setpointsCheck. The outcome is available
            // only through the error properties, since nothing is returned.
            mainProfile.autoPredictAlgorithmToUse = autoPredictConfig.algorithmToUse;
            mainProfile.autoPredictAllowConveyorSpeedToVary = autoPredictConfig.allowConveyorSpeedToVary;
            mainProfile.autoPredictMinimumConveyorSpeed = autoPredictConfig.minimumConveyorSpeed;
            mainProfile.autoPredictMaximumConveyorSpeed = autoPredictConfig.maximumConveyorSpeed;
            mainProfile.autoPredictAllowSetpointsToVary = autoPredictConfig.allowSetpointsToVary;
            mainProfile.autoPredictTargetPWI = autoPredictConfig.targetPWI;

            ErrorCode = VTCalculation.AutoPrediction(mainProfile, true, false, new VTCalculation.AutoPredictParameters(){ setpointsCheck = autoPredictConfig.zonesAllowToChange, userSetting = this.userSettingData });
            ErrorMessage = VTCalculation.GetBadProfileMessage(mainProfile, ErrorCode);
            IsOkToDisplay = VTCalculation.ProfileIsOkToDisplay(mainProfile, ErrorCode);
            
        }

        public Boolean UpdateProcessWindow(string userName, ref MainProfileInterface mainProfile, JObject newProcessWindowSpecJObj)
        {
            InitUserSetting(userName);
            CleanError();
            // A null mainProfile returns false with ErrorMessage empty from CleanError.
            var result = false;

            JSONProcessWindowSpec jsonProcessWindowSpec = null;

            if (mainProfile != null)
            {
                try
                {
                    using (var profileManager = new ProcessWindowModel())
                    {
                        // The incoming JObject is converted to standard units in place before it
                        // is deserialized, so the caller's object is left in standard units
                        // afterwards.
                        profileManager.ConvertProcessWindowToStandardUnit(newProcessWindowSpecJObj, mainProfile.prophetEnabled, userSettingData);
                        jsonProcessWindowSpec = newProcessWindowSpecJObj.ToObject<JSONProcessWindowSpec>();
                        // The temporary spec is sized from the JSON's own TC and section counts.
                        // The profile's current spec is replaced only after validation and the
                        // copy both succeed.
                        var tempProcessWindowSpec = CPFProcessWindowSpec.CreateProcessWindowSpec(jsonProcessWindowSpec.numberOfProductTCs, jsonProcessWindowSpec.numberOfSections);
                        string message;

                        if (CheckUpdateProcessWindow(mainProfile, jsonProcessWindowSpec, out message))
                        {
                            // If the copy reports false, result stays false and ErrorMessage stays
                            // empty.
                            if (profileManager.PutProcessWindowSpecToProfileFromJSON(ref tempProcessWindowSpec, jsonProcessWindowSpec))
                            {
                                ((CMainProfileStructure)mainProfile).processWindowSpecs = tempProcessWindowSpec;
                                var apResult = VTCalculation.AutoPrediction(mainProfile, true, false, new VTCalculation.AutoPredictParameters()
                                {
                                    setpointsCheck = null,
                                    userSetting = userSettingData
                                });

                                result = apResult == CPFProfileCalculator.PREDICTION_OK;
                                if (!result)
                                {
                                    // A failed prediction reports its raw code, for example
                                    // "AutoPrediction Error: 3".
                                    ErrorMessage = "AutoPrediction Error: " + apResult;
                                }
                            }
                        }
                        else
                        {
                            ErrorMessage = message;
                        }
                    }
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

            return result;
        }

        public Boolean UpdateProfileDescription(Guid profileID, string description)
        {
            return dbGARDANIXProfileManager.UpdateProfileDescription(profileID, description);
        }

        /// <summary>
        /// Runs every check rather than stopping at the first failure. Each failing check
        /// overwrites message, so the text describes the last failure found. For example, a
        /// section-count mismatch together with uneven per-section TC counts leaves the per-section
        /// text. The result is true only when all four checks pass, and then message still holds
        /// DEFAULT_ERROR_TEXT.
        /// </summary>
        private bool CheckUpdateProcessWindow(MainProfileInterface mainProfile, JSONProcessWindowSpec newProcessWindowSpec, out string message)
        {
            message = DEFAULT_ERROR_TEXT;
            ProcessWindowSpecInterface oldProcessWindowSpec = mainProfile.processWindowSpecs;

            int newSectionCount = newProcessWindowSpec.processSpecTCForSections.Count();
            // The declared section count and the actual number of section lists must both equal
            // the profile's section count.
            bool sectionCountCheck = oldProcessWindowSpec.numberOfSections == newProcessWindowSpec.numberOfSections &&
                                     oldProcessWindowSpec.numberOfSections == newSectionCount;
            if (!sectionCountCheck)
            {
                message = String.Format("Number of sections are not matched. Profile:{0}. ProcessWindow:{1}. ActualProcessWindow:{2}",
                    oldProcessWindowSpec.numberOfSections, newProcessWindowSpec.numberOfSections, newSectionCount);
            }

            // The first section's TC count is the reference every section is compared against
            // below.
            int newTCs = newProcessWindowSpec.processSpecTCForSections[0].Count();
            bool tcCountCheck = true;
            // When one spec serves all TCs, the TC count is not compared with the profile; only
            // the per-section consistency and checked-flag checks apply.
            if (!newProcessWindowSpec.sameSpecForAllTCs)
            {
                tcCountCheck = oldProcessWindowSpec.numberOfProductTCs == newProcessWindowSpec.numberOfProductTCs &&
                                      oldProcessWindowSpec.numberOfProductTCs == newTCs;
                if (!tcCountCheck)
                {
                    message = String.Format("Number of product TCs are not matched. Profile:{0}. ProcessWindow:{1}. ActualProcessWindow:{2}",
                        oldProcessWindowSpec.numberOfProductTCs, newProcessWindowSpec.numberOfProductTCs, newTCs);
                }
            }
            bool tcCountPerSectionCheck = true;
            foreach (var tcCountAtSec in newProcessWindowSpec.processSpecTCForSections)
            {
                if (tcCountAtSec.Count() != newTCs)
                {
                    tcCountPerSectionCheck = false;
                    break;
                }
            }
            if (!tcCountPerSectionCheck)
            {
                message = "Number of product TCs are different for sections.";
            }

            bool processSpecCheck = true;
            bool isWaveThermal = MainProfileUtility.IsWaveThermal(mainProfile);
            // With a shared spec, the checked flags of the first section's first TC act as the
            // template. Every TC in the checked sections must match that template flag for flag by
            // index. For example, a template of [true, false] against a TC with [true, true] fails
            // at index 1.
            if (newProcessWindowSpec.sameSpecForAllTCs && tcCountPerSectionCheck)
            {
                List<Boolean> selectedSpec = new List<bool>();
                foreach (var spec in newProcessWindowSpec.processSpecTCForSections[0][0].processSpecEntrys)
                {
                    selectedSpec.Add(spec.checkedFlag);
                }

                //for a wave profile, check the first two sections
                int specCheckCount = 1;
                if (isWaveThermal)
                {
                    specCheckCount = 2;
                }
                
                for (int i = 0; i < specCheckCount; i++)
                {
                    var tcs = newProcessWindowSpec.processSpecTCForSections[i];
                    for (int j = 0; j < tcs.Count(); j++)
                    {
                        var tc = tcs[j];
                        // Comparison runs up to the template's length, so only the first
                        // selectedSpec.Count entries of each TC are examined.
                        for (int k = 0; k < selectedSpec.Count(); k++)
                        {
                            if (selectedSpec[k] != tc.processSpecEntrys[k].checkedFlag)
                            {
                                processSpecCheck = false;
                                break;
                            }
                        }

                        if (!processSpecCheck)
                        {
                            break;
                        }
                    }

                    if (!processSpecCheck)
                    {
                        break;
                    }
                }
            }

            if (!processSpecCheck)
            {
                message = "SpecsEntry are not same for all TCs.";
            }

            return sectionCountCheck &&
                   tcCountCheck &&
                   tcCountPerSectionCheck &&
                   processSpecCheck;
        }

        /// <summary>
        /// Serializes the profile to a new JObject and converts that copy with IsConvertFrom set to
        /// true, so the profile object itself is not converted. The language comes from the given
        /// setting or the cached one.
        /// </summary>
        public object ConvertProfileUnit(MainProfileInterface mainProfile, JObject userSetting = null)
        {
            String language = GetUserLanguage(userSetting);
            JObject profileObj = null;
            using (var converter = new GARDANIXUnitConvertor(language))
            {
                converter.GetUnitSetting();
                converter.IsConvertFrom = true;
                profileObj = JObject.FromObject(mainProfile);
                converter.ConvertProfileUnit(profileObj);
            }
            
            return profileObj;
        }
        
        /// <summary>
        /// Strips time-stamped data, statistics and zone-limit fields from a serialized profile.
        /// Keys that are absent are simply not removed.
        /// </summary>
        private void RemoveForDisplay(JObject profile)
        {
            profile.Remove("mvpTCTimeStampOffsets");
            profile.Remove("processSpecPredictedPWIs");
            profile.Remove("processSpecPredictedStatistics");
            profile.Remove("mvpTCTemperatures");

            profile.Remove("numberOfCoolingSlopeRange");
            profile.Remove("coolingSlopeStatistics");
            profile.Remove("numberOfTimeStampedDataPoints");
            profile.Remove("productTimeStampOffset");
            profile.Remove("productTemperature");

            profile.Remove("maximumZoneTemperature");
            profile.Remove("minimumZoneTemperature");
            profile.Remove("navigatorSetpointAllowToChange");
            profile.Remove("maxNumberOfTimeStampedProductDataPoints");
        }

        /// <summary>
        /// Caps the original, predicted and highest PWI in place through the shared utility,
        /// casting each result back to float.
        /// </summary>
        public void LimitTheMaxPWIValue(GARDANIXDataStructure.MainProfileInterface profile)
        {
            profile.originalPWI = (float)GARDANIXDataUtility.LimitTheMaxPWI(profile.originalPWI);
            profile.predictedPWI = (float)GARDANIXDataUtility.LimitTheMaxPWI(profile.predictedPWI);
            profile.highestPWI = (float)GARDANIXDataUtility.LimitTheMaxPWI(profile.highestPWI);
        }

        #endregion

        #region CSharp only private members
        /// <summary>
        /// Creates number empty CMainProfileStructure placeholders for the manager to fill. A count
        /// of zero or less gives an empty list.
        /// </summary>
        private List<DashBoardRecentProfile> GetNewDashBoardRecentProfile(int number)
        {
          
            List<DashBoardRecentProfile> profiles = new List<DashBoardRecentProfile>();
            try
            {
                for (int i = 0; i < number; i++)
                {
                    DashBoardRecentProfile profile = new DashBoardRecentProfile(new GARDANIXPredictionCrossPlatform.CMainProfileStructure());
                    profiles.Add(profile);
                }
            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXException(ex);
            }
            return profiles;
        }
        #endregion

        #region PWI Settings

        #region INI file information
        /// <summary>
        /// The settings file is looked up in the application's base directory, and the flag is read
        /// from its "Host" section.
        /// </summary>
        private readonly string GARDANIX2000UserSettings = "GARDANIX2000UserSettings.kiccfg";
        private readonly string HOST_LABEL = "Host";
        /// <summary>
        /// Static, so one cached value is shared by all instances and the file is read at most once
        /// while the value stays set.
        /// </summary>
        protected static bool? UseStandardDeviationFormula = null;
        #endregion

        public void DeleteProfileList(List<Guid> profileIDList)
        {
            
        }

        public virtual void Dispose()
        {
            dbGARDANIXProfileManager.Dispose();
            // After the manager is released, a full garbage collection is forced on every Dispose.
            GC.Collect();
        }

        #endregion

        /// <summary>
        /// Reads the flag on first use and caches it. A missing or empty value means true, "1"
        /// means true, and any other text means false. For example, "0" and "yes" both give false.
        /// </summary>
        public bool GetUseStandardDeviationFormula()
        {
            if (!UseStandardDeviationFormula.HasValue)
            {
                IniFile iniFile = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GARDANIX2000UserSettings));
                string flag = iniFile.IniReadValue(HOST_LABEL, "UseStandardDeviationFormula");
                UseStandardDeviationFormula = true;//default is true, set in settings file to switch to false, this way if setting file get deleted it will still function
                if (!string.IsNullOrEmpty(flag))
                {
                    UseStandardDeviationFormula = (flag == "1");
                }
            }
            return UseStandardDeviationFormula.Value;
        }

        /// <summary>
        /// Wraps a profile with its token and the standard-deviation flag. The predictState block
        /// is added only when a code or a message is given, so passing only predictCode 0 still
        /// includes it, with predictMessage null.
        /// </summary>
        public object CreateReturnProfilePack(object mainProfile, string token, int? predictCode = null, string predictMessage = null, bool isOkToDisplay = true)
        {
            object profile = null;
            
            // Exact type match: only a CMainProfileStructure itself, not a derived type, has its
            // PWI values capped and its units converted. Any other object is passed through
            // unchanged.
            if (mainProfile.GetType() == typeof(CMainProfileStructure))
            {
                MainProfileInterface oldStyleProfile = (GARDANIXPredictionCrossPlatform.CMainProfileStructure)mainProfile;

                LimitTheMaxPWIValue(oldStyleProfile);
                
                // The conversion uses this instance's cached user setting, so InitUserSetting for
                // the right user should have run earlier.
                profile = this.ConvertProfileUnit(oldStyleProfile);
            }
            else
            {
                profile = mainProfile;
            }

            if (!predictCode.HasValue && predictMessage == null)
            {
                return new
                {
                    token,
                    profile,
                    config = new
                    {
                        useStandardDeviationFormula = this.GetUseStandardDeviationFormula()
                    }
                };
            }

            return new
            {
                token,
                profile,
                predictState = new
                {
                    predictCode,
                    predictMessage,
                    isOkToDisplay
                },
                config = new
                {
                    useStandardDeviationFormula = this.GetUseStandardDeviationFormula()
                }
            };
        }

        /// <summary>
        /// Returns false at once, without touching message, if the preliminary check on the product
        /// list and profile count fails. Otherwise the profiles are loaded and compared before the
        /// result is returned.
        /// </summary>
        public async Task<Boolean> CheckIfChartable(List<String> productList, List<ProfileHeaderInfo> profileHeaderInfoList,  System.Text.StringBuilder message)
        {
            ProfileSPCInfor mainProfile = null;
            ProfileSPCInfor rootMainProfile = null;
            bool isFirst = true;
            
            var spcChartableChecking = new SPCChartableChecking();
            
            if (!spcChartableChecking.CheckIfChartableForAllProfiles(productList, profileHeaderInfoList.Count))
            {
                return false;
            }

            spcChartableChecking.Init();

            var profileIDList = profileHeaderInfoList.Select(x => x.profileID).ToList();

            //create empty object to hold output data.
            List<ProfileSPCInfor> profilespcInfors = new List<ProfileSPCInfor>();
            // One placeholder with an empty CPFProcessWindowSpec is made per profile ID for the
            // manager to fill asynchronously.
            foreach (Guid id in profileIDList)
            {
                profilespcInfors.Add(new ProfileSPCInfor() {ProcessWindow = new CPFProcessWindowSpec()});
            }

            await this.dbGARDANIXProfileManager.GetProfileSPC(profileIDList,profilespcInfors);

            foreach (ProfileHeaderInfo profile in profileHeaderInfoList)
            {
                // The loaded data is matched by ProfileID. If no entry has the ID, null is passed
                // on to the per-profile check.
                mainProfile = profilespcInfors.FirstOrDefault(x => x.ProfileID == profile.profileID);

                if (isFirst)
                {
                    isFirst = false;
                    // The first profile in header order becomes the root that every profile is
                    // compared with, including itself on the first pass.
                    rootMainProfile = mainProfile;
                }

                spcChartableChecking.CheckIfChartableForEachProfiles(rootMainProfile, mainProfile);
            }

            var isChartable = spcChartableChecking.IsChartable();
            // The checker's message is appended to whatever the caller's builder already holds.
            message.Append(spcChartableChecking.GetMessage());

            return isChartable;
        }

        /// <summary>
        /// Loads each listed profile and runs MVP calculation when mvpEnable is set, or
        /// auto-prediction otherwise. Each profile's spec for the zones section is then mapped onto
        /// a new board. Boards are numbered from 0 in list order, with the same number used as both
        /// ID and index. Each prediction call resets the user setting and error properties, so
        /// afterwards they describe only the last profile.
        /// </summary>
        private void ConvertProfileListToBoardList(string userName, List<ProfileHeaderInfo> profileHeaderInfoList, List<BoardInfo> boardList)
        {
            var processSpecInVPMapping = new ProcessSpecInVPMapping();
            int boardID = 0;
            foreach (var profileHeaderInfo in profileHeaderInfoList)
            {
                var managedPx = new GARDANIXPredictionCrossPlatform.CMainProfileStructure() as GARDANIXDataStructure.MainProfileInterface;
                this.GetMainProfile(profileHeaderInfo.profileID, ref managedPx);
                if (!managedPx.mvpEnable)
                {
                    this.RunAutoPrediction(userName, ref managedPx);
                }
                else
                {
                    this.CalculateMVP(userName, ref managedPx);
                }

                int rightStartTC = MainProfileUtility.GetRightStartTC(managedPx);
                var board = new BoardInfo()
                {
                    boardID = boardID,
                    boardIndex = boardID
                };
                boardID++;
                processSpecInVPMapping.ConvertSpecOfProfileToSpecOfBoard(managedPx, (int)SectionType.ZONES, rightStartTC, board);
                boardList.Add(board);
            }
        }

        public string GetUserLanguageByUserName(string userName)
        {
            // This reloads and replaces the instance's cached user setting as a side effect, and
            // later calculations on the instance reuse it.
            this.InitUserSetting(userName);
            return this.GetUserLanguage();
        }
    }
}
