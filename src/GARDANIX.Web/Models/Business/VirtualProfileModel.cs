/*
 * Serves virtual-profile (VP) and production-run data to the web layer. It searches by barcode,
 * product, lot ID or run, loads single runs and VP boards, and builds SPC chart statistics. Most
 * data work goes to the KICVPDataManagers instance made in the constructor, and this class then
 * reshapes the result. Every run search ends in CreateProductionRunSearchResult, which clamps PWI
 * values, rechecks each run's unloaded flag against runs live on ovens, and wraps the data with
 * filter lists and pagination. SPC charts come from CollectStatistic gathering per-board, per-TC
 * statistics before SpecsForSPCChart.Calculate runs. The Cpk setting getters need
 * GARDANIX2000ReadOnlyIni assigned first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GARDANIX.Web.Models.Business
{
    /// <summary>
    /// Model to assist with Virtual Profile.
    /// </summary>
    public class VirtualProfileModel : ProfileModel
    {
        /// <summary>
        /// Chooses which BoardInfo fields GetProductionRunReport keeps on each board.
        /// PRODUCTION_RUN_REPORT keeps oven, O2, conveyor and vacuum fields for the report list.
        /// SPC_CHART keeps identity fields plus the single statistics/PWI array pair that
        /// CollectStatistic reads.
        /// </summary>
        public enum BoardListMode
        {
            PRODUCTION_RUN_REPORT,
            SPC_CHART
        }

        /// <summary>
        /// Created once in the constructor and used by every query in the class; if creating it
        /// fails, the model itself cannot be built.
        /// </summary>
        protected readonly GARDANIXDataBusiness.BusinessLogic.KICVPDataManagers vpDataManager;

        /// <summary>
        /// Source of the Cpk settings; the constructor leaves it null, so it must be assigned
        /// through the property before the Cpk getters are called, otherwise they return false or
        /// -1 without reading anything.
        /// </summary>
        private GARDANIXFileIO.Config.GARDANIX2000ReadOnlyIni gardanix2000ReadOnlyIni;
        public GARDANIXFileIO.Config.GARDANIX2000ReadOnlyIni GARDANIX2000ReadOnlyIni
        {
            get => gardanix2000ReadOnlyIni;
            set => gardanix2000ReadOnlyIni = value;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public VirtualProfileModel()
        {
            // The INI stays unset here; only the public property gives it a value.
            gardanix2000ReadOnlyIni = null;
            try
            {
                vpDataManager = new GARDANIXDataBusiness.BusinessLogic.KICVPDataManagers();
            }
            catch (GARDANIXDataStructure.GARDANIXException)
            {
                // A GARDANIXException passes through unchanged; the bare throw keeps its original
                // stack trace.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped, so callers of the constructor and the search
                // methods only need to catch GARDANIXException.
                throw new GARDANIXDataStructure.GARDANIXException(ex);
            }
        }

        /// <summary>
        /// Plain pass-through; unlike the search methods, it does not wrap exceptions.
        /// </summary>
        public List<string> GetCompensationVPList(IEnumerable<string> listOfVPID)
        {
            return vpDataManager.GetCompensationVPList(listOfVPID);
        }

        /// <summary>
        /// Returns an anonymous object with data, pagination and two production-run entries. A null
        /// barcodeSearch gives an empty page without querying the data manager.
        /// </summary>
        public object SearchVPByBarcode(DataLayer.VTApiRequestObject clientRequest)
        {
            object result = null;
            try
            {
                // The value 1 only survives when barcodeSearch is null, because Barcodesearch's
                // out parameter replaces it otherwise; pagination then reports one total item on a
                // page holding zero boards.
                var totalProfile = 1;
                var totalPage = 0;
                var pageIndex = 0;
                // Page size is fixed at PAGE_SIZE50 here; the page index, orderBy and asc come
                // straight from the request.
                var lstData = clientRequest.filter.barcodeSearch == null ? new List<GARDANIXDataStructure.BoardInfo>() : vpDataManager
                                    .Barcodesearch(clientRequest.filter.barcodeSearch, clientRequest.pagination.pageIndex, Models.Constants.PAGE_SIZE50,
                            clientRequest.pagination.orderBy, clientRequest.pagination.asc, out totalProfile).ToList();
                if (lstData != null)
                {
                    // Create CVPIDList for production level testing.(cpk sum)
                    var cvpIDList = lstData.Select(b => b.vpID.ToString());

                    // Limit the max pwi
                    foreach (GARDANIXDataStructure.BoardInfo board in lstData)
                    {                                   
                        // Each board's highest PWI is clamped before it is sent, and the result is
                        // cast back to fit the float field.
                        board.displayHighestPWI = (float)GARDANIXUtility.GARDANIXDataUtility.LimitTheMaxPWI(board.displayHighestPWI);
                    }

                    object productionRunInfoList = null;
                    object productionRunInfoTotalCount = null;
                    
                    // Total pages come from the total match count and the same PAGE_SIZE50 used in
                    // the query, and the requested index is then evaluated against that page
                    // count, so the two stay consistent.
                    totalPage = Utility.KICHUBUtility.CalculateTotalPage(totalProfile, Models.Constants.PAGE_SIZE50);
                    pageIndex = Utility.KICHUBUtility.CalculatePageIndex(clientRequest.pagination.pageIndex, totalPage);
                    result = new
                    {
                        data = lstData,
                        totalProductionRunInfo = productionRunInfoTotalCount,
                        pagination = Utility.KICHUBUtility.CreatePagination(pageIndex, totalPage, lstData.Count, totalProfile),
                        productionRunInfo = productionRunInfoList
                    };
                }
            }
            catch (GARDANIXDataStructure.GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXDataStructure.GARDANIXException(ex);
            }
            return result;
        }

        public GARDANIXDataStructure.BoardInfo SearchVPByExactlyBarcode(string barcode)
        {
            // Stays null when no board matches, so callers must handle a null result.
            GARDANIXDataStructure.BoardInfo result = null;
            try
            {
                var totalProfile = 0;
                // Exact lookup uses the first page with no ordering, keeps only the first row, and
                // discards the total count.
                result = vpDataManager
                                    .Barcodesearch(barcode, 0, Models.Constants.PAGE_SIZE50,
                                    null, false, out totalProfile).FirstOrDefault();
            }
            catch (GARDANIXDataStructure.GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXDataStructure.GARDANIXException(ex);
            }
            return result;
        }
        public object SearchProductionRunGroupByProduct(DataLayer.VTApiRequestObject clientRequest)
        {            
            // The flag is read once at entry, so the three later checks agree and the Stop calls
            // never hit a stopwatch that was never started.
            var writelog = GARDANIXUtility.PerformanceLog.IsWriteLog;
            Stopwatch stopWatch = null;
            Stopwatch stopWatch2 = null;
            object returnValue = null;
            try
            {
                if (writelog)
                    stopWatch = Stopwatch.StartNew();

                // The product grouping always pages at PAGE_SIZE50; it has no print mode, unlike
                // the lot ID and run searches.
                GARDANIXDataStructure.ProductionSearch productionSearch = vpDataManager.SearchLotIDStepProduct(
                    clientRequest.filter.productList,
                    clientRequest.filter.customerList,
                    clientRequest.filter.minStartTime,
                    clientRequest.filter.maxStartTime,
                    clientRequest.pagination.pageIndex,
                    clientRequest.filter.searchText,
                    clientRequest.pagination.asc,
                    clientRequest.pagination.orderBy,
                    Models.Constants.PAGE_SIZE50);

                if (writelog)
                {
                    // DB time and result-shaping time are measured separately, and both are
                    // written in milliseconds to one performance-log line.
                    stopWatch.Stop();
                    stopWatch2 = Stopwatch.StartNew();
                }

                returnValue = CreateProductionRunSearchResult(productionSearch, clientRequest);


                if (writelog)
                {
                    stopWatch2.Stop();
                    GARDANIXUtility.LogManager.WritePerformanceLog($"Run Search Step Product | DB:{stopWatch.ElapsedMilliseconds} Display:{stopWatch2.ElapsedMilliseconds}");
                }
            }
            catch (GARDANIXDataStructure.GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXDataStructure.GARDANIXException(ex);
            }
            return returnValue;
        }

        public object SearchProductionRunGroupByLotID(DataLayer.VTApiRequestObject clientRequest)
        {
            object returnValue = null;
            try
            {
                int pageSize;
                // For printing, the page size becomes int.MaxValue so every matching run arrives
                // in a single page.
                if (!clientRequest.extraOption.forPrint)
                {
                    pageSize = Models.Constants.PAGE_SIZE50;
                }
                else
                {
                    pageSize = int.MaxValue;
                }
                // Lot ID grouping also filters by product and customer lists and by a start-time
                // range.
                GARDANIXDataStructure.ProductionSearch productionSearch = vpDataManager.SearchLotIDStepLotID(
                    clientRequest.filter.lotIDList,
                    clientRequest.filter.productList,
                    clientRequest.filter.customerList,
                    clientRequest.filter.minStartTime,
                    clientRequest.filter.maxStartTime,
                    clientRequest.pagination.pageIndex,
                    clientRequest.filter.searchText,
                    clientRequest.pagination.asc,
                    clientRequest.pagination.orderBy,
                    pageSize);

                returnValue = CreateProductionRunSearchResult(productionSearch, clientRequest);

            }
            catch (GARDANIXDataStructure.GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXDataStructure.GARDANIXException(ex);
            }
            return returnValue;
        }
        public object SearchProductionRun(DataLayer.VTApiRequestObject clientRequest)
        {
            object result = null;
            try
            {
                int pageSize;
                // Same print rule as the lot ID search: forPrint means every match on one page,
                // otherwise PAGE_SIZE50.
                if (!clientRequest.extraOption.forPrint)
                {
                    pageSize = Models.Constants.PAGE_SIZE50;
                }
                else
                {
                    pageSize = int.MaxValue;
                }
                // Adds process window and oven filters, and getSummaryAllRuns is passed on to the
                // data manager.
                GARDANIXDataStructure.ProductionSearch productionSearch = vpDataManager.SearchProductionRun(
                    clientRequest.filter.productList,
                    clientRequest.filter.minStartTime,
                    clientRequest.filter.maxStartTime,
                    clientRequest.filter.processWindowList,
                    clientRequest.filter.ovenIDList,
                    clientRequest.filter.lotIDList,
                    clientRequest.pagination.pageIndex,
                    clientRequest.filter.searchText,
                    clientRequest.pagination.asc,
                    clientRequest.pagination.orderBy,
                    pageSize,
                    clientRequest.extraOption.getSummaryAllRuns);
                // The summary is optional. When it is present, its overall min/max PWI and each
                // per-run pair are clamped, which assumes RunMinMaxPWIList is non-null whenever
                // RunSummary is.
                if(productionSearch.RunSummary != null)
                {
                    productionSearch.RunSummary.maxLiveVPPWI = (float)GARDANIXUtility.GARDANIXDataUtility.LimitTheMaxPWI(productionSearch.RunSummary.maxLiveVPPWI);
                    productionSearch.RunSummary.minLiveVPPWI = (float)GARDANIXUtility.GARDANIXDataUtility.LimitTheMaxPWI(productionSearch.RunSummary.minLiveVPPWI);
                    foreach(GARDANIXDataStructure.RunMinMaxPWI runPWI in productionSearch.RunSummary.RunMinMaxPWIList)
                    {
                        runPWI.maxLiveVPPWI = (float)GARDANIXUtility.GARDANIXDataUtility.LimitTheMaxPWI(runPWI.maxLiveVPPWI);
                        runPWI.minLiveVPPWI = (float)GARDANIXUtility.GARDANIXDataUtility.LimitTheMaxPWI(runPWI.minLiveVPPWI);
                    }
                }

                result = CreateProductionRunSearchResult(productionSearch, clientRequest);
            }
            catch (GARDANIXDataStructure.GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXDataStructure.GARDANIXException(ex);
            }
            return result;
        }
        public List<GARDANIXDataStructure.RunMinMaxPWI> GetSummaryRunSearch(string productName, string lotID, string customers, long? minVpDataStartTime, long? maxVpDataStartTime)
        {
            try
            {
                // Customers arrive here as one string rather than a list; the exceptions are
                // wrapped like those of the searches.
                return vpDataManager.GetSummaryRunSearch(
                    productName,
                    lotID,
                    customers,
                    minVpDataStartTime,
                    maxVpDataStartTime);
            }
            catch (GARDANIXDataStructure.GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXDataStructure.GARDANIXException(ex);
            }
        }
        /// <summary>
        /// Shapes any ProductionSearch into the client payload. It returns null when the search or
        /// its header list is null.
        /// </summary>
        private object CreateProductionRunSearchResult(GARDANIXDataStructure.ProductionSearch productionSearch, DataLayer.VTApiRequestObject clientRequest)
        {
            object result = null;
            if (productionSearch != null && productionSearch.VPProductionRunHeaderInfos != null)
            {                
                // The combined flag starts true and becomes false at the first run still loaded,
                // then stays false. Example: runs [true, false, true] give true, false, false. An
                // empty header list leaves it true.
                bool isVPUnloaded = true;
                // The live-run list is fetched once per call rather than per header, because each
                // live oven costs a production-run ID lookup.
                var runningProductionRunIDList = GetRunningProductionRunIDList();
                foreach (var runHeader in productionSearch.VPProductionRunHeaderInfos)
                {
                    // Only headers stored as not unloaded are rechecked; see RecheckVPUnload for
                    // the rule.
                    runHeader.vpUnloaded = RecheckVPUnload(runHeader.vpUnloaded, runHeader.productionRunID.ToString(), runningProductionRunIDList);
                    runHeader.maxLiveVPPWI = (float)GARDANIXUtility.GARDANIXDataUtility.LimitTheMaxPWI(runHeader.maxLiveVPPWI);
                    runHeader.minLiveVPPWI = (float)GARDANIXUtility.GARDANIXDataUtility.LimitTheMaxPWI(runHeader.minLiveVPPWI);
                    if (isVPUnloaded)
                        isVPUnloaded = runHeader.vpUnloaded;
                }
                // A separate pass replaces a missing last-updated time (0) with the VP start time,
                // so the client always gets a usable time.
                foreach (var runHeader in productionSearch.VPProductionRunHeaderInfos)
                {
                    if (runHeader.lastUpdatedTime == 0)
                    {
                        runHeader.lastUpdatedTime = runHeader.vpStartTime;
                    }
                }

                // The pagination math uses PAGE_SIZE50 whatever page size the query used.
                var totalProfile = productionSearch.TotalProfile;
                var totalPage = Utility.KICHUBUtility.CalculateTotalPage(totalProfile, Models.Constants.PAGE_SIZE50);
                var pageIndex = Utility.KICHUBUtility.CalculatePageIndex(clientRequest.pagination.pageIndex, totalPage);
                // Each filter option string is wrapped as an object with a content property, and
                // the overall vpUnloaded flag goes alongside the run summary.
                result = new
                {
                    data = productionSearch.VPProductionRunHeaderInfos,
                    filter = new
                    {
                        customerList = productionSearch.CustomerNames.Select(c => new { content = c }),
                        productList = productionSearch.ProductNames.Select(c => new { content = c }),
                        lotIDList = productionSearch.LotIDs.Select(c => new { content = c }),
                        ovenIDList = productionSearch.OvenNames.Select(c => new { content = c }),
                        processWindowList = productionSearch.ProcessWindowNames.Select(c => new { content = c }),
                    },
                    pagination = Utility.KICHUBUtility.CreatePagination(pageIndex, totalPage, productionSearch.VPProductionRunHeaderInfos.Count, totalProfile),
                    summary = productionSearch.RunSummary,
                    vpUnloaded = isVPUnloaded
                };
            }

            return result;
        }
        public async Task<GARDANIXDataStructure.SPC.ProductionRunSPCInfor> GetProductionRunSPCChart(string productionRunID)
        {
            // The result object is created here with an empty process window spec, and
            // GetProductionRunSPC fills both in place.
            GARDANIXDataStructure.SPC.ProductionRunSPCInfor productionRunForSPCChart = new GARDANIXDataStructure.SPC.ProductionRunSPCInfor();
            productionRunForSPCChart.ProcessWindow = new GARDANIXPredictionCrossPlatform.CPFProcessWindowSpec();
            // Guid.Parse throws FormatException for a malformed ID, and this method does not wrap
            // that exception.
            await vpDataManager.GetProductionRunSPC(Guid.Parse(productionRunID), productionRunForSPCChart);            

            // Same fallback as the search results: a zero last-updated time takes the VP start
            // time.
            if(productionRunForSPCChart.LastUpdatedTime == 0)
            {
                productionRunForSPCChart.LastUpdatedTime = productionRunForSPCChart.VPStartTime;
            }

            return productionRunForSPCChart;
        }

        /// <summary>
        /// Get a production run with its events and its boards, reduced to what the board list mode shows.
        /// </summary>
        /// <param name="productionRunID">Production Run ID</param>
        /// <param name="boardListMode">Board List Mode</param>
        public GARDANIXDataStructure.VPDataHeaderStruct GetProductionRunReport(string productionRunID, BoardListMode boardListMode, out List<GARDANIXDataStructure.EventInfo> eventInfos, out bool isVPUnloaded)
        {
            // Loads the run header and its events, then replaces boardInfoList with slimmed
            // copies. The unloaded flag is set to false here without the live-oven recheck that
            // the search results get.
            GARDANIXDataStructure.VPDataHeaderStruct vpDataHeaderStruct = vpDataManager.GetProductionRun(Guid.Parse(productionRunID), out eventInfos);
            isVPUnloaded = false;
            if (boardListMode == BoardListMode.SPC_CHART)
            {
                // SPC mode keeps only the compensated or only the predicted array pair, chosen by
                // the profile's useCompensationFactorForBaseline; CollectStatistic reads the same
                // pair under the same flag.
                vpDataHeaderStruct.boardInfoList = OptimizeBoardListForSPC(vpDataHeaderStruct.boardInfoList, vpDataHeaderStruct.pxStructure.useCompensationFactorForBaseline);
            }
            else
            {
                vpDataHeaderStruct.boardInfoList = OptimizeBoardListForProductionRunReport(vpDataHeaderStruct.boardInfoList);
            }
            return vpDataHeaderStruct;
        }

        /// <summary>
        /// Builds one flag per product TC. TCs below GetRightStartTC are always false, and the rest
        /// copy checkedFlag from the ZONES section spec. Example: 6 TCs with right start 2 give
        /// false, false, then the flags of TCs 2 to 5.
        /// </summary>
        public List<bool> GetTCCheckedFlagList(GARDANIXDataStructure.MainProfileInterface mainProfile)
        {
            var rightStartTC = Utility.MainProfileUtility.GetRightStartTC(mainProfile);
            var tcCheckedFlagList = new List<bool>();
            for (var i = 0; i < mainProfile.numberOfProductTCs; i++)
            {
                bool checkedFlag;
                if (i < rightStartTC)
                {
                    checkedFlag = false;
                }
                else
                {
                    checkedFlag = mainProfile.processWindowSpecs.processSpecTCForSections[(int)GARDANIXDataStructure.SectionType.ZONES][i].checkedFlag;
                }
                tcCheckedFlagList.Add(checkedFlag);
            }
            return tcCheckedFlagList;
        }
        /// <summary>
        /// Get Specs And Statistics For SPC Chart
        /// </summary>
        /// <param name="productionRunID">Production Run ID</param>
        /// <returns><see cref="DataClasses.SpecsForSPCChart"/></returns>
        public async Task<DataClasses.SpecsForSPCChart> GetSPCChart(string productionRunID, string userName)
        {
            // The unit converter follows the user's language, loads the unit settings, and is set
            // to convert from stored units; it is disposed when the chart is done.
            var userLanguage = GetUserLanguageByUserName(userName);
            using (var gardanixUnitConvertor = new GARDANIX.Web.Models.Taltatia.GARDANIXUnitConvertor(userLanguage))
            {
                gardanixUnitConvertor.GetUnitSetting();
                gardanixUnitConvertor.IsConvertFrom = true;
                GARDANIXDataStructure.SPC.ProductionRunSPCInfor productionRunForSPCChart = await GetProductionRunSPCChart(productionRunID);
                var rightStartTC = Utility.MainProfileUtility.GetRightStartTC(productionRunForSPCChart);
                DataClasses.SpecsForSPCChart specsForSPCChart = new DataClasses.SpecsForSPCChart(rightStartTC)
                {
                    ProductionRunSPC = productionRunForSPCChart
                };
                // One mapping, built from the run's process window, serves every board of the run.
                DataClasses.ProcessSpecInVPMapping processSpecInVPMapping = new DataClasses.ProcessSpecInVPMapping();
                processSpecInVPMapping.Init(productionRunForSPCChart.ProcessWindow);
                // Statistics for every board collect into specsForSPCChart.SpecForSPCChartList
                // before Calculate runs over them.
                foreach (var board in productionRunForSPCChart.Boards)
                {
                    CollectStatistic(specsForSPCChart, board, processSpecInVPMapping, gardanixUnitConvertor);
                }
                var useStandardDeviationFormula = GetUseStandardDeviationFormula();
                // Passes true and 0 where the multi-profile overload passes the first profile's
                // prophetEnabled and the ZONES section index.
                await specsForSPCChart.Calculate(useStandardDeviationFormula, productionRunForSPCChart.ProcessWindow, true, 0, gardanixUnitConvertor);

                return specsForSPCChart;               
            }            
        }
        /// <summary>
        /// Builds one SPC chart from separate profiles, each treated as one board. The first
        /// profile is the reference for chartability, header fields and the final process window.
        /// If the check finds profiles that cannot be charted together, the loop stops and null is
        /// returned.
        /// </summary>
        public async Task<DataClasses.SpecsForSPCChart> GetSPCChart(List<string> profileIDList, string userName, bool isNeedToCheckChartable)
        {
            bool isChartable = true;
            bool isFirstMainProfile = true;
            GARDANIXDataStructure.MainProfileInterface compareMainProfile = null;
            SPCChartableChecking sPCChartableChecking = null;
            DataClasses.SpecsForSPCChart specsForSPCChart = null;
            if (isNeedToCheckChartable)
            {                
                // The checker exists only when checking is asked for; both uses of it below are
                // behind the same flag.
                sPCChartableChecking = new SPCChartableChecking();
                sPCChartableChecking.Init();
            }
            var userLanguage = GetUserLanguageByUserName(userName);
            using (var gardanixUnitConvertor = new GARDANIX.Web.Models.Taltatia.GARDANIXUnitConvertor(userLanguage))
            {
                gardanixUnitConvertor.GetUnitSetting();
                gardanixUnitConvertor.IsConvertFrom = true;
                DataClasses.ProcessSpecInVPMapping boardProcessSpecInVPMapping = new DataClasses.ProcessSpecInVPMapping();
                int rightStartOfBoard = 0;
                // One BoardInfo is reused for every profile; each iteration fills it with
                // ConvertSpecOfProfileToSpecOfBoard and consumes it with CollectStatistic before
                // the next profile overwrites it.
                GARDANIXDataStructure.BoardInfo resultBoard = new GARDANIXDataStructure.BoardInfo();
                foreach (string profileID in profileIDList)
                {
                    GARDANIXDataStructure.MainProfileInterface mainProfile = new GARDANIXPredictionCrossPlatform.CMainProfileStructure();
                    GetMainProfile(Guid.Parse(profileID), ref mainProfile);
                    if (isFirstMainProfile)
                    {
                        isFirstMainProfile = false;
                        compareMainProfile = mainProfile;
                    }
                    if (isNeedToCheckChartable)
                    {
                        // The first profile is compared with itself; each later one is compared
                        // with that first profile.
                        sPCChartableChecking.CheckIfChartableForEachProfiles(compareMainProfile, mainProfile);
                        isChartable = sPCChartableChecking.IsChartable();
                        if (!isChartable)
                            break;
                    }

                    // Each profile is recalculated in place through ref, by auto-prediction or by
                    // MVP depending on mvpEnable, before its statistics are read.
                    if (!mainProfile.mvpEnable)
                    {
                        RunAutoPrediction(userName, ref mainProfile);                        
                    }
                    else
                    {
                        CalculateMVP(userName, ref mainProfile);
                    }

                    if (specsForSPCChart == null)
                    {
                        // The right-start TC comes from the first processed profile and is reused
                        // for every later profile's board conversion.
                        rightStartOfBoard = Utility.MainProfileUtility.GetRightStartTC(mainProfile);
                        specsForSPCChart = new DataClasses.SpecsForSPCChart(rightStartOfBoard)
                        {
                            ProductionRunSPC = new GARDANIXDataStructure.SPC.ProductionRunSPCInfor()
                            {
                                VPStartTime = (long)mainProfile.profileStartTime,
                                LastUpdatedTime = (long)mainProfile.lastModified,
                                LiveVPBoardCount = 0,
                                ProcessWindow = null,
                                MVPBaselineEnable = mainProfile.mvpBaselineEnable,
                                MVPEnable = mainProfile.mvpEnable,
                                NumberOfProductTCs = mainProfile.numberOfProductTCs,
                                ProcessWindowName = mainProfile.processWindowSpecs.processSpecName,
                                ProductName = mainProfile.productName,
                                ThermalProcessType = mainProfile.thermalProcessType,
                                UseCompensationFactorForBaseline = mainProfile.useAlternateFormulaForCompensation,
                                OvenName = mainProfile.ovenName,
                                ProphetEnabled = mainProfile.prophetEnabled,
                                TCLabels = mainProfile.productTCLabels,
                                TCUsed = mainProfile.tcUsed,
                                TCValid = mainProfile.tcValid,
                                VPUnloaded = true,
                            }
                        };
                    }
                    boardProcessSpecInVPMapping.ConvertSpecOfProfileToSpecOfBoard(mainProfile, (int)GARDANIXDataStructure.SectionType.ZONES, rightStartOfBoard, resultBoard);
                    // The header spans all profiles: earliest start and latest modification.
                    // Example: starts 100 and 80 give 80, and LiveVPBoardCount ends equal to the
                    // number of profiles processed.
                    specsForSPCChart.ProductionRunSPC.VPStartTime = Math.Min(specsForSPCChart.ProductionRunSPC.VPStartTime, (long)mainProfile.profileStartTime);
                    specsForSPCChart.ProductionRunSPC.LastUpdatedTime = Math.Max(specsForSPCChart.ProductionRunSPC.LastUpdatedTime, (long)mainProfile.lastModified);
                    specsForSPCChart.ProductionRunSPC.LiveVPBoardCount++;
                    // CollectStatistic reads ProcessWindow from the header, so it must point at
                    // this profile's specs, and the mapping must be reinitialised from them,
                    // before collecting.
                    specsForSPCChart.ProductionRunSPC.ProcessWindow = mainProfile.processWindowSpecs;
                    boardProcessSpecInVPMapping.Init(mainProfile.processWindowSpecs);
                    CollectStatistic(specsForSPCChart, resultBoard, boardProcessSpecInVPMapping, gardanixUnitConvertor);
                }
                // After the loop the header goes back to the reference profile's specs, which
                // Calculate also uses.
                specsForSPCChart.ProductionRunSPC.ProcessWindow = compareMainProfile.processWindowSpecs;
                if (isChartable)
                {
                    var useStandardDeviationFormula = GetUseStandardDeviationFormula();
                    await specsForSPCChart.Calculate(useStandardDeviationFormula, compareMainProfile.processWindowSpecs, compareMainProfile.prophetEnabled, (int)GARDANIXDataStructure.SectionType.ZONES, gardanixUnitConvertor);
                }
                else
                {
                    specsForSPCChart = null;//somthing was wrong
                }
            }
            return specsForSPCChart;
        }
        /// <summary>
        /// Walks product TCs from the right-start TC up to NumberOfProductTCs. A TC consumes a
        /// channel only when both TCUsed and TCValid are 1, and channelCount indexes the board's
        /// packed arrays while tcIndex indexes the profile-wide spec. Example: right start 1 and
        /// TCUsed 1,1,0,1 with all valid map TC1 to channel 0 and TC3 to channel 1.
        /// </summary>
        private void CollectStatistic(DataClasses.SpecsForSPCChart specsForSPCChart, GARDANIXDataStructure.BoardInfo board, DataClasses.ProcessSpecInVPMapping specMapping, GARDANIX.Web.Models.Taltatia.GARDANIXUnitConvertor gardanixUnitConvertor)
        {
            var productionRunForSPCChart = specsForSPCChart.ProductionRunSPC;
            var processWindowSpecs = productionRunForSPCChart.ProcessWindow;
            var rightStartTC = Utility.MainProfileUtility.GetRightStartTC(productionRunForSPCChart);
            var numberOfTCs = productionRunForSPCChart.NumberOfProductTCs;
            List<string> tcNames = Utility.MainProfileUtility.GetValidTCNames(productionRunForSPCChart);
            var useCompensationFactorForBaseline = productionRunForSPCChart.UseCompensationFactorForBaseline;
            int channelCount = 0;
            for (int tcIndex = rightStartTC; tcIndex < numberOfTCs; tcIndex++)
            {
                if (productionRunForSPCChart.TCUsed[tcIndex] == 1 && productionRunForSPCChart.TCValid[tcIndex] == 1)
                {
                    float[] boardStatistics;
                    float[] boardPWIs;
                    // The compensated pair is used when the run uses the compensation factor for
                    // its baseline, otherwise the predicted pair; boards slimmed for SPC carry
                    // only the matching pair.
                    if (useCompensationFactorForBaseline)
                    {
                        boardStatistics = board.processSpecsCompensatedStatistics[channelCount];
                        boardPWIs = board.processSpecCompensatedPWIs[channelCount];
                    }
                    else
                    {
                        boardStatistics = board.processSpecPredictedStatistics[channelCount];
                        boardPWIs = board.processSpecPredictedPWIs[channelCount];
                    }
                    DataClasses.SpecInVPBoardManager specOfboard = new DataClasses.SpecInVPBoardManager();
                    specOfboard.Setup(boardStatistics, boardPWIs);
                    // Each used TC adds its specs and this board's values to the chart's spec
                    // list, labelled through tcNames and converted with the user's units.
                    specMapping.GetUsingSpecList(specsForSPCChart.SpecForSPCChartList, processWindowSpecs.processSpecTCForSections[(int)GARDANIXDataStructure.SectionType.ZONES][tcIndex], specOfboard, tcNames, channelCount, board, gardanixUnitConvertor);
                    ++channelCount;
                }
            }
        }
        private List<GARDANIXDataStructure.BoardInfo> OptimizeBoardListForProductionRunReport(List<GARDANIXDataStructure.BoardInfo> orgBoardList)
        {
            // Projects each board onto the report fields only; unlisted members, such as the
            // statistics arrays, keep their defaults, and the highest PWI is clamped.
            return orgBoardList.Select(bo => new GARDANIXDataStructure.BoardInfo()
            {
                barcode = bo.barcode,
                KICprobeType = bo.KICprobeType,
                areMaxAndMinTempsAvailable = bo.areMaxAndMinTempsAvailable,
                boardID = bo.boardID,
                boardIndex = bo.boardIndex,
                boardVPDescription = bo.boardVPDescription,
                cpkSize = bo.cpkSize,
                currentConveyorSpeedAccordingToOven = bo.currentConveyorSpeedAccordingToOven,
                directVARsO2Communication = bo.directVARsO2Communication,
                enableO2MonitorForVP = bo.enableO2MonitorForVP,
                isEvent = bo.isEvent,
                displayHighestPWI = (float)GARDANIXUtility.GARDANIXDataUtility.LimitTheMaxPWI(bo.displayHighestPWI),
                mostRecentWorstCpK = bo.mostRecentWorstCpK,
                o2ForVP = bo.o2ForVP,
                vpID = bo.vpID,
                timeBoardEnteredOven = bo.timeBoardEnteredOven,
                thisIsTheProfiledBoard = bo.thisIsTheProfiledBoard,
                recalculateTimeBoardEnteredOven = bo.recalculateTimeBoardEnteredOven,
                numberOfO2Channels = bo.numberOfO2Channels,
                newConveyorSpeed = bo.newConveyorSpeed,
                lastMeasuredConveyorSpeedDuringProduction = bo.lastMeasuredConveyorSpeedDuringProduction,
                isVacuumOn = bo.isVacuumOn,
                vacuumPosition = bo.vacuumPosition,
                boardEntranceIntoVacuum = bo.boardEntranceIntoVacuum,
                boardExitOutOfVacuum = bo.boardExitOutOfVacuum,
                vacuumTime = bo.vacuumTime,
            }).ToList();
        }
        private List<GARDANIXDataStructure.BoardInfo> OptimizeBoardListForSPC(List<GARDANIXDataStructure.BoardInfo> orgBoardList, bool useCompensationFactorForBaseline)
        {
            // Copies the identity fields, plus the statistics/PWI arrays of the baseline mode in
            // use; the other pair is set to null.
            return orgBoardList.Select(bo => new GARDANIXDataStructure.BoardInfo()
            {
                barcode = bo.barcode,
                boardID = bo.boardID,
                boardIndex = bo.boardIndex,
                isEvent = bo.isEvent,
                displayHighestPWI = (float)GARDANIXUtility.GARDANIXDataUtility.LimitTheMaxPWI(bo.displayHighestPWI),
                mostRecentWorstCpK = bo.mostRecentWorstCpK,
                timeBoardEnteredOven = bo.timeBoardEnteredOven,
                recalculateTimeBoardEnteredOven = bo.recalculateTimeBoardEnteredOven,
                thisIsTheProfiledBoard = bo.thisIsTheProfiledBoard,
                processSpecPredictedStatistics = useCompensationFactorForBaseline == true ? null : bo.processSpecPredictedStatistics,
                processSpecPredictedPWIs = useCompensationFactorForBaseline == true ? null : bo.processSpecPredictedPWIs,
                processSpecsCompensatedStatistics = useCompensationFactorForBaseline == true ? bo.processSpecsCompensatedStatistics : null,
                processSpecCompensatedPWIs = useCompensationFactorForBaseline == true ? bo.processSpecCompensatedPWIs : null,
                vpID = bo.vpID,
            }).ToList();
        } 
        /// <summary>
        /// Get Virtual Profile Data.
        /// </summary>
        /// <param name="vpID">Virtual Profile ID</param>
        /// <param name="boardIndex">Board Index</param>
        public GARDANIXDataStructure.VPDataHeaderStruct GetVPData(string vpID, int boardIndex)
        {            
            // Loads the VP data into a CPFVPData profile, then reduces it to the requested board
            // and recalculates that board.
            GARDANIXDataStructure.MainProfileInterface mainProfile = new GARDANIXPredictionCrossPlatform.CPFVPData();
            GARDANIXDataStructure.VPDataHeaderStruct vpDataHeaderStruct = vpDataManager.GetVPDataForProductionRunByVPID(mainProfile, vpID, (long)boardIndex);
            return CreateCalculatedVPData(vpDataHeaderStruct, boardIndex);
        }
        private GARDANIXDataStructure.VPDataHeaderStruct CreateCalculatedVPData(GARDANIXDataStructure.VPDataHeaderStruct vpDataHeaderStruct, int boardIndex)
        {
            GARDANIXDataStructure.VPDataHeaderStruct newVPDataHeaderStruct = null;
            // Returns null when the header or its board list is missing, or when no board has the
            // requested index.
            if (vpDataHeaderStruct != null && vpDataHeaderStruct.boardInfoList != null)
            {
                GARDANIXDataStructure.BoardInfo insertBoard = vpDataHeaderStruct.boardInfoList.Find(b => b.boardIndex == boardIndex);
                if (insertBoard != null)
                {
                    // Copies the header's scalar settings into a new header whose board list holds
                    // only the matched board.
                    newVPDataHeaderStruct = new GARDANIXDataStructure.VPDataHeaderStruct()
                    {
                        vpDataName = vpDataHeaderStruct.vpDataName,
                        lastUpdatedTime = vpDataHeaderStruct.lastUpdatedTime,
                        vpStartTime = vpDataHeaderStruct.vpStartTime,
                        liveVPDataTotalRecordCount = vpDataHeaderStruct.liveVPDataTotalRecordCount,
                        liveVPBoardCount = vpDataHeaderStruct.liveVPBoardCount,
                        ovenName = vpDataHeaderStruct.ovenName,
                        processSpecName = vpDataHeaderStruct.processSpecName,
                        maxLiveVPPWI = vpDataHeaderStruct.maxLiveVPPWI,
                        minLiveVPPWI = vpDataHeaderStruct.minLiveVPPWI,
                        minimumNumberOfBoardsToIncludeInCpk = vpDataHeaderStruct.minimumNumberOfBoardsToIncludeInCpk,
                        maximumNumberOfBoardsToIncludeInCpk = vpDataHeaderStruct.maximumNumberOfBoardsToIncludeInCpk,
                        GARDANIXHistoryFileHasBeenContinued = vpDataHeaderStruct.GARDANIXHistoryFileHasBeenContinued,
                        startBoardIndexForContinuedVP = vpDataHeaderStruct.startBoardIndexForContinuedVP,
                        KICprobeVariationAllowable = vpDataHeaderStruct.KICprobeVariationAllowable,
                        GARDANIXProbeSensitivity = vpDataHeaderStruct.GARDANIXProbeSensitivity,
                        KICprobeVariationAllowable2 = vpDataHeaderStruct.KICprobeVariationAllowable2,
                        excludeKICprobeTCsBeforeFirstZone = vpDataHeaderStruct.excludeKICprobeTCsBeforeFirstZone,
                        userAskedToExcludeTheseKICprobeTCs = vpDataHeaderStruct.userAskedToExcludeTheseKICprobeTCs,
                        lotID = vpDataHeaderStruct.lotID,
                        maxBoardIndex = vpDataHeaderStruct.maxBoardIndex,
                        minBoardIndex = vpDataHeaderStruct.minBoardIndex,
                        UseWeightedKP = vpDataHeaderStruct.UseWeightedKP,
                        UseWeightedKPDeviationInTroubleshooting = vpDataHeaderStruct.UseWeightedKPDeviationInTroubleshooting,
                        KPWeightage = vpDataHeaderStruct.KPWeightage,                        
                    };
                    newVPDataHeaderStruct.boardInfoList.Add(insertBoard);
                    newVPDataHeaderStruct.pxStructure = vpDataHeaderStruct.pxStructure;
                    GARDANIXPredictionCrossPlatform.GARDANIXNavigator gardaNixNavigator = new GARDANIXPredictionCrossPlatform.GARDANIXNavigator();
                    // The cast throws InvalidCastException unless pxStructure is a
                    // CMainProfileStructure. The VP is computed from the board's original and new
                    // probe temperatures and conveyor speed, its predicted arrays, and the
                    // header's weighted-KP options.
                    gardaNixNavigator.CalculateVP((GARDANIXPredictionCrossPlatform.CMainProfileStructure)newVPDataHeaderStruct.pxStructure, insertBoard.originalKICprobeTemperaturesUsedForVP, insertBoard.newKICprobeTemperatures, insertBoard.newConveyorSpeed, insertBoard.processSpecPredictedStatistics, insertBoard.processSpecPredictedPWIs, vpDataHeaderStruct.UseWeightedKP, vpDataHeaderStruct.KPWeightage, VTCalculation.GARDANIXAutoPredictSetting.CompareWeightRatio);
                }
            }

            return newVPDataHeaderStruct;
        }

        public Guid GetProductionRunIDBy(string vpDataName, string productName, string computerID, int laneID)
        {
            // GetRunningProductionRunIDList treats a Guid.Empty result as no matching run.
            return vpDataManager.GetProductionRunIDBy(vpDataName, productName, computerID, laneID);
        }

        public bool LoadCpkComputeSettingFromIni()
        {
            // Without an INI this returns false, not the default true.
            if (gardanix2000ReadOnlyIni == null)
                return false;

            // Default when the key is missing or empty.
            var isWhole = true; // always wholesample

            // load setting from gardanix.ini
            string checkValue = gardanix2000ReadOnlyIni.IniReadValue(GARDANIXFileIO.Properties.IOResource.GARDANIX_RPI2, GARDANIXFileIO.Properties.IOResource.GARDANIX_CPK_CALC_WHOLE);

            if (!string.IsNullOrEmpty(checkValue))
            {
                // Only the exact text "1" means true; any other non-empty value means false. The
                // result is written back as "1" or "0", so after one call the key always holds a
                // normalized value. Example: "yes" is returned as false and stored as "0".
                isWhole = checkValue.CompareTo("1") == 0;
            }
            gardanix2000ReadOnlyIni.IniWriteValue(GARDANIXFileIO.Properties.IOResource.GARDANIX_RPI2, GARDANIXFileIO.Properties.IOResource.GARDANIX_CPK_CALC_WHOLE, isWhole ? "1" : "0");
            return isWhole;
        }
        public bool GetRPICpkCalculationMethod()
        {
            // Without an INI this returns false, not the default true.
            if (gardanix2000ReadOnlyIni == null)
                return false;

            var isHistoricalSamples = true;

            // load setting from gardanix.ini
            string checkValue = gardanix2000ReadOnlyIni.IniReadValue(GARDANIXFileIO.Properties.IOResource.GARDANIX_RPI2, GARDANIXFileIO.Properties.IOResource.USE_RPI_CPK_CALCULATION_METHOD);

            if (!string.IsNullOrEmpty(checkValue))
            {
                // Same parsing as the whole-sample setting: "1" is true, any other non-empty text
                // is false, and the normalized value is written back.
                isHistoricalSamples = checkValue.CompareTo("1") == 0;
            }
            gardanix2000ReadOnlyIni.IniWriteValue(GARDANIXFileIO.Properties.IOResource.GARDANIX_RPI2, GARDANIXFileIO.Properties.IOResource.USE_RPI_CPK_CALCULATION_METHOD, isHistoricalSamples ? "1" : "0");
            return isHistoricalSamples;
        }

        public Int64 GetMinimumNumberOfBoardsToIncludeInCpk()
        {
            // -1 marks that no INI is available and lies outside the defaults used below.
            if (gardanix2000ReadOnlyIni == null)
                return -1;

            Int64 minimumNumberOfBoards;

            // load setting from gardanix.ini
            string checkValue = gardanix2000ReadOnlyIni.IniReadValue(GARDANIXFileIO.Properties.IOResource.GARDANIX_RPI2, GARDANIXFileIO.Properties.IOResource.MIN_NUMBER_OF_BOARD_TO_INCLUDE_IN_CPK);

            // Missing or non-numeric text falls back to 20; any value that parses, even a negative
            // one, is kept. Either way the value is written back. Example: "abc" returns 20 and
            // stores "20".
            if (!Int64.TryParse(checkValue, out minimumNumberOfBoards))
            {
                minimumNumberOfBoards = 20;
            }
            gardanix2000ReadOnlyIni.IniWriteValue(GARDANIXFileIO.Properties.IOResource.GARDANIX_RPI2, GARDANIXFileIO.Properties.IOResource.MIN_NUMBER_OF_BOARD_TO_INCLUDE_IN_CPK, $"{minimumNumberOfBoards}");
            return minimumNumberOfBoards;
        }

        public Int64 GetMaximumNumberOfBoardsToIncludeInCpk()
        {
            // -1 marks that no INI is available.
            if (gardanix2000ReadOnlyIni == null)
                return -1;

            Int64 maximumNumberOfBoards;

            // load setting from gardanix.ini
            string checkValue = gardanix2000ReadOnlyIni.IniReadValue(GARDANIXFileIO.Properties.IOResource.GARDANIX_RPI2, GARDANIXFileIO.Properties.IOResource.MAX_NUMBER_OF_BOARD_TO_INCLUDE_IN_CPK);

            // Missing or non-numeric text falls back to 30 and is written back, the same as the
            // minimum.
            if (!Int64.TryParse(checkValue, out maximumNumberOfBoards))
            {
                maximumNumberOfBoards = 30;
            }
            gardanix2000ReadOnlyIni.IniWriteValue(GARDANIXFileIO.Properties.IOResource.GARDANIX_RPI2, GARDANIXFileIO.Properties.IOResource.MAX_NUMBER_OF_BOARD_TO_INCLUDE_IN_CPK, $"{maximumNumberOfBoards}");
            return maximumNumberOfBoards;
        }

        public List<string> GetRunningProductionRunIDList()
        {
            List<string> productionRunIDList = new List<string>();
            // Reads the static live-oven list of VTARMViewerController and keeps only ovens in
            // RUNNING status with a VP running.
            foreach (var liveOven in GARDANIX.Web.Controllers.Taltatia.VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.Where(o => o.liveOvenStatus == KICARMViewerDll.Data.enLiveOvenStatus.RUNNING && o.isVPRunning == true))
            {
                // Ovens whose production run has no VP data name are skipped, since no run ID can
                // be looked up for them.
                if(!string.IsNullOrEmpty(liveOven.productionRun.vpDataName))
                {
                    var productionRunID = GetProductionRunIDBy(liveOven.productionRun.vpDataName, liveOven.productName, liveOven.pcID, liveOven.LaneID);
                    // Guid.Empty means no stored run matched, so it is left out of the list.
                    if (!productionRunID.Equals(Guid.Empty))
                    {
                        productionRunIDList.Add(productionRunID.ToString());
                    }
                }
            }

            return productionRunIDList;
        }

        public bool RecheckVPUnload(bool isVPUnloaded, string curProductionRunID, List<string> runningProductionRunIDList)
        {
            // A run stored as unloaded stays unloaded. A run stored as loaded stays loaded only
            // while its ID is in the live list. Example: false with the ID present gives false;
            // false with the ID absent gives true.
            if(!isVPUnloaded)
            {
                if(runningProductionRunIDList.Contains(curProductionRunID))
                {
                    isVPUnloaded = false;
                }
                else
                {
                    isVPUnloaded = true;
                }                
            }
            return isVPUnloaded;
        }
        public object CreateReturnVPData(GARDANIXDataStructure.VPDataHeaderStruct calculatedVPData)
        {
            // PWI values are clamped before serialization, so the header JSON and the converted
            // profile both carry clamped values.
            LimitTheMaxPWIValue(calculatedVPData.pxStructure);            
            Newtonsoft.Json.Linq.JObject tmp = Newtonsoft.Json.Linq.JObject.FromObject(calculatedVPData);
            var cptProfile = ConvertProfileUnit(calculatedVPData.pxStructure, null);
            // The serialized pxStructure is replaced by a unit-converted copy from
            // ConvertProfileUnit; the returned data field is an empty string, and the standard
            // deviation setting rides along under mainProfile.
            tmp["pxStructure"] = Newtonsoft.Json.Linq.JToken.FromObject(cptProfile);
            return new
            {
                data = "",
                headerData = tmp,
                mainProfile = new
                {
                    useStandardDeviationFormula = GetUseStandardDeviationFormula(),
                }
            };
        }

        /// <summary>
        /// Get VPID for QA from search parameters.
        /// </summary>
        /// <param name="vpDataName">VP Data Name or LotID</param>
        /// <param name="productName">Product Name</param>
        /// <returns>VPID for QA</returns>
        public string GetVPIDForQA(string vpDataName, string productName)
        {
            // The data manager's third argument is passed as null.
            return vpDataManager.GetVPIDForQA(vpDataName, productName, null);
        }
    }
}
