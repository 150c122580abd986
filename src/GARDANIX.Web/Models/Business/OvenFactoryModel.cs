/*
 * Keeps a shared live-oven manager in step with licensed computers and incoming oven messages, and
 * computes dashboard figures for one oven over a time window. Incoming JSON is read into private
 * transfer classes and turned into a temporary live oven, which is then added to or removed from
 * the manager. When a computer's current-oven mapping changes, the factory list is rebuilt from
 * license data, with one entry per lane. CreateOvenCpkAndStateTimestamp queries PWI values and
 * production runs, computes Cpk over a window of boards, and splits the time window into gray,
 * green, yellow and red time. It gets those times by replaying each run's events through a
 * CrystalBallStatus flag set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARDANIXDataStructure;
using KICARMViewerDll;
using LiveOvenManager = KICARMViewerDll.LiveOvenManager;
using KICARMViewerDll.GARDANIX;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using GARDANIXUtility;
using KICARMViewerDll.Data;
using GARDANIXUtility.ThirdParty;
using GARDANIX.Web.Utility;
using GARDANIX.Web.Models.Business.ManualReport;
using Newtonsoft.Json;
using System.Web;
using System.ServiceProcess;

namespace GARDANIX.Web.Models.Business
{
    public class OvenFactoryModel : VirtualProfileModel
    {
        /// <summary>
        /// Codes that CreateGARDANIXLiveOvenFromJson writes to its out parameter and that
        /// UpdateBoardInfo switches on to choose between adding and removing the oven.
        /// </summary>
        public const int DATATYPE_OVEN_GO_ONLINE = 0;
        public const int DATATYPE_OVEN_GO_OFFLINE = 1;
        public const int DATATYPE_BOARD_INFO = 2;

        /// <summary>
        /// Returned by CalculateCpk when there are too few valid boards or the spread is zero, and
        /// used as the default Cpk in TmpBoardInfo.
        /// </summary>
        public const float NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK = ARMDefine.NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK;

        /// <summary>
        /// The constructor replaces this initial instance with its argument, which may be null;
        /// several methods check for null before they use it.
        /// </summary>
        private LiveOvenManager.LiveOvenManager liveOvenManager = new LiveOvenManager.LiveOvenManager();

        public OvenFactoryModel(LiveOvenManager.LiveOvenManager liveOvenManager)
        {
            this.liveOvenManager = liveOvenManager;
        }

        /// <summary>
        /// isForce picks the full license list (GetList) over GetListComputerWithoutDB. Only
        /// computers with IsMapPing set are kept, and each is expanded to one entry per lane before
        /// the manager gets the list. A null computer list sends an empty list to the manager.
        /// </summary>
        public void UpdateCurrentOvenInFactory(bool doMergeOvens, bool isForce = false)
        {
            if (liveOvenManager != null)
            {
                using (VantageLicenses vantageLicenses = new VantageLicenses())
                {
                    var computerInfoList = isForce ? vantageLicenses.GetList() : vantageLicenses.GetListComputerWithoutDB();
                    var currentOvenInfoList = computerInfoList != null ? computerInfoList
                        .Where((computer) => { return computer.IsMapPing == true; })
                        .Select((computer) => { return new CurrentOvenInfo { ComputereID = computer.ComputerID, OvenID = computer.CurrentOvenInfo }; }).ToList() : new List<CurrentOvenInfo>();
                    var currentOvenInfoListSupportDual = ConvertToDualLane(vantageLicenses, currentOvenInfoList);
                    liveOvenManager.UpdateCurrentOvenInFactoryList(currentOvenInfoListSupportDual, doMergeOvens);
                }
            }
        }

        /// <summary>
        /// Each computer's CurrentOvenInfo is expanded into an array indexed by lane, and empty
        /// slots are skipped. For example, an array ["A", ""] gives one entry, oven "A" on lane 0,
        /// and ["", "B"] gives oven "B" on lane 1 only. Names come from a separate full GetList
        /// call.
        /// </summary>
        private List<CurrentOvenInfoSupportDualLane> ConvertToDualLane(VantageLicenses locationLicense, List<CurrentOvenInfo> currentOvenInfoList)
        {
            List<CurrentOvenInfoSupportDualLane> currentOvenInfoListSuportDual = new List<CurrentOvenInfoSupportDualLane>();
            List<ComputerInfor> computerInfoList = locationLicense.GetList();
            foreach (CurrentOvenInfo cur in currentOvenInfoList)
            {
                Newtonsoft.Json.Linq.JArray laneIDArray = SupportDualLane.ConvertCurrentOvenInfoToSupportDual(cur.OvenID);
                for (int i = 0; i < laneIDArray.Count; i++)
                {
                    string ovenID = (string)laneIDArray[i];
                    if (!string.IsNullOrEmpty(ovenID))
                    {
                        currentOvenInfoListSuportDual.Add(new CurrentOvenInfoSupportDualLane { ComputereID = cur.ComputereID, ComputerName = GetComputerName(computerInfoList, cur.ComputereID), OvenID = ovenID, LaneID = i });
                    }
                }
            }
            return currentOvenInfoListSuportDual;
        }

        /// <summary>
        /// Linear search that takes the first matching computer ID and returns an empty string when
        /// none matches.
        /// </summary>
        private string GetComputerName(List<ComputerInfor> computerInfoList, string computerID)
        {
            string computerName = "";
            var computer = computerInfoList.FirstOrDefault((c) => { return c.ComputerID == computerID; });
            if (computer != null)
            {
                computerName = computer.ComputerName;
            }
            return computerName;
        }

        /// <summary>
        /// Shape of an incoming oven message. welcomePackDualRail is always read, and boardInfo is
        /// present only for board updates; its absence marks an online or offline message.
        /// </summary>
        private class TmpLiveOven
        {
            public TmpWelcomePack welcomePackDualRail { get; set; }
            public TmpBoardInfo boardInfo { get; set; }
            public TmpLiveOven() { }
        }

        private class TmpWelcomePack
        {
            public bool isOnline { get; set; }
            public string ovenName { get; set; }
            public string computerID { get; set; }
            public string computerName { get; set; }
            public bool isVPRunning { get; set; }
            public string csKICID { get; set; }
            public int laneID { get; set; }

            /// <summary>
            /// Passes the two text fields through the EncodeLanguage extension and leaves the other
            /// fields as they are.
            /// </summary>
            public void DoEncodeLanguage(string language)
            {
                ovenName = ovenName.EncodeLanguage(language);
                csKICID = csKICID.EncodeLanguage(language);
            }
        }

        private class TmpBoardInfo
        {
            public int alarmID { get; set; }
            public string baselineOvenName { get; set; }
            public int newLotIDBarCode { get; set; }
            public bool isStartVP { get; set; }
            public bool isVPEnd { get; set; }

            public string barcode { get; set; }
            public int boardCount { get; set; }
            public int boardth { get; set; }
            public float cpk { get; set; }
            public int csUnit { get; set; }
            public bool isBoard { get; set; }
            public string lotID { get; set; }
            public float minPWI { get; set; }
            public float maxPWI { get; set; }
            public string ovenName { get; set; }
            public string productName { get; set; }
            public float pwi { get; set; }
            public int temperatureUnits { get; set; }
            public float[] pfArg { get; set; }
            public string productionRunID { get; set; }
            public string vpDataName { get; set; }
            /// <summary>
            /// Json.NET keeps these constructor values for keys missing from the message, so an
            /// absent alarm, Cpk or PWI reads as the no-alarm, not-enough-boards and no-PWI
            /// sentinels instead of zero.
            /// </summary>
            public TmpBoardInfo()
            {
                alarmID = (int)eOvenAlarm.NO_ALARM;
                cpk = ARMDefine.NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK;
                minPWI = maxPWI = pwi = ARMDefine.NO_PWI_RECORDED;
            }

            /// <summary>
            /// Applies EncodeLanguage to every string field of the board info. Numeric and flag
            /// fields are left unchanged.
            /// </summary>
            public void DoEncodeLanguage(string language)
            {
                ovenName = ovenName.EncodeLanguage(language);
                baselineOvenName = baselineOvenName.EncodeLanguage(language);
                barcode = barcode.EncodeLanguage(language);
                lotID = lotID.EncodeLanguage(language);
                productName = productName.EncodeLanguage(language);
                vpDataName = vpDataName.EncodeLanguage(language);
            }
        }

        /// <summary>
        /// Returns the manager's live oven list, or null when no manager was supplied.
        /// </summary>
        public List<LiveOvenManager.GARDANIXLiveOven> GetLiveOvenList()
        {
            if (liveOvenManager != null)
            {
                return liveOvenManager.GARDANIXLiveOvenList;
            }
            return null;
        }

        /// <summary>
        /// Hands the database-built ovens and the full license list to the manager, which merges
        /// them as offline ovens.
        /// </summary>
        private void UpdateOfflineOvenList(List<LiveOvenManager.GARDANIXLiveOven> gardanixLiveOvenList)
        {
            if (liveOvenManager != null)
            {
                using (VantageLicenses vantageLicenses = new VantageLicenses())
                {
                    var computerInfoList = vantageLicenses.GetList();
                    liveOvenManager.UpdateOfflineOvenList(gardanixLiveOvenList, computerInfoList);
                }
            }
        }

        /// <summary>
        /// Update board information for specified oven
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool UpdateBoardInfo(JObject obj, out LiveOvenManager.GARDANIXLiveOven gardanixLiveOven, out bool isUpdateAll)
        {
            bool isSuccess = false;
            int dataType = -1;
            // dataType is set here from the message shape. A message without welcomePackDualRail
            // makes this call throw a GARDANIXException.
            gardanixLiveOven = CreateGARDANIXLiveOvenFromJson(obj, out dataType); //Create a temporarily oven to aggregate data
            
            isUpdateAll = true;
            using (VantageLicenses vantageLicenses = new VantageLicenses())
            {
                // When the message yields no oven ID, the ID is taken from the sending computer's
                // current-oven mapping for the message's lane. If the computer is not listed, the
                // ID stays empty.
                if (string.IsNullOrEmpty(gardanixLiveOven.ovenID))
                {
                    string pcID = gardanixLiveOven.pcID;
                    var computer = vantageLicenses.GetListComputerWithoutDB().FirstOrDefault((c) => { return c.ComputerID == pcID; });
                    if (computer != null)
                    {
                        gardanixLiveOven.ovenID = SupportDualLane.GetOvenIDFromCurrentOvenInfo(computer.CurrentOvenInfo, gardanixLiveOven.LaneID);
                    }
                }
                // Every accepted message stamps the oven with the local receive time.
                gardanixLiveOven.TimePing = DateTime.Now;

                if (gardanixLiveOven != null)
                {
                    switch (dataType)
                    {
                        // If UpdateCurrentOven reports a changed mapping, the whole factory list
                        // is rebuilt from the full license list without merging. Otherwise
                        // isUpdateAll tells the caller that only this oven changed. The oven is
                        // added in both cases.
                        case DATATYPE_OVEN_GO_ONLINE:
                        case DATATYPE_BOARD_INFO:
                            if (vantageLicenses.UpdateCurrentOven(gardanixLiveOven.pcID, gardanixLiveOven.ovenID, gardanixLiveOven.LaneID))
                            {
                                UpdateCurrentOvenInFactory(doMergeOvens: false, isForce: true);
                            }
                            else
                            {
                                isUpdateAll = false;
                            }
                            liveOvenManager.AddOven(gardanixLiveOven, 0);
                            break;
                        // Going offline removes the oven from the manager but leaves the
                        // computer's license mapping as it is.
                        case DATATYPE_OVEN_GO_OFFLINE:
                            liveOvenManager.RemoveOven(gardanixLiveOven, 0);
                            break;
                    }
                    isSuccess = true;
                }
            }
            return isSuccess;
        }
        /// <summary>
        /// Ovens that appear in the VP data headers are built with the NOT_ONLINE alarm, and their
        /// status and message are derived from it. They are then passed on as the offline oven
        /// list. The header manager is disposed before the list is built.
        /// </summary>
        public void UpdateOvenFromDB()
        {
            List<DashBoardOvens> ovenFromVPDataHeaderList;
            
            using (GARDANIXDataBusiness.BusinessLogic.GARDANIXOvenMachineManager vpHeaderManager = new GARDANIXDataBusiness.BusinessLogic.GARDANIXOvenMachineManager())
            {
                ovenFromVPDataHeaderList = vpHeaderManager.GetOvenNameFromVPDataHeader();
            }
            var gardanixOvenList = new List<LiveOvenManager.GARDANIXLiveOven>();
            foreach (var oven in ovenFromVPDataHeaderList)
            {
                var gardanixOven = new LiveOvenManager.GARDANIXLiveOven(oven.ComputerID, oven.OvenName, oven.ComputerName, oven.OvenIDForDisplay, oven.LaneID);
                gardanixOven.alarmID = (int)eOvenAlarm.NOT_ONLINE;
                gardanixOven.CreateMessageAndStatus();
                gardanixOvenList.Add(gardanixOven);
            }
            UpdateOfflineOvenList(gardanixOvenList);
        }
        public object CreateOvenCpkAndStateTimestamp(string ovenIDForDisplay, long beginTimestamp, long endTimestamp)
        {
            Stopwatch stopWatchDB = null;
            Stopwatch stopWatchCalCpk = null;
            Stopwatch stopWatchCalStat = null;
            // Timing runs only when performance logging is on. Each stopwatch is started before
            // the previous one is stopped, so the three phases (query, Cpk, state times) are
            // measured one after another.
            bool isWriteLog = PerformanceLog.IsWriteLog;
            if (isWriteLog)
            {
                stopWatchDB = Stopwatch.StartNew();
            }

            // CPKList holds the PWI values for the oven in the window, and
            // VPProductionRunHeaderInfoList holds its production runs with their events.
            DashBoardStateVirtualProfile dashBoardStateQueryResult = vpDataManager.GetAllPWIFromBoardByOven(beginTimestamp, endTimestamp, ovenIDForDisplay);

            if (isWriteLog)
            {
                stopWatchCalCpk = Stopwatch.StartNew();
                stopWatchDB.Stop();
            }

            // Calculate the Cpk
            int numberOfValidBoards = 0;
            // With no PWI values, the sentinel is returned and numberOfValidBoards stays 0.
            var cpkChunk = OvenFactoryModel.NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK;
            if (dashBoardStateQueryResult.CPKList.Any())
            {
                cpkChunk = CalculateCpk(dashBoardStateQueryResult.CPKList, out numberOfValidBoards);
            }

            if (isWriteLog)
            {
                stopWatchCalStat = Stopwatch.StartNew();
                stopWatchCalCpk.Stop();
            }

            // Calculate the oven status in percent
            dashBoardStateQueryResult.VPProductionRunHeaderInfoList = dashBoardStateQueryResult.VPProductionRunHeaderInfoList.OrderBy((r) => { return r.vpStartTime; }).ToList();
            // Runs are sorted by start time on the line above before their state times are added
            // up.
            OvenStateTimer ovenStateTimer = CalculateOvenStateTimestamp(dashBoardStateQueryResult.VPProductionRunHeaderInfoList, beginTimestamp, endTimestamp);

            if (isWriteLog)
            {
                stopWatchCalStat.Stop();
                LogManager.WritePerformanceLog(string.Format("OvenName: {3}\r\nDB:{0} CalCpk:{1} CalStatus:{2}",
                                               stopWatchDB.ElapsedMilliseconds, stopWatchCalCpk.ElapsedMilliseconds, stopWatchCalStat.ElapsedMilliseconds,
                                               ovenIDForDisplay));
            }
            // totalNumberOfValidBoards counts every returned value. numberOfValidBoards counts
            // only those CalculateCpk used, after the board window and the value filter.
            return new { cpk = cpkChunk, totalNumberOfValidBoards = dashBoardStateQueryResult.CPKList.Count, numberOfValidBoards = numberOfValidBoards, ovenStateTimer = ovenStateTimer };
        }

        

        /// <summary>
        /// The JObject is serialized back to text and deserialized into TmpLiveOven. A
        /// NullReferenceException from a missing section is wrapped with the message "Wrong json
        /// structure".
        /// </summary>
        private LiveOvenManager.GARDANIXLiveOven CreateGARDANIXLiveOvenFromJson(JObject obj, out int dataType)
        {
            LiveOvenManager.GARDANIXLiveOven gardanixLiveOven;
            try
            {
                TmpLiveOven model = JsonConvert.DeserializeObject<TmpLiveOven>(obj.ToString());
                // A message without board info is a welcome pack. Its isOnline flag picks online
                // or offline, and the oven is given the TEMPERATURE_PROFILING alarm.
                if (model.boardInfo == null)
                {
                    if (model.welcomePackDualRail.isOnline)
                    {
                        dataType = DATATYPE_OVEN_GO_ONLINE;
                    }
                    else
                    {
                        dataType = DATATYPE_OVEN_GO_OFFLINE;
                    }
                    gardanixLiveOven = new LiveOvenManager.GARDANIXLiveOven(model.welcomePackDualRail.computerID, model.welcomePackDualRail.ovenName, model.welcomePackDualRail.computerName, "", model.welcomePackDualRail.laneID);
                    gardanixLiveOven.alarmID = (int)eOvenAlarm.TEMPERATURE_PROFILING;
                }
                else
                {
                    dataType = DATATYPE_BOARD_INFO;
                    string ovenName = model.boardInfo.ovenName;

                    //The oven name of tpu's message is currently being the oven name of location, not the vp oven name
                    if (string.IsNullOrEmpty(ovenName))
                    {
                        ovenName = model.welcomePackDualRail.ovenName;
                    }

                    gardanixLiveOven = new LiveOvenManager.GARDANIXLiveOven(model.welcomePackDualRail.computerID, ovenName, model.welcomePackDualRail.computerName, "", model.welcomePackDualRail.laneID);
                    gardanixLiveOven.barcode = model.boardInfo.barcode;
                    gardanixLiveOven.boardCount = model.boardInfo.boardCount;
                    gardanixLiveOven.cpk = model.boardInfo.cpk;
                    // All three PWI values pass through LimitTheMaxPWI and are cast back to float.
                    gardanixLiveOven.currentPWI = (float)GARDANIXDataUtility.LimitTheMaxPWI(model.boardInfo.pwi);
                    gardanixLiveOven.pfArg = model.boardInfo.pfArg;
                    gardanixLiveOven.lotID = model.boardInfo.lotID;
                    gardanixLiveOven.maxPWI = (float)GARDANIXDataUtility.LimitTheMaxPWI(model.boardInfo.maxPWI);
                    gardanixLiveOven.minPWI = (float)GARDANIXDataUtility.LimitTheMaxPWI(model.boardInfo.minPWI);
                    gardanixLiveOven.liveOvenStatus = (int)eOvenStatus.UNKNOWN;
                    gardanixLiveOven.productName = model.boardInfo.productName;
                    gardanixLiveOven.isStartVP = model.boardInfo.isStartVP;
                    gardanixLiveOven.isVPEnd = model.boardInfo.isVPEnd;
                    gardanixLiveOven.isVPRunning = model.welcomePackDualRail.isVPRunning;
                    gardanixLiveOven.alarmID = model.boardInfo.alarmID;
                    gardanixLiveOven.productionRun = new LiveOvenManager.ProductionRun { productionRunID = model.boardInfo.productionRunID, vpDataName = model.boardInfo.vpDataName };
                    // Status is derived here so the EQUIPMENT check below can clear the PWI. It is
                    // derived again after csKICID is set, so the final status reflects the cleared
                    // PWI and product name.
                    gardanixLiveOven.CreateMessageAndStatus();
                    if (gardanixLiveOven.status == ARMVPAlarm.eVPAlarmColor.EQUIPMENT)
                    {
                        gardanixLiveOven.currentPWI = ARMDefine.NO_PWI_RECORDED;
                    }
                    // When no VP is running, the current PWI and the product name are blanked even
                    // if the message carried them.
                    if (!model.welcomePackDualRail.isVPRunning)
                    {
                        gardanixLiveOven.currentPWI = ARMDefine.NO_PWI_RECORDED;
                        gardanixLiveOven.productName = "";
                    }
                    
                }
                // Applies to both message kinds.
                gardanixLiveOven.csKICID = model.welcomePackDualRail.csKICID;
                //Double check for status and message
                gardanixLiveOven.CreateMessageAndStatus();
            }
            catch (NullReferenceException ex)
            {
                throw new GARDANIXException(new Exception("Wrong json structure", ex));
            }
            return gardanixLiveOven;
        }

        /// <summary>
        /// Computes (100 − |mean|) / (3σ), where σ is the population standard deviation of the
        /// values used. For example, take a minimum of 3 and a maximum of 5 boards, seven values,
        /// and a last five of 2, 4, 4, 4, 6. The sum is 20 and the sum of squares is 88, so the
        /// mean is 4, σ = √((88·5 − 400)/25) ≈ 1.265, and Cpk = 96/3.795 ≈ 25.3.
        /// </summary>
        public float CalculateCpk(List<double> pwiList, out int numberOfValidBoards)
        {

            float result = NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK;
            numberOfValidBoards = 0;

            if (pwiList == null)
            {
                return result;
            }

            long pwiListLength = pwiList.Count;

            // Get the setting from INI
            bool docComputeUsingAllData = LoadCpkComputeSettingFromIni();
            // Both limits are read on each call and cast to int. The minimum is checked twice:
            // once against the raw count here, and once against the count of values below the
            // cutoff.
            int minBoardToIncludeInCpkCompute = (int)GetMinimumNumberOfBoardsToIncludeInCpk();
            int maxBoardToIncludeInCpkCompute = (int)GetMaximumNumberOfBoardsToIncludeInCpk();

            // If number of boards is less than minimum number of board to compute required, stop computing
            if (pwiListLength < minBoardToIncludeInCpkCompute)
            {
                return NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK;
            }

            int beginIndex = 0;
            // When the setting says not to use all data, only the newest max entries are used;
            // with 7 values and a max of 5, the loop starts at index 2.
            if (docComputeUsingAllData == false && (pwiList.Count) > maxBoardToIncludeInCpkCompute)
            {
                beginIndex = pwiList.Count - maxBoardToIncludeInCpkCompute;
            }

            double totalPWI = 0.0;
            double totalPWI2 = 0.0;
            int numberOfValidBoard = 0;

            for (int index = beginIndex; index < pwiListLength; index++)
            {
                // Values at or above 1000000 are skipped and do not count as valid boards.
                if (pwiList[index] < 1000000)
                {
                    double pwi = pwiList[index];
                    totalPWI += pwi;
                    totalPWI2 += (pwi * pwi);
                    numberOfValidBoard++;
                }
            }

            if (numberOfValidBoard < minBoardToIncludeInCpkCompute)
            {
                return NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK;
            }
            pwiListLength = numberOfValidBoard;
            // The out count is set only after the minimum check passes, so early returns leave it
            // at 0.
            numberOfValidBoards = (int)pwiListLength;

            double pwiSquare = 0;
            double Cpk = 0;
            Cpk = totalPWI / pwiListLength;

            pwiSquare = totalPWI * totalPWI;
            double interPriorSquareRoot = Math.Sqrt(((totalPWI2 * pwiListLength) - pwiSquare) / (pwiListLength * pwiListLength));

            Cpk = Math.Abs(Cpk);
            Cpk = (-Cpk) + 100;

            interPriorSquareRoot *= 3;
            // Identical values give σ = 0, and the sentinel is returned instead of dividing by
            // zero.
            if (interPriorSquareRoot == 0)
            {
                Cpk = NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK;
            }
            else
            {
                Cpk /= interPriorSquareRoot;
            }

            result = (float)Cpk;

            return result;
        }

        /// <summary>
        /// Time buckets in the same units as the timestamps passed in. crystalBallStatus is the
        /// working state used during event replay, and JsonIgnore keeps it out of serialized
        /// output.
        /// </summary>
        public class OvenStateTimer
        {
            public long grayTime = 0;
            public long greenTime = 0;
            public long yellowTime = 0;
            public long redTime = 0;

            [Newtonsoft.Json.JsonIgnore]
            public CrystalBallStatus crystalBallStatus = new CrystalBallStatus();
        }

        /// <summary>
        /// A set of flags driven by oven events. Alarm wins over warning, normal means no grey,
        /// alarm or warning flag, and a segment that is neither counts as gray.
        /// </summary>
        public class CrystalBallStatus
        {
            //Normal status
            public bool IsGrey { get; set; }
            public bool IsNormalWarning { get; set; }
            public bool IsNormalAlarm { get; set; }
            public bool IseTPUAlarm { get; set; }

            public bool IsDongleAlarm { get; set; }

            public CrystalBallStatus()
            {
                Clear();
            }

            public void Clear()
            {
                IsGrey = false;
                IsNormalWarning = false;
                IsNormalAlarm = false;
                IseTPUAlarm = false;
                IsDongleAlarm = false;
            }

            /// <summary>
            /// Event types not listed leave every flag unchanged. For ERROR_CODE and
            /// ERROR_CODE_CLEARED, alarmText must be non-null because Contains is called on it.
            /// </summary>
            public void UpdateStatus(int eAlarm, string alarmText)
            {
                switch ((GARDANIXEventType)eAlarm)
                {
                    case GARDANIXEventType.VPDATA_STARTED:
                    case GARDANIXEventType.VPDATA_STOPPED:
                    case GARDANIXEventType.VPDATA_SAMPLING_ENDED:
                        IsGrey = true;
                        break;
                    case GARDANIXEventType.VPDATA_ALARM_CONFIRMATION:
                    case GARDANIXEventType.LOGO_LOST_ALARM_CONFIRMATION:
                    case GARDANIXEventType.VPDATA_MAXPWI:
                    case GARDANIXEventType.VPDATA_MINPWI:
                    case GARDANIXEventType.VPDATA_NOMINALPWI:
                    case GARDANIXEventType.VPDATA_NOMINALALARMPWI:
                    case GARDANIXEventType.VPDATA_MAXALARMPWI:
                    case GARDANIXEventType.VPDATA_MINALARMPWI:
                    case GARDANIXEventType.LOCAL_ALARM_CONFIRMATION:
                    case GARDANIXEventType.ETPU_ALARM_CONFIRMATION:
                        IsNormalAlarm = true;
                        break;
                    case GARDANIXEventType.PWI_OUT_OF_SPEC_ALARM:
                    case GARDANIXEventType.PWI_OUT_OF_SPEC_NO_BOARD_ALARM:
                    case GARDANIXEventType.PWI_HEAD_COVER_IN_ALARM:
                        IsNormalAlarm = false; //We must turn off alarm to release HOLD until waring is resolved
                        IsNormalWarning = true;
                        break;
                    // These events clear warning, alarm and grey but leave the eTPU and dongle
                    // flags set. THERMOCOUPLE_DATA_DETECTED is also the synthetic first event of
                    // every replayed run, so each run starts in the normal state.
                    case GARDANIXEventType.VPDATA_PAUSED:
                    case GARDANIXEventType.VPDATA_SAMPLING_DELAYED:
                    case GARDANIXEventType.VPDATA_WAITING_TO_CONFIRM_PAUSED:
                    case GARDANIXEventType.PWI_OUT_OF_SPEC_HOLD:
                    case GARDANIXEventType.THERMOCOUPLE_DATA_DETECTED:
                    case GARDANIXEventType.RECOVER_FROM_SYSTEM_SHUT_DOWN:
                        IsNormalWarning = false;
                        IsNormalAlarm = false;
                        IsGrey = false;
                        break;
                    // Text containing "H1", "H2" or "H7" sets the eTPU alarm, and any other error
                    // text sets the dongle alarm.
                    case GARDANIXEventType.ERROR_CODE: //A part contain error code. In this case, this a must be eTPU/Dongle error alarm
                        if ( (alarmText.Contains("H1") || alarmText.Contains("H2") || alarmText.Contains("H7"))) //Excetion eTPU&Dongle Error
                        {
                            IseTPUAlarm = true;
                        }
                        else
                        {
                            IsDongleAlarm = true;
                        }
                        break;
                    // Clearing text containing "eTPU" clears the eTPU flag; any other text clears
                    // the dongle flag.
                    case GARDANIXEventType.ERROR_CODE_CLEARED:
                        if (alarmText.Contains("eTPU"))
                        {
                            IseTPUAlarm = false;
                        }
                        else
                        {
                            IsDongleAlarm = false;
                        }
                        break;
                    default:
                        break;
                }
            }

            public bool IsAlarm()
            {
                return IseTPUAlarm || IsDongleAlarm || IsNormalAlarm;
            }

            public bool IsWarning()
            {
                return IsNormalWarning;
            }

            public bool IsNormal()
            {
                return !IsGrey && !IsAlarm() && !IsWarning();
            }
        }

        /// <summary>
        /// Each run is replayed from cleared flags, and its colored times add to the shared
        /// buckets. grayTime is then overwritten with the rest of the window, so gaps between runs
        /// count as gray. For example, a window of 0 to 100 with 30 green, 10 red and 0 yellow
        /// gives 60 gray. An empty run list makes the whole window gray.
        /// </summary>
        public OvenStateTimer CalculateOvenStateTimestamp(List<VPProductionRunHeaderInfo> productionRunList, long beginTimestamp, long endTimestamp)
        {
            OvenStateTimer ovenStateTimer = new OvenStateTimer() { grayTime = 0, greenTime = 0, yellowTime = 0, redTime = 0 };
            if (productionRunList.Any())
            {
                foreach (VPProductionRunHeaderInfo productionRun in productionRunList)
                {// Clear and calculate  start wihth "gray time"
                    ovenStateTimer.crystalBallStatus.Clear();
                    CalculateOvenStateTimestamp(productionRun, beginTimestamp, endTimestamp, ref ovenStateTimer);
                }

            }
            //The gray time is the endTimestamp.. since this only correct calcualte of single production run.. I meed do the following
            ovenStateTimer.grayTime = endTimestamp - beginTimestamp - (ovenStateTimer.greenTime + ovenStateTimer.redTime + ovenStateTimer.yellowTime);

            return ovenStateTimer;
        }

        /// <summary>
        /// Events after the window end are dropped. A synthetic start event at vpStartTime and a
        /// synthetic end event at the earlier of lastUpdatedTime and endTimestamp are then added
        /// around the run's events.
        /// </summary>
        private void CalculateOvenStateTimestamp(VPProductionRunHeaderInfo productionRun, long beginTimestamp, long endTimestamp, ref OvenStateTimer ovenStateTimer)
        {

            var eventList = productionRun.EvenList;
            eventList = eventList.Where(p => p.currentTime <= endTimestamp).ToList();

            EventInfo eventUnknownBegin = new EventInfo { currentTime = productionRun.vpStartTime, eventType = (int)GARDANIXEventType.THERMOCOUPLE_DATA_DETECTED };
            eventList.Insert(0, eventUnknownBegin);

            EventInfo eventUnknownEnd = new EventInfo { currentTime = Math.Min(productionRun.lastUpdatedTime, endTimestamp), eventType = (int)GARDANIXEventType.VPDATA_SAMPLING_ENDED };
            eventList.Add(eventUnknownEnd);

            // Times before the window are raised to beginTimestamp, so segments before the window
            // have zero length. For example, with a window starting at 100, a run starting at 50,
            // an out-of-spec alarm event at 120 and an end at 200, the time from 100 to 120 is
            // green and from 120 to 200 is yellow. The raised times are written into the EventInfo
            // objects, which the run's own event list also references.
            eventList[0].currentTime = Math.Max(eventList[0].currentTime, beginTimestamp);
            ovenStateTimer.crystalBallStatus.UpdateStatus(eventList[0].eventType, eventList[0].eventText);
            for (int index = 1; index < eventList.Count; index++)
            {
                eventList[index].currentTime = Math.Max(eventList[index].currentTime, beginTimestamp);
                UpdateStatTimestamp2(eventList[index - 1], eventList[index], ref ovenStateTimer);
            }

            // Only the synthetic events are removed, and only from the local copy made by ToList.
            eventList.RemoveAt(0);
            eventList.RemoveAt(eventList.Count - 1);
        }

        /// <summary>
        /// Colors the segment from event1 by FindEventColorForSummary. UNKNOWN reuses the color
        /// carried in curStat, and any other color replaces curStat. Colors other than fine,
        /// warning and alarm count as gray.
        /// </summary>
        private static void UpdateStatTimestamp(EventInfo event1, EventInfo event2, ref VPAlarm.eAlarmState curStat, ref OvenStateTimer ovenStatusTimer)
        {
            long timeStamp = Math.Max(0, event2.currentTime - event1.currentTime);

            VPAlarm.eAlarmState es = VPAlarm.FindEventColorForSummary(event1.eventType);
            // eAlarmState.UNKNOWN means there is no special color for the event type.
            if (es == VPAlarm.eAlarmState.UNKNOWN)
            {
                es = curStat;
            }
            else
            {
                // Keep track of the prior stat
                curStat = es;
            }

            switch (es)
            {
                case VPAlarm.eAlarmState.FINE:
                    ovenStatusTimer.greenTime += timeStamp;
                    break;
                case VPAlarm.eAlarmState.WARNING:
                    ovenStatusTimer.yellowTime += timeStamp;
                    break;
                case VPAlarm.eAlarmState.ALARM:
                    ovenStatusTimer.redTime += timeStamp;
                    break;
                default:
                    ovenStatusTimer.grayTime += timeStamp;
                    break;
            }
        }

        /// <summary>
        /// The segment from event1 to event2 is colored by the flags as they stand after event1 and
        /// all earlier events. Only then is event2 applied, so each event colors the time that
        /// follows it. A negative gap counts as zero.
        /// </summary>
        private static void UpdateStatTimestamp2(EventInfo event1, EventInfo event2, ref OvenStateTimer ovenStatusTimer)
        {
            long timeStamp = Math.Max(0, event2.currentTime - event1.currentTime);
            VPAlarm.eAlarmState es = VPAlarm.FindEventColorForSummary(event1.eventType);

            if (ovenStatusTimer.crystalBallStatus.IsAlarm())
                ovenStatusTimer.redTime += timeStamp;
            else if (ovenStatusTimer.crystalBallStatus.IsWarning())
                ovenStatusTimer.yellowTime += timeStamp;
            else if (ovenStatusTimer.crystalBallStatus.IsNormal())
                ovenStatusTimer.greenTime += timeStamp;
            else
                ovenStatusTimer.grayTime += timeStamp;
            ovenStatusTimer.crystalBallStatus.UpdateStatus(event2.eventType, event2.eventText);
        }

        /// <summary>
        /// Acts as its own lock object, so it must be assigned before RegisterOvenComputer or
        /// RemoveOvenCompture is called.
        /// </summary>
        public List<OvenComputer> OvenComputerList { get; set; }

        /// <summary>
        /// A computer ID already in the list is ignored, and its first IssuedUtc is kept.
        /// </summary>
        public void RegisterOvenComputer(string comptureID)
        {
            lock (OvenComputerList)
            {
                if (!OvenComputerList.Any((o) => { return o.ComputerID == comptureID; }))
                {
                    OvenComputerList.Add(new OvenComputer { ComputerID = comptureID, IssuedUtc = DateTime.UtcNow });
                }
            }
        }

        /// <summary>
        /// Removes the first entry with this ID. An ID that is not in the list leaves the list
        /// unchanged.
        /// </summary>
        public void RemoveOvenCompture(string computerID)
        {
            lock (OvenComputerList)
            {
                var computer = OvenComputerList.FirstOrDefault((o) => { return o.ComputerID == computerID; });
                if (computer != null)
                {
                    OvenComputerList.Remove(computer);
                }
            }
        }
    }


}
