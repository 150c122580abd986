/*
 * Serves the api/vtprofiles Web API routes: searching stored profiles, building SPC chart data,
 * loading one profile and running a prediction on it, editing that prediction, and importing
 * profiles sent as XML text. A loaded profile is kept in HttpContext.Cache under a new GUID token,
 * with a 20-minute sliding expiry. The edit and lookup endpoints find it again by that token, so
 * getProfileByID must succeed before they can work, and clearProfileData drops the entry early.
 * Each action fills the base controller's returnObject or returnMessage and then answers through
 * CreateActionResult. The two CreateError overrides shape every error text, adding prefixLog when
 * usedForAutoUploader is set.
 */
#region NameSpaces

using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Models;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.DataClasses;
using GARDANIX.Web.Models.Json;
using GARDANIX.Web.Models.JSONResponseData;
using GARDANIX.Web.Models.SPCChart;
using GARDANIX.Web.Models.Taltatia;
using GARDANIX.Web.Utility;
using GARDANIX.Web.Utility.Adapter;
using GARDANIX.Web.Utility.DataExtensions;
using GARDANIX.Web.Utility.Ionic.Zlib;
using GARDANIX.Web.Utility.TimeExtensions;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXFileIO.Log;
using GARDANIXPredictionCrossPlatform;
using GARDANIXUtility;
using GARDANIXUtility.SPCChart;
using KICXMLReader.ExPortXML;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using static GARDANIX.Web.Models.Business.VirtualProfileModel;

#endregion

namespace GARDANIX.Web.Controllers.Taltatia
{
    /// <summary>
    /// Authorize applies to every action unless the action carries AllowAnonymous. The actions that
    /// do are getSPCForMultipleManualProfiles, clearProfileData, migrateProcess, autoUpload and
    /// getProfileXML.
    /// </summary>
    [System.Web.Http.Authorize]
    [RoutePrefix("api/vtprofiles")]
    public class VTProfilesController : BaseApiController
    {
        #region Private Properties
        /// <summary>
        /// MigrateProcess parses the uploaded XML into this field in its parameter stage and reads
        /// it back in its migration stage, so those two stages must run in that order.
        /// </summary>
        private XElement xml;

        /// <summary>
        /// Static, so every controller instance shares it. When a request body has unitTest set to
        /// true, GetProfileProcessWindow and GetValidProcessWindows read this profile instead of
        /// the token cache.
        /// </summary>
        private static MainProfileInterface _TestMainProfile;
        #endregion

        #region Const Properties

        private const int TIME_UNIT_DATE = 0;
        private const int TIME_UNIT_HOUR = 1;
        private const int TIME_UNIT_DAY = 2;
        private const int TIME_UNIT_WEEK = 3;
        private const int TIME_UNIT_MONTH = 4;
        private const int TIME_UNIT_YEAR = 5;
        #endregion

        #region Protected Properties
        /// <summary>
        /// Chooses the error builder in both CreateError overrides. While it is false, errors go
        /// through the base controller. When true, they go through gardanixErrorManager with
        /// prefixLog.
        /// </summary>
        protected bool usedForAutoUploader = false;
        #endregion

        /// <summary>
        /// Finds one page of profile headers that match the filter and converts them to view rows.
        /// It can also return facet lists, summary counts and an SPC-chartable flag, depending on
        /// the request's extraOption flags.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("searchProfiles")]
        [AccessPermission(functionID = "SearchProfiles")]
        public async Task<IHttpActionResult> SearchProfiles(JObject obj)
        {
            // A false result from the base preparation ends the request at once, before logging or
            // parsing the body.
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();

            if (IS_GET_LOG) LogFile.WriteLog("HTTP Post: SearchProfiles", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);

            // Starts as an empty object so the variable is never null. The search itself only runs
            // once deserialization has set canTryConvertFromObject.
            VTApiRequestObject clientRequest = new VTApiRequestObject();
            bool canTryConvertFromObject = false;
            #region 1.入力確認
            try
            {
                // A body that does not match VTApiRequestObject throws here. The catch turns that
                // into returnMessage, and the search is skipped.
                clientRequest = JsonConvert.DeserializeObject<GARDANIX.Web.DataLayer.VTApiRequestObject>(obj.ToString());
                canTryConvertFromObject = true;
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            #endregion
            if (canTryConvertFromObject)
            {
                try
                {
                    int totalRecordCount = 0;
                    int totalPage = 0;
                    int pageIndex = 0;

                    float pwiMin;
                    float pwiMax;
                    // Turns the PWI spec and search type into a numeric range through the out
                    // parameters, which SearchProfile then uses as its PWI bounds.
                    JSONProfileSearchParameters.GenerateMinMaxPWI(out pwiMin, out pwiMax, clientRequest.filter.pwiSpec, clientRequest.filter.pwiSearchType);

                    ProfileSearch profileSearch;
                    bool isChartable = false;
                    StringBuilder spcChartableMessage = new StringBuilder();
                    using (var profileManager = new GARDANIXProfileManagers())
                    {
                        // Print requests ask for int.MaxValue rows, so every match fits on one
                        // page. Other requests use the fixed page size PAGE_SIZE50.
                        var pageSize = (clientRequest.extraOption.forPrint) ? int.MaxValue : Models.Constants.PAGE_SIZE50;
                        // The last argument is the negation of shortResult. A short-result request
                        // therefore asks the manager not to build the extra name lists and
                        // statistics used further down.
                        profileSearch = profileManager.SearchProfile(clientRequest.filter.productList, clientRequest.filter.minStartTime, clientRequest.filter.maxStartTime,
                                            clientRequest.filter.minLastModified, clientRequest.filter.maxLastModified, clientRequest.filter.processWindowList,
                                            clientRequest.filter.ovenIDList, null, pwiMin, pwiMax,
                                            clientRequest.pagination.pageIndex, clientRequest.filter.searchText, clientRequest.pagination.asc, clientRequest.pagination.orderBy, pageSize, !clientRequest.extraOption.shortResult);
                        // Chartability is only checked when the client asks for SPC support.
                        // Otherwise isChartable stays false and the message stays empty in the
                        // Five entry of the result.
                        if (clientRequest.extraOption.isSupportSPCChart)
                        {
                            using (ProfileModel profileModel = new ProfileModel())
                            {
                                //Check if all selected profile are chartable.
                                isChartable = await profileModel.CheckIfChartable(clientRequest.filter.productList, profileSearch.ProfileHeaderInfos, spcChartableMessage);
                            }
                        }
                    }

                    List<ProfileDataViewModel> profileListTemporary = new List<ProfileDataViewModel>();
                    // When the manager returns no search, or no header list, returnObject is left
                    // unset. The client then gets whatever the base controller sends for an empty
                    // result.
                    if (profileSearch != null && profileSearch.ProfileHeaderInfos != null)
                    {
                        totalRecordCount = profileSearch.TotalProfile;
                        // The page count is derived from the total number of matches, not from the
                        // number of rows in this page.
                        totalPage = KICHUBUtility.CalculateTotalPage(totalRecordCount);
                        foreach (var item in profileSearch.ProfileHeaderInfos)
                        {
                            double pwi = 0;
                            // Formatting with F0 and parsing back rounds the capped PWI to a whole
                            // number, for example 87.6 becomes the text "88" and then 88.0. If
                            // parsing fails, pwi keeps its initial 0.
                            double.TryParse(String.Format("{0:F0}", item.highestPWI.LimitTheMaxPWI()), out pwi);
                            ProfileDataViewModel data = new ProfileDataViewModel()
                            {
                                ProfileID = item.profileID,
                                lastModifiedTimestamp = item.lastModified,
                                LastModified = item.profileLastModified,
                                OvenID = item.ovenName,
                                ProcessWindow = item.processWindowName,
                                Product = item.productName,
                                PWI = pwi,
                                startTimeTimestamp = item.startTime,
                                StartTime = item.profileStartTime,
                                Profile = item.profileName,
                                Description = item.profileDescription,
                                ComputerID = item.computerID,
                            };
                            profileListTemporary.Add(data);
                        }

                        object filterData;
                        object summaryOfSearchData;
                        // Short results send null for both the facet lists and the summary,
                        // matching the reduced search asked for above.
                        if (clientRequest.extraOption.shortResult)
                        {
                            summaryOfSearchData = null;
                            filterData = null;
                        }
                        else
                        {
                            var productNames = profileSearch.ProductNames;
                            var ovenNames = profileSearch.OvenNames;
                            var customerNames = profileSearch.CustomerNames;
                            var processWindowNames = profileSearch.ProcessWindowNames;

                            // Each facet name is wrapped as an object with one item1 property, so
                            // each list serializes as an array of {item1: name}.
                            filterData = new
                            {
                                productNames = productNames.Select(c => new
                                {
                                    item1 = c
                                }),
                                ovenNames = ovenNames.Select(c => new
                                {
                                    item1 = c
                                }),
                                customerNames = customerNames.Select(c => new
                                {
                                    item1 = c
                                }),
                                processWindowNames = processWindowNames.Select(c => new
                                {
                                    item1 = c
                                })
                            };

                            // Builds TotalProfile, product and oven statistics, and per-day counts
                            // from the search result. See the single-argument
                            // CreateSummaryOfSearch below.
                            summaryOfSearchData = CreateSummaryOfSearch(profileSearch);
                        }

                        // Recomputes the page index from the requested index and the page count,
                        // so the pagination block reports a page index that matches totalPage.
                        pageIndex = KICHUBUtility.CalculatePageIndex(clientRequest.pagination.pageIndex, totalPage);

                        // The response uses positional keys. One holds the rows, Two the facet
                        // lists, Three the pagination, Four the summary, and Five the chartable
                        // flag with its message. A client depends on these names.
                        returnObject = new
                        {
                            One = profileListTemporary,
                            Two = filterData,
                            Three = KICHUBUtility.CreatePagination(pageIndex, totalPage, profileListTemporary.Count, totalRecordCount),
                            Four = summaryOfSearchData,
                            Five = new { 
                                item1 = isChartable,
                                item2 = spcChartableMessage.ToString(),
                            }
                        };
                    }
                }
                catch (GARDANIXException rge)
                {
                    returnMessage = CreateError(rge);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
                }
            }

            return CreateActionResult();
        }


        /// <summary>
        /// Builds SPC chart data for a list of profile IDs through VirtualProfileModel and reshapes
        /// it for the UI with CreateSPCChartDataForUI.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [DeflateCompression]
        [Route("getSPCForMultipleManualProfiles")]
        [AccessPermission(functionID = "GetMultipleManualProfilesSPCChart")]
        public async Task<IHttpActionResult> GetSPCForMultipleManualProfiles(JObject obj)
        {

            if (!PrepareBeforeCallWebApi()) return CreateActionResult();

            if (IS_GET_LOG) LogFile.WriteLog("HTTP Post: SearchProfiles", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);

            VTAPIRequestSPCForMultipleManualProfile request = null;
            bool canTryConvertFromObject = false;
            #region 1.入力確認
            try
            {
                request = obj.ToObject<VTAPIRequestSPCForMultipleManualProfile>();
                // A missing body, a null ID list or an empty ID list leaves
                // canTryConvertFromObject false. The chart work is then skipped, and no error
                // message is set here.
                if(request != null && request.ProfileIDList != null && request.ProfileIDList.Any())
                {
                    canTryConvertFromObject = true;
                }
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            #endregion
            if (canTryConvertFromObject)
            {
                try
                {
                    using(var virtualProfileModel = new VirtualProfileModel())
                    {
                        // The caller's user name and IsNeedToCheckChartable are passed through to
                        // GetSPCChart. A null result is reported as FAIL_TEXT below.
                        SpecsForSPCChart specForSPCChart = await virtualProfileModel.GetSPCChart(request.ProfileIDList, User.Identity.Name, request.IsNeedToCheckChartable);

                        if(specForSPCChart != null)
                        {
                            // The header's end time and unloaded flag both come from the same
                            // ProductionRunSPC object whose other fields CreateSPCChartDataForUI
                            // also reads.
                            GARDANIX.Web.Controllers.UIData.SPCChart spcChartData = 
                                CreateSPCChartDataForUI(specForSPCChart, 
                                specForSPCChart.ProductionRunSPC.LastUpdatedTime, 
                                specForSPCChart.ProductionRunSPC.VPUnloaded
                            );
                            returnObject = spcChartData;
                        }
                        else
                        {
                            returnMessage = FAIL_TEXT;
                        }

                    }
                  
                }
                catch (GARDANIXException rge)
                {
                    returnMessage = CreateError(rge);
                }
                catch (Exception ex)
                {
                    returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
                }

            }
            return CreateActionResult();

        }

        /// <summary>
        /// Copies the run header and each spec's chart limits into the UI classes. The result has
        /// one SpecForSPCUI per entry in SpecForSPCChartList, in the same order. TimeEnd comes from
        /// the maxLastUpdatedTimeTimestamp argument rather than from the run object. Every chart's
        /// Datas is set to null, and the per-board values go into TCList through
        /// CreateRowDataForSPCTable.
        /// </summary>
        protected GARDANIX.Web.Controllers.UIData.SPCChart CreateSPCChartDataForUI(SpecsForSPCChart specsForSPCChart, long maxLastUpdatedTimeTimestamp, bool isVPUnloaded)
        {
            return new GARDANIX.Web.Controllers.UIData.SPCChart()
            {
                Setting = new GARDANIX.Web.Controllers.UIData.SPCChartSetting()
                {
                    Header = new GARDANIX.Web.Controllers.UIData.SPCChartHeader
                    {
                        OvenID = specsForSPCChart.ProductionRunSPC.OvenName,
                        ProcessWindow = specsForSPCChart.ProductionRunSPC.ProcessWindowName,
                        Product = specsForSPCChart.ProductionRunSPC.ProductName,
                        TimeStarted = specsForSPCChart.ProductionRunSPC.VPStartTime,
                        TimeEnd = maxLastUpdatedTimeTimestamp,
                        TotalBoards = specsForSPCChart.ProductionRunSPC.LiveVPBoardCount,
                        IsVPUnloaded = isVPUnloaded
                    },
                    NumberOfProductTCs = specsForSPCChart.ProductionRunSPC.NumberOfProductTCs
                },
                SPCData = specsForSPCChart.SpecForSPCChartList.Select((spec) =>
                {
                    // SpecType is cast to int for the UI. XBar carries spec limits through
                    // XBarChartWithSpecControl, while Range and Sigma only carry their centre line
                    // and control limits.
                    return new GARDANIX.Web.Controllers.UIData.SpecForSPCUI()
                    {
                        SpecName = spec.SpecName,
                        SpecType = (int)spec.SpecType,
                        SpecTypeIndex = spec.SpecTypeIndex,
                        TCList = CreateRowDataForSPCTable(spec),
                        XBar = new XBarChartWithSpecControl("XBar")
                        {
                            Datas = null, //Datas is not needed in UI
                            XBar = spec.SixSigmaSPCChart.XBarDatas.XBar,
                            UCL = spec.SixSigmaSPCChart.XBarDatas.UCL,
                            LCL = spec.SixSigmaSPCChart.XBarDatas.LCL,
                            USpec = spec.SixSigmaSPCChart.XBarDatas.USpec,
                            LSpec = spec.SixSigmaSPCChart.XBarDatas.LSpec,
                        },
                        Range = new XBarChart("Range")
                        {
                            Datas = null, //Datas is not needed in UI
                            XBar = spec.SixSigmaSPCChart.RangeDatas.XBar,
                            UCL = spec.SixSigmaSPCChart.RangeDatas.UCL,
                            LCL = spec.SixSigmaSPCChart.RangeDatas.LCL
                        },
                        Sigma = new XBarChart("Sigma")
                        {
                            Datas = null, //Datas is not needed in UI
                            XBar = spec.SixSigmaSPCChart.SigmaDatas.XBar,
                            UCL = spec.SixSigmaSPCChart.SigmaDatas.UCL,
                            LCL = spec.SixSigmaSPCChart.SigmaDatas.LCL
                        },
                        IsChartable = spec.SixSigmaSPCChart.IsChartable
                    };
                }).ToList()
            };
        }

        /// <summary>
        /// Returns the spec's TC rows followed by three summary rows named XBar, Range and Sigma,
        /// so the list always has the TC count plus 3 entries. Each summary row holds one chart
        /// point per board.
        /// </summary>
        private List<RowForSPCChart> CreateRowDataForSPCTable(SpecForSPCChart spec)
        {
            // ToList builds a new list, so appending the summary rows below does not add them to
            // spec.TCs. The row objects themselves are the same ones spec.TCs holds.
            List<RowForSPCChart> ret = spec.TCs.ToList();

            RowForSPCChart xBarRow = new RowForSPCChart("XBar", "XBar");
            RowForSPCChart rangeRow = new RowForSPCChart("Range", "Range");
            RowForSPCChart sigmaRow = new RowForSPCChart("Sigma", "Sigma");

            // A chart with no points gets a null BoardList. This lets the UI tell an empty chart
            // apart from a chart with rows.
            bool hasXBarChart = spec.SixSigmaSPCChart.XBarDatas.Datas.Any();
            bool hasRangeChart = spec.SixSigmaSPCChart.RangeDatas.Datas.Any();
            bool hasSigmaChart = spec.SixSigmaSPCChart.SigmaDatas.Datas.Any();
            if (!hasXBarChart) xBarRow.BoardList = null;
            if (!hasRangeChart) rangeRow.BoardList = null;
            if (!hasSigmaChart) sigmaRow.BoardList = null;

            // With no TC rows, the summary rows are still appended but get no boards.
            if (ret.Any())
            {
                // The first TC row decides the board order and count. Chart point i is matched to
                // that row's board i, so each chart's Datas must have at least as many points as
                // that row has boards. For example, 5 boards means points 0 to 4 are read from
                // each chart that has data.
                for (int i = 0; i < ret[0].BoardList.Count; i++)
                {
                    BoardForSPCChart data = ret[0].BoardList[i];
                    int boardIndex = data.BoardIndex;
                    long timeBoardInOfRow = data.TimeBoardIn;

                    // Each summary cell copies the board's entry time and index from the first TC
                    // row and takes its Statistic from the chart point at the same position.
                    if (hasXBarChart) xBarRow.BoardList.Add(new BoardForSPCChart() { TimeBoardIn = timeBoardInOfRow,  BoardIndex = boardIndex, Statistic = spec.SixSigmaSPCChart.XBarDatas.Datas[i] });
                    if (hasRangeChart) rangeRow.BoardList.Add(new BoardForSPCChart() { TimeBoardIn = timeBoardInOfRow, BoardIndex = boardIndex, Statistic = spec.SixSigmaSPCChart.RangeDatas.Datas[i] });
                    if (hasSigmaChart) sigmaRow.BoardList.Add(new BoardForSPCChart() { TimeBoardIn = timeBoardInOfRow, BoardIndex = boardIndex, Statistic = spec.SixSigmaSPCChart.SigmaDatas.Datas[i] });
                }
            }
            
            // The summary rows are always added in the order XBar, Range, Sigma, after all TC
            // rows.
            ret.Add(xBarRow);
            ret.Add(rangeRow);
            ret.Add(sigmaRow);
            return ret;
        }

        private object CreateSummaryOfSearch(List<ProfileDataViewModel> profileHeaderInfoList, VTApiRequestObject clientRequest)
        {
            if (profileHeaderInfoList == null || clientRequest == null)
                return null;

            int TotalProfile = profileHeaderInfoList.Count;

            List<object> ProductNameStatistics = null;
            if (clientRequest.filter.productList != null && clientRequest.filter.productList.Count != 0)
            {
                ProductNameStatistics = new List<object>();
                foreach (var productName in clientRequest.filter.productList)
                {
                    if(!string.IsNullOrEmpty(productName))
                    {
                        ProductNameStatistics.Add(new
                        {
                            item1 = productName,
                            item2 = profileHeaderInfoList.Count(item => item.Product == productName)
                        });
                    }
                }
            }

            List<object> OvenNameStatistics = null;
            if (clientRequest.filter.ovenIDList != null && clientRequest.filter.ovenIDList.Count != 0)
            {
                OvenNameStatistics = new List<object>();
                foreach (var ovenName in clientRequest.filter.ovenIDList)
                {
                    if (!string.IsNullOrEmpty(ovenName))
                    {
                        OvenNameStatistics.Add(new
                        {
                            item1 = ovenName,
                            item2 = profileHeaderInfoList.Count(item => item.OvenID == ovenName)
                        });
                    }
                }
            }


            List<object> PerDayOfWeekStatistics = null;
            DayOfWeek[] dayOfWeeks = new DayOfWeek[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };
            PerDayOfWeekStatistics = new List<object>();
            foreach (var day in dayOfWeeks)
            {
                PerDayOfWeekStatistics.Add(new
                {
                    item1 = day.ToString().Substring(0, 3),
                    item2 = profileHeaderInfoList.Count(item => item.StartTime.DayOfWeek == day)
                });
            }



            return new
            {
                TotalProfile = TotalProfile,
                ProductNameStatistics = ProductNameStatistics,
                OvenNamesStatistics = OvenNameStatistics,
                PerDayStatistics = PerDayOfWeekStatistics
            };
        }

        /// <summary>
        /// Turns the search's statistics into the summary object. The day counts are re-keyed from
        /// "1" to "7" into day labels, with a 0 for any day the search did not report.
        /// </summary>
        private object CreateSummaryOfSearch(ProfileSearch profileSearch)
        {
            if (profileSearch == null)
                return null;

            // Position 0 is Sunday, so key "1" maps to Sunday and key "7" to Saturday.
            DayOfWeek[] dayOfWeeks = new DayOfWeek[] { DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday };

            var PerDayOfWeekStatistics = new List<ProfileSearchStatistics>();
            // Loops i from 1 to 7. For example, i = 2 finds the entry keyed "2", uses
            // dayOfWeeks[1] = Monday, and produces the label "MON_TEXT".
            for(int i = 1; i < 8; i++)
            {
                // FirstOrDefault finds the first entry whose key equals the day number as text.
                // PerDayStatistics must not be null here.
                var data = profileSearch.PerDayStatistics.FirstOrDefault(d => d.key == i.ToString());
                var newData = new ProfileSearchStatistics();
                newData.key = TranslateDay(dayOfWeeks[i - 1].ToString().Substring(0, 3));
                // A day missing from the search result still gets an entry, with value 0, so the
                // list always has seven days in Sunday to Saturday order.
                newData.value = data == null ? 0 : data.value;
                PerDayOfWeekStatistics.Add(newData);
            }

            return new
            {
                TotalProfile = profileSearch.TotalProfile,
                ProductNameStatistics = profileSearch.ProductNameStatistics,
                OvenNamesStatistics = profileSearch.OvenNamesStatistics,
                PerDayStatistics = PerDayOfWeekStatistics
            };
        }

        /// <summary>
        /// Builds a text key from a day abbreviation by upper-casing it and adding "_TEXT", for
        /// example "Sat" becomes "SAT_TEXT".
        /// </summary>
        private string TranslateDay(string day)
        {
            return day.ToUpper() + "_TEXT";
        }

        /// <summary>
        /// Removes the cached profile for the given token, so the token-based endpoints will no
        /// longer find it. This skips PrepareBeforeCallWebApi and logging.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("clearProfileData")]
        [AllowAnonymous]
        public IHttpActionResult ClearProfileData(JObject obj)
        {
            // Without a token nothing is removed. Removing a token that is not in the cache does
            // not throw.
            if (obj["token"] != null)
            {
                String token = (string)obj["token"];
                HttpContext.Current.Cache.Remove(token);
            }
            // OK_TEXT is returned whether or not an entry was removed.
            returnObject = OK_TEXT;
            return CreateActionResult();
        }

        /// <summary>
        /// Loads a profile by ID and runs either auto prediction or MVP calculation on it. When the
        /// prediction succeeds and can be shown, the result is cached under a new GUID token. The
        /// response carries that token for the later edit endpoints.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("getProfileByID")]
        [AccessPermission(functionID = "GetMainProfileByID")]
        public IHttpActionResult GetMainProfileByID(JObject obj)
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();

            if (IS_GET_LOG) LogFile.WriteLog("HTTP Post: GetProfile ByID", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);

            VTApiRequestObject clientRequest = null;
            #region 1.入力確認
            Guid profileID = Guid.Empty;
            try
            {
                clientRequest = JsonConvert.DeserializeObject<GARDANIX.Web.DataLayer.VTApiRequestObject>(obj.ToString());
                // An empty or missing profileID does nothing, and returnObject stays unset.
                if (!String.IsNullOrEmpty(clientRequest.profileID))
                {
                    // Guid.Parse throws FormatException on text that is not a GUID. The general
                    // catch below turns that into returnMessage.
                    profileID = Guid.Parse(clientRequest.profileID);
                    MainProfileInterface mainProfile = new GARDANIXPredictionCrossPlatform.CMainProfileStructure();
                    Stopwatch wTotal=null, wDB = null, wCalculation = null, wUI = null;
                    // The flag is read once, so the stopwatches are only created, stopped and
                    // logged when performance logging is on. All later uses check the same local.
                    bool writePerformanceLog = PerformanceLog.IsWriteLog;
                    #region Count time for speed up
                    if(writePerformanceLog)
                    {
                        wTotal = Stopwatch.StartNew();
                        wDB = Stopwatch.StartNew();
                    }
                    #endregion
                    using (ProfileModel profileModel = new ProfileModel())
                    {
                        // The DB timer covers this load and the debug XML export that follows it.
                        profileModel.GetMainProfile(profileID, ref mainProfile);
                        // The export runs before prediction. It therefore writes the profile as it
                        // was loaded, not the predicted design.
                        DoExportXMLProfile(mainProfile);
                        #region Count time for speed up
                        if (writePerformanceLog)
                        {
                            wDB.Stop();
                            wCalculation = Stopwatch.StartNew();
                        }
                        #endregion
                        object profileDesign = null;
                        // mvpEnable chooses the calculation: false runs auto prediction, true runs
                        // the MVP calculation. Both return the design object and leave their
                        // status in ErrorCode, ErrorMessage and IsOkToDisplay.
                        if (mainProfile.mvpEnable == false)
                        {
                            profileDesign = profileModel.RunAutoPrediction(User.Identity.Name, ref mainProfile);
                        }
                        else
                        {
                            profileDesign = profileModel.CalculateMVP(User.Identity.Name, ref mainProfile);
                        }
                        #region Count time for speed up
                        if (writePerformanceLog)
                        {
                            wCalculation.Stop();
                            wUI = Stopwatch.StartNew();
                        }
                        #endregion
                        int errorCode = profileModel.ErrorCode;
                        String errorMessage = profileModel.ErrorMessage;
                        bool isOkToDisplay = profileModel.IsOkToDisplay;
                        HttpContext httpContext = HttpContext.Current;
                        // A token is only created for a successful prediction. Any other error
                        // code gets an empty key.
                        string key = errorCode == CPFProfileCalculator.PREDICTION_OK ? Guid.NewGuid().ToString() : string.Empty;
                        // Caching also needs a live HttpContext and IsOkToDisplay. A successful
                        // prediction that is not displayable still sends its key, but nothing is
                        // stored under it, so the token endpoints will answer "MainProfile not
                        // exist" for that key.
                        if (errorCode == CPFProfileCalculator.PREDICTION_OK && httpContext != null && isOkToDisplay)
                        {
                            // NoAbsoluteExpiration together with a 20-minute TimeSpan makes the
                            // expiry sliding, so each read through the token pushes expiry back by
                            // 20 minutes. The cast throws InvalidCastException if the design is
                            // not a CMainProfileStructure, and the general catch handles it.
                            httpContext.Cache.Insert(key, (CMainProfileStructure)profileDesign, null, Cache.NoAbsoluteExpiration, System.TimeSpan.FromMinutes(20));
                        }
                        // The pack receives the key even when it is empty, together with the error
                        // code, message and display flag, so the client can see why no token is
                        // usable.
                        returnObject = profileModel.CreateReturnProfilePack(profileDesign, key, errorCode, errorMessage, isOkToDisplay);
                    }
                    #region Count time for speed up
                    // The UI timer is stopped here, so it measures the cache insert and the
                    // building of the return pack.
                    if(writePerformanceLog)
                    {
                        wTotal.Stop();
                        wUI.Stop();
                        // Argument 4 is the profile ID, written first. The line looks like
                        // "ProfileID: <guid>" followed by a new line and "Total:1200 DB:300
                        // Cal:800 UI:100", all in milliseconds.
                        LogManager.WritePerformanceLog(string.Format("ProfileID: {4}\r\nTotal:{0} DB:{1} Cal:{2} UI:{3}", wTotal.ElapsedMilliseconds, wDB.ElapsedMilliseconds, wCalculation.ElapsedMilliseconds, wUI.ElapsedMilliseconds,profileID.ToString()));
                    }
                    #endregion
                }
            }
            catch (GARDANIXException rge)
            {
                returnMessage = CreateError(rge);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            #endregion
            return CreateActionResult();
        }

        /// <summary>
        /// Returns the process-window specs of the cached profile, after converting their units for
        /// the current user.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("getProfileProcessWindow")]
        [AccessPermission(functionID = "GetProfileProcessWindow")]
        public IHttpActionResult GetProfileProcessWindow(JObject obj)
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();

            if (IS_GET_LOG) LogFile.WriteLog("HTTP Post: getProfileProcessWindow", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            try
            {
                MainProfileInterface mainProfile = null;
                // A request with unitTest true reads the static _TestMainProfile and does not need
                // a token.
                if (obj["unitTest"] != null && (bool)obj["unitTest"] == true)
                {
                    mainProfile = _TestMainProfile;
                }
                else
                {
                    // A body with no token makes this throw NullReferenceException, which the
                    // general catch reports.
                    var token = obj["token"].ToString();
                    HttpContext httpContext = HttpContext.Current;
                    if (httpContext != null)
                    {
                        // The cache indexer returns null for an unknown or expired token, which
                        // leads to the "reload profile" message.
                        mainProfile = (MainProfileInterface)httpContext.Cache[token];
                    }
                }

                if (mainProfile != null)
                {

                    using (ProcessWindowModel processWindowModel = new ProcessWindowModel())
                    {
                        processWindowModel.InitUserSetting(User.Identity.Name);
                        // JObject.FromObject serializes the specs into a new JSON tree. The unit
                        // conversion below therefore changes only this copy, not the cached
                        // profile.
                        JObject processWindow = JObject.FromObject(mainProfile.processWindowSpecs);
                        // The conversion depends on the user settings loaded just before it and on
                        // the profile's prophetEnabled flag.
                        processWindowModel.ConvertProcessWindowUnit(processWindow, mainProfile.prophetEnabled);
                        returnObject = new
                        {
                            processWindow = processWindow,
                            message = ""
                        };
                        returnMessage = OK_TEXT;
                    }


                }
                else
                {
                    returnMessage = "MainProfile not exist, please reload profile.";
                }
            }
            catch (GARDANIXException rge)
            {
                returnMessage = CreateError(rge);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Applies a manually entered conveyor speed and zone setpoints to the cached profile and
        /// returns the recalculated pack under the same token. Any value the client leaves out
        /// keeps the profile's current predicted value.
        /// </summary>
        [HttpPost]
        [Route("updateManualPrediction")]
        [AccessPermission(functionID = "UpdateManualPrediction")]
        public IHttpActionResult UpdateManualPrediction(JObject obj)
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();

            if (IS_GET_LOG) LogFile.WriteLog("HTTP Post: updateManualPrediction", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            try
            {
                // A missing token throws here, and the general catch reports it.
                var token = obj["token"].ToString();
                var conveyorSpeed = (string)obj["predictedConveyorSpeed"];
                // The ?. operator makes a missing top or bottom array come back as null, so it can
                // be filled from the profile below.
                var zoneSetpointsTop = obj["predictedZoneSetpointsTop"]?.ToObject<float[]>();
                var zoneSetpointsBottom = obj["predictedZoneSetpointsBottom"]?.ToObject<float[]>();

                // This indexer throws when there is no HttpContext, and the general catch reports
                // that.
                var mainProfile = (MainProfileInterface)HttpContext.Current.Cache[token];
                if (mainProfile != null)
                {
                    // Requests with the same token get the same cached object, so locking it stops
                    // two manual updates from changing that profile at once.
                    lock (mainProfile)
                    {
                        // Starts from the current predicted speed, so an omitted speed leaves it
                        // unchanged.
                        float newSpeed = mainProfile.predictedConveyorSpeed;
                        #region 1.Conveyer
                        // float.Parse uses the server's current culture. A value it cannot read
                        // throws FormatException, and the general catch reports it.
                        if (conveyorSpeed != null)
                        {
                            newSpeed = float.Parse(conveyorSpeed);
                        }
                        #endregion
                        #region 2.ZoneTemp
                        // An omitted top or bottom array is replaced by the profile's own
                        // predicted array. UpdateManualPrediction therefore always receives both
                        // arrays.
                        if (zoneSetpointsTop == null)
                        {
                            zoneSetpointsTop = mainProfile.predictedZoneSetpointsTop;
                        }
                        if (zoneSetpointsBottom == null)
                        {
                            zoneSetpointsBottom = mainProfile.predictedZoneSetpointsBottom;
                        }
                        #endregion

                        using (ProfileModel profileModel = new ProfileModel())
                        {
                            // The update works on the cached object itself, so changes stay in the
                            // cache for later calls with the same token.
                            bool success = profileModel.UpdateManualPrediction(User.Identity.Name, mainProfile, newSpeed, zoneSetpointsTop, zoneSetpointsBottom);
                            // When the update fails, neither returnObject nor returnMessage is set
                            // in this method.
                            if (success)
                            {
                                returnObject = profileModel.CreateReturnProfilePack(mainProfile, token);
                                returnMessage = OK_TEXT;
                            }
                        }


                    }
                }
                else
                {
                    returnMessage = "MainProfile not exist, please reload profile.";
                }
            }
            catch (GARDANIXException rge)
            {
                returnMessage = CreateError(rge);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }
        /// <summary>
        /// Runs the optimizer on the cached profile with the navigator configuration from the body.
        /// The profile pack is only returned when the optimizer's error code is PREDICTION_OK.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("optimizeProfile")]
        [AccessPermission(functionID = "OptimizeProfile")]
        public IHttpActionResult OptimizeProfile(JObject obj)
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();

            if (IS_GET_LOG) LogFile.WriteLog("HTTP Post: optimizeProfile", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            try
            {
                var token = obj["token"].ToString();
                // A missing navigatorConfiguration key throws before the cache lookup. A JSON null
                // value instead deserializes to null and reaches the checks below.
                var navigatorConfiguration = obj["navigatorConfiguration"].ToObject<CPFAutoPredictConfiguration>();

                var mainProfile = (MainProfileInterface)HttpContext.Current.Cache[token];
                // A non-OK error code leaves both returnObject and returnMessage unset.
                if (mainProfile != null && navigatorConfiguration != null)
                {
                    using (ProfileModel profileModel = new ProfileModel())
                    {
                        profileModel.OptimizeProfile(User.Identity.Name, ref mainProfile, navigatorConfiguration);
                        if (profileModel.ErrorCode == CPFProfileCalculator.PREDICTION_OK)
                        {
                            returnObject = profileModel.CreateReturnProfilePack(mainProfile, token);
                        }
                    }


                }
                else
                {
                    // The two checks run in order, so when both the profile and the configuration
                    // are missing, the profile message overwrites the configuration message.
                    if (navigatorConfiguration == null)
                    {
                        returnMessage = "AutoPredictConfiguration can't be null.";
                    }
                    if (mainProfile == null)
                    {
                        returnMessage = "MainProfile not exist, please reload profile.";
                    }
                }
            }
            catch (GARDANIXException rge)
            {
                returnMessage = CreateError(rge);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Replaces the cached profile's process window with the JSON object from the body and
        /// returns the recalculated pack. If the model reports failure, its error message is
        /// returned instead.
        /// </summary>
        [HttpPost]
        [Route("updateProcessWindow")]
        [AccessPermission(functionID = "UpdateProcessWindow")]
        public IHttpActionResult UpdateProcessWindow(JObject obj)
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();

            if (IS_GET_LOG) LogFile.WriteLog("HTTP Post: updateProcessWindow", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            try
            {
                var token = obj["token"].ToString();
                var mainProfile = (MainProfileInterface)HttpContext.Current.Cache[token];

                // The cast throws InvalidCastException when processWindowSpec is present but not a
                // JSON object. A missing key gives null.
                JObject processWindow = (JObject)obj["processWindowSpec"];
                if (mainProfile != null && processWindow != null)
                {
                    using (ProfileModel profileModel = new ProfileModel())
                    {
                        // mainProfile is passed by ref, so the model can replace the reference.
                        // The pack is built from whatever it holds afterwards.
                        bool success = profileModel.UpdateProcessWindow(User.Identity.Name, ref mainProfile, processWindow);
                        if (success)
                        {
                            returnObject = profileModel.CreateReturnProfilePack(mainProfile, token);
                        }
                        else
                        {
                            // The model's own error message is sent as the response message.
                            returnMessage = profileModel.ErrorMessage;
                        }
                    }


                }
                else
                {
                    returnMessage = "MainProfile not exist, please reload profile.";
                }
            }
            catch (GARDANIXException rge)
            {
                returnMessage = CreateError(rge);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Lists the names of process windows that fit the cached profile's number of product TCs.
        /// </summary>
        [HttpPost]
        [Route("getValidProcessWindows")]
        [AccessPermission(functionID = "GetValidProcessWindows")]
        public IHttpActionResult GetValidProcessWindows(JObject obj)
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();

            if (IS_GET_LOG) LogFile.WriteLog("HTTP Post: getValidProcessWindows", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            try
            {
                MainProfileInterface mainProfile = null;
                if (obj["unitTest"] != null && (bool)obj["unitTest"] == true)
                {
                    mainProfile = _TestMainProfile;
                }
                else
                {
                    var token = obj["token"].ToString();
                    HttpContext httpContext = HttpContext.Current;
                    if (httpContext != null)
                    {
                        mainProfile = (MainProfileInterface)httpContext.Cache[token];
                    }
                }

                if (mainProfile != null)
                {
                    // _GetValidProcessWindows sets returnMessage itself. The OK_TEXT assignment
                    // after it replaces that value.
                    returnObject = _GetValidProcessWindows(mainProfile.numberOfProductTCs);
                    returnMessage = OK_TEXT;
                }
                else
                {
                    returnMessage = "MainProfile not exist, please reload profile.";
                }
            }
            catch (GARDANIXException rge)
            {
                returnMessage = CreateError(rge);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }


        /// <summary>
        /// Sets which TCs the cached profile uses, from an int array, and returns the pack built
        /// from the model's result under the same token.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("updateTCsUsing")]
        [AccessPermission(functionID = "UpdateTCsUsing")]
        public IHttpActionResult UpdateTCsUsing(JObject obj)
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();

            if (IS_GET_LOG) LogFile.WriteLog("HTTP Post: updateTCsUsing", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            try
            {
                var token = obj["token"].ToString();
                // A missing tcUsed key throws here, before the cache lookup.
                var tcUsed = obj["tcUsed"].ToObject<int[]>();
                var mainProfile = (MainProfileInterface)HttpContext.Current.Cache[token];

                if (mainProfile != null)
                {
                    using (ProfileModel profileModel = new ProfileModel())
                    {
                        // The pack is built from the returned result rather than from mainProfile.
                        // ErrorCode decides whether it is sent.
                        var result = profileModel.UpdateTCsUsing(User.Identity.Name, ref mainProfile, tcUsed);
                        var errorCode = profileModel.ErrorCode;
                        if (errorCode == CPFProfileCalculator.PREDICTION_OK)
                        {
                            returnObject = profileModel.CreateReturnProfilePack(result, token);
                        }
                        else
                        {
                            // The numeric code is appended to the message, for example code 5
                            // gives "Update TCs Used fail. Error 5".
                            returnMessage = "Update TCs Used fail. Error " + errorCode;
                        }
                    }


                }
                else
                {
                    returnMessage = "MainProfile not exist, please reload page.";
                }
            }
            catch (GARDANIXException rge)
            {
                returnMessage = CreateError(rge);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Stores a new description for a profile ID. It does not use the cache.
        /// </summary>
        [HttpPost]
        [Route("saveDescription")]
        [AccessPermission(functionID = "SaveDescription")]
        public IHttpActionResult SaveDescription(JObject obj)
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();

            if (IS_GET_LOG) LogFile.WriteLog("HTTP Post: Save Description", AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
            try
            {
                var description = obj["description"].ToString();
                Guid profileID;
                // A profileID that does not parse leaves Guid.Empty, so the update below is
                // skipped. A missing description or profileID key throws instead.
                Guid.TryParse(obj["profileID"].ToString(), out profileID);

                if (profileID != Guid.Empty)
                {
                    using (ProfileModel profileModel = new ProfileModel())
                    {
                        var result = profileModel.UpdateProfileDescription(profileID, description);
                        // A false result leaves returnObject unset.
                        if (result)
                        {
                            returnObject = OK_TEXT;
                        }
                    }
                }
            }
            catch (GARDANIXException rge)
            {
                returnMessage = CreateError(rge);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return CreateActionResult();
        }

        /// <summary>
        /// Imports one profile from XML text in the body, together with uploader and product
        /// details. It reports whether the import inserted, updated, found a duplicate, or created
        /// an oven, using the ResponseType values.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("migrateProcess")]
        public IHttpActionResult MigrateProcess(JObject obj)
        {
            if (!PrepareBeforeCallWebApi()) return CreateActionResult();

            // The client's host address is kept as the factory name for uploads that send no
            // userInfo.
            string userIP = "";
            if (HttpContext.Current != null)
            {
                userIP = HttpContext.Current.Request.UserHostAddress;
            }
            int typeUpdate = 0;
            long kiclastmodified = 0;
            GARDANIXDataStructure.UserInformation userInfo = new GARDANIXDataStructure.UserInformation();
            string kicfileStr = "";
            string gardanixProductFolder = "";
            string kicfileName = "";
            bool isGetXML = false;
            #region 1.檢查 parameter
            try
            {
                // TryParse leaves 0 on bad text, but a missing key throws first in ToString. The
                // same holds for typeUpdate.
                long.TryParse(obj["kiclastmodified"].ToString(), out kiclastmodified);
                kicfileStr = obj["kicfile"].ToString();
                kicfileName = obj["kicfileName"].ToString();
                int.TryParse(obj["typeUpdate"].ToString(), out typeUpdate);
                // DTD processing is prohibited, so a document with a DTD throws and is reported
                // through the catch. A null resolver keeps the reader from loading outside
                // resources.
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true };
                using (XmlReader xmlTextReader = XmlReader.Create(new StringReader(kicfileStr), xmlReaderSettings))
                {
                    this.xml = XElement.Load(xmlTextReader);
                }

                // With no userInfo, every other UserInformation field keeps its default and only
                // FactoryName is set.
                if (obj["userInfo"] == null)
                {
                    userInfo.FactoryName = userIP;
                }
                else
                {
                    string userInfoString = obj["userInfo"].ToString();
                    // The userInfo text is parsed as a JSON object. Text that is not an object
                    // throws, and the catch below reports it.
                    userInfo = GetUserInfo(userInfoString);
                }
                gardanixProductFolder = "";
                // Appending to an empty string gives the key's text. A missing
                // gardanixProductFolder key throws in ToString.
                gardanixProductFolder += obj["gardanixProductFolder"].ToString();
                // The exact text "???" is turned into null, and that null becomes the profile's
                // product name below.
                if (gardanixProductFolder == "???")
                    gardanixProductFolder = null;

                bool _initMigration = false;
                if (obj["initMigration"] != null)
                {
                    bool.TryParse(obj["initMigration"].ToString(), out _initMigration);
                    if (_initMigration == true)
                    {
                        MigrationData.Config.InputData data = new MigrationData.Config.InputData();
                        data.FactoryName = userInfo.FactoryName;
                    }
                }
                // Only set after every parameter step finishes. It gates the migration stage,
                // which reads the xml field.
                isGetXML = true;
            }
            catch (Exception ex)
            {
                // prefixLog is set before CreateError so the error string includes it when
                // usedForAutoUploader is on.
                prefixLog = migrateManager.GetHashCode() + "| Data up error.\n";
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            #endregion
            GARDANIXDataStructure.InsertdbReturnValue iReturnValue = null;
            if (isGetXML)
            {
                #region 執行
                try
                {
                    // The reader converts the XML parsed earlier into a profile structure.
                    // Product, computer ID, modified time and name are then overwritten with the
                    // request's values.
                    KICXMLReader.XMLReader xmlReader = new KICXMLReader.XMLReader();
                    //Migration Process
                    MainProfileInterface mainprofile = xmlReader.GetMainProfileStructureFromXML(xml);
                    mainprofile.productName = gardanixProductFolder;
                    mainprofile.computerID = "tmpComputerID";
                    // Integer division truncates, for example 12345 becomes 12. The result is cast
                    // to int.
                    mainprofile.lastModified = (int)(kiclastmodified / 1000);
                    mainprofile.profileName = kicfileName;
                    typeUpdate = 1;
                    // The computer ID is always "tmpComputerID", both on the profile and in the
                    // ComputerInfor passed here. The profile's product name is passed as the
                    // target product.
                    iReturnValue = migrateManager.MigrateProfileFromMainProfileInterface(mainprofile, userInfo, new ComputerInfor { ComputerID = mainprofile.computerID }, mainprofile.productName, "", 0, typeUpdate == 1);
                    // The checks run in order. A result that is both an override and a new oven is
                    // reported only as IS_SUCCESS_UPDATE, and UpdateOvenFromDatabase is then not
                    // called.
                    if (iReturnValue.IsOverride)
                    {
                        returnObject = ResponseType.IS_SUCCESS_UPDATE;
                    }
                    else if (iReturnValue.IsDuplicatedProfile)
                    {
                        if (typeUpdate == 2)
                        {
                            returnObject = ResponseType.IS_NO_UPDATE;
                        }
                        else
                        {
                            returnObject = ResponseType.IS_DUPLICATE_PROFILE;
                        }
                    }
                    else if (iReturnValue.OvenCreatedResult == (int)OvenOperationResult.IS_CREATED_SUCCESSFULLY)
                    {
                        // UpdateOvenFromDatabase is only called when this import created an oven.
                        returnObject = ResponseType.IS_CREATE_OVEN;
                        VTARMViewerController.UpdateOvenFromDatabase();
                    }
                    else
                    {
                        returnObject = ResponseType.IS_SUCCESS_INSERT;
                    }
                }
                catch (GARDANIXException rge)
                {
                    // The prefix adds the factory name, or "null" when userInfo is null, so
                    // migration errors can be traced to the uploader.
                    prefixLog = migrateManager.GetHashCode() + "|" + (userInfo != null ? userInfo.FactoryName : "null") + " Add error.\n";
                    returnMessage = CreateError(rge);
                }
                catch (Exception ex)
                {
                    prefixLog = migrateManager.GetHashCode() + "|" + (userInfo != null ? userInfo.FactoryName : "null") + " Add error.\n";
                    returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
                }
                #endregion
            }
            // A full collection is forced after every call, including failed parses.
            GC.Collect();
            return CreateActionResult();
        }

        [AllowAnonymous]
        [HttpPost]
        [Route("autoUpload")]
        public IHttpActionResult AutoUpload(JObject obj)
        {
            try
            {
                // A missing Version key or an unparsable version string throws, and the catch
                // sends the JSON form.
                Version clientVersion = new Version(obj["Version"].ToString());
                if (clientVersion < new Version("0.0.0.19"))
                {
                    returnMessage = "VER001";
                }
                else
                {
                    // The JSON is serialized into returnMessage, so the client receives it as a
                    // string inside the message, not as an object.
                    var response = new { returnMessage = "VER001", version = AUTOUPLOADER_SUPPORT_VERSION };
                    returnMessage = JsonConvert.SerializeObject(response);
                }
            }
            catch (Exception)
            {
                var response = new { returnMessage = "VER001", version = AUTOUPLOADER_SUPPORT_VERSION };
                returnMessage = JsonConvert.SerializeObject(response);
            }
            GC.Collect();
            return CreateActionResult();
        }

        #region Error Log
        /// <summary>
        /// When usedForAutoUploader is false, the base controller builds the error. Otherwise
        /// gardanixErrorManager builds it from prefixLog and the method's namespace, type name and
        /// method name, and the parameters argument is not used.
        /// </summary>
        protected override string CreateError(Exception ex, MethodBase mb, string[] parameters = null)
        {
            string error = "";
            if (!this.usedForAutoUploader)
            {
                error = base.CreateError(ex, mb, parameters);
            }
            else
            {
                error = gardanixErrorManager.GetErrorString(this.prefixLog, ex, mb.DeclaringType.Namespace, mb.DeclaringType.Name, mb.Name);
            }
            return error;
        }

        /// <summary>
        /// The same choice applies for GARDANIXException. In the uploader branch, prefixLog and the
        /// exception go to gardanixErrorManager, and parameters is dropped.
        /// </summary>
        protected override string CreateError(GARDANIXException kicex, string[] parameters = null)
        {
            string error = "";
            if (!this.usedForAutoUploader)
            {
                error = base.CreateError(kicex, parameters);
            }
            else
            {
                error = gardanixErrorManager.GetErrorString(this.prefixLog, kicex);
            }
            return error;
        }
        #endregion

        /// <summary>
        /// Builds UserInformation from a JSON object with the optional keys factory,
        /// ovenManufacturer, ovenModel and ovenSerialNumber. Absent keys leave the matching field
        /// at its default.
        /// </summary>
        private GARDANIXDataStructure.UserInformation GetUserInfo(string userRequestInfo)
        {

            // JavaScriptSerializer gives a Dictionary<string, object> for a JSON object. A JSON
            // array or plain value fails this cast with InvalidCastException.
            var jUserRequestInfo = (Dictionary<string, object>)DeserializeJSONString(userRequestInfo);
            GARDANIXDataStructure.UserInformation userInfo = new GARDANIXDataStructure.UserInformation();
            // Each value is cast to string, so a number or object under one of these keys throws
            // InvalidCastException.
            if (jUserRequestInfo.ContainsKey("factory"))
            {
                userInfo.FactoryName = (string)jUserRequestInfo["factory"];
            }
            if (jUserRequestInfo.ContainsKey("ovenManufacturer"))
            {
                userInfo.OvenManufacturerName = (string)jUserRequestInfo["ovenManufacturer"];
            }
            if (jUserRequestInfo.ContainsKey("ovenModel"))
            {
                userInfo.ModelName = (string)jUserRequestInfo["ovenModel"];
            }
            if (jUserRequestInfo.ContainsKey("ovenSerialNumber"))
            {
                userInfo.OvenSerialNumber = (string)jUserRequestInfo["ovenSerialNumber"];
            }
            return userInfo;

        }
        /// <summary>
        /// Parses JSON text into JavaScriptSerializer's loose object graph, for example
        /// dictionaries for objects.
        /// </summary>
        private object DeserializeJSONString(string str)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(str);
        }

        /// <summary>
        /// Loads every process window and keeps those whose first section has exactly
        /// numberOfProductTCs TC specs, or that use the same spec for all TCs. The names are
        /// returned sorted. For example, 6 product TCs keeps windows with 6 TC specs in section 0
        /// plus all same-spec windows. On an exception it returns null and sets returnMessage.
        /// </summary>
        public List<string> _GetValidProcessWindows(int numberOfProductTCs)
        {
            // The default error text is set first, so it stays in returnMessage unless a caller
            // replaces it.
            returnMessage = DEFAULT_ERROR_TEXT;
            List<string> names = null;
            try
            {
                List<ProcessWindowHeaderInfo> results; 
                using (var processWindowManager = new GARDANIXProcessWindowManagers())
                {
                    results = processWindowManager.GetAllProcessWindows();
                }
                // processSpecTCForSections[0] requires each window to have at least one section.
                // An empty list throws and lands in the catch. OrderBy sorts the names with the
                // default string comparer.
                results = results
                    .Where(x => x.processSpecTCForSections[0].Count == numberOfProductTCs || x.SameSpecForAllTCs == true)
                    .OrderBy(x => x.ProcessWindowName)
                    .ToList();
                names = results.Select(p => p.ProcessWindowName).ToList();
            }
            catch (GARDANIXException rge)
            {
                returnMessage = CreateError(rge);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod());
            }
            return names;
        }

        /// <summary>
        /// Returns the XML form of a newly constructed CMainProfileStructure, which shows the
        /// element layout that XmlSerializer produces for that type.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        [Route("getProfileXML")]
        public HttpResponseMessage GetProfileXML()
        {
            // No data is loaded. The output shows only the values the constructor sets.
            CMainProfileStructure profile = new CMainProfileStructure();
            XmlSerializer serializer = new XmlSerializer(profile.GetType());
            string outputString = "";
            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, profile);
                outputString = textWriter.ToString();
            }

            // The content is sent as UTF-8 with the application/xml media type.
            return new HttpResponseMessage() 
            { 
                Content = new StringContent(outputString,Encoding.UTF8,"application/xml") 
            };
        }

        /// <summary>
        /// Writes the loaded profile as XML under DebugLog\Profiles in the application folder. The
        /// path uses a folder built from the product name and a file built from the profile name.
        /// Nothing is written unless ExportXMLForDebugLog.IsWriteLog is on.
        /// </summary>
        private void DoExportXMLProfile(MainProfileInterface mainProfile)
        {
            // With the flag off, no XML element is built and no folder is touched.
            if (ExportXMLForDebugLog.IsWriteLog)
            {
                try
                {
                    ExPortXMLFile exPortXMLFile = new ExPortXMLFile();
                    XElement x = exPortXMLFile.GetElementForProfile(mainProfile);
                    // The product folder is created if it does not exist, so the first export for
                    // a product also makes its directory.
                    string localPath = PathInFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"DebugLog\\Profiles"),mainProfile.productName);
                    if (!Directory.Exists(localPath))
                    {
                        Directory.CreateDirectory(localPath);
                    }
                    // The file path is built inside the product folder from the profile name. Save
                    // writes the file there, so a second export with the same names writes to the
                    // same path.
                    localPath = PathInFolder(localPath, mainProfile.profileName);
                    x.Save(localPath); 
                }
                catch (Exception ex)
                {
                    // a profile whose names make no file in the debug folder is not exported, and still loads
                    LogFile.WriteLog("Export XML profile: " + ex.Message, AppDomain.CurrentDomain.BaseDirectory + WEB_API_TRACE_LOG);
                }
            }
        }
    }
}
