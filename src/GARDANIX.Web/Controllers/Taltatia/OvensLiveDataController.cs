/*
 * Keeps an in-memory cache of live board and event data for each oven, keyed by the oven's display
 * ID, and serves it over HTTP. OvenChangeStatus reacts to an oven's VP starting or stopping.
 * AddLiveData fetches new boards for a run and merges them into the oven's entry, and Reset
 * empties the cache. GetAllOvenData reads an entry through GetLiveData and shapes it for the
 * client. The static methods and GetLiveData take one shared lock before touching the dictionary,
 * so they can be called from different threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.DataClasses;
using KICARMViewerDll;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXFileIO.Log;
using GARDANIXFileIO.Models.DataClasses;
using GARDANIXUtility;
using KICARMViewerDll.LiveOvenManager;
using GARDANIX.Web.Models.DataClasses.WebDashBoard;
using Newtonsoft.Json.Linq;

namespace GARDANIX.Web.Controllers.Taltatia
{
    [RoutePrefix("api/ovensLiveData")]
    public class OvensLiveDataController : BaseApiController
    {

        /// <summary>
        /// Error log under the application base directory; the catch blocks below write here, so
        /// errors in these methods are logged and swallowed rather than thrown to the caller.
        /// </summary>
        private static readonly string LogFile = AppDomain.CurrentDomain.BaseDirectory + "\\Log\\OvensLiveDataController.log";

        /// <summary>
        /// Static, so one cache is shared by all controller instances for the life of the app
        /// domain; AddLiveData tolerates a null value stored under a key.
        /// </summary>
        private static readonly Dictionary<string, SingleOvenLiveData> OvensLiveData =
            new Dictionary<string, SingleOvenLiveData>();

        /// <summary>
        /// Guards OvensLiveData; holding it across the whole of AddLiveData makes the prune, fetch
        /// and merge steps one unit.
        /// </summary>
        private static readonly Object Lock = new Object();
        
        /// <summary>
        /// Called when an oven's state changes. A stopped VP removes the oven's entry. A running VP
        /// with no entry yet seeds one from GARDANIXOvenMachineManager, using the display ID and
        /// the run's vpDataName. An existing entry is left as is, and an empty vpDataName adds
        /// nothing, so the next AddLiveData treats the run as new.
        /// </summary>
        public static void OvenChangeStatus(GARDANIXLiveOven gardanixLiveOven)
        {
            lock (Lock)
            {
                try
                {
                    if (!gardanixLiveOven.isVPRunning)
                    {
                        if (OvensLiveData.ContainsKey(gardanixLiveOven.ovenIDForDisplay))
                        {
                            OvensLiveData.Remove(gardanixLiveOven.ovenIDForDisplay);
                        }
                    }
                    else if (!OvensLiveData.ContainsKey(gardanixLiveOven.ovenIDForDisplay))
                    {
                        if (!string.IsNullOrEmpty(gardanixLiveOven.productionRun.vpDataName))
                        {
                            using (var gardanixOvenMachineManager = new GARDANIXOvenMachineManager())
                            {
                                var oldLiveData =
                                   gardanixOvenMachineManager.GetSingleLiveDataDetail(gardanixLiveOven.ovenIDForDisplay, gardanixLiveOven.productionRun.vpDataName);
                                OvensLiveData.Add(gardanixLiveOven.ovenIDForDisplay, oldLiveData);
                            }
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    GARDANIXFileIO.Log.LogFile.WriteLog("Error OvenChangeStatus: " + ex.Message, LogFile);
                }
            }

        }

        /// <summary>
        /// Refreshes one oven's entry for productionRunID. It decides between replacing the entry
        /// (a new run) and appending boards fetched from the highest cached board index.
        /// </summary>
        public static void AddLiveData(Guid productionRunID, string ovenIDForDisplay, long maxBoardIndex)
        {
            lock (Lock)
            {
                try
                {

                    // The loop walks the oven list, not the dictionary, so removing from
                    // OvensLiveData here does not disturb the enumeration.
                    foreach (var gardanixLiveOven in VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList)
                    {
                        if (!gardanixLiveOven.isVPRunning && OvensLiveData.ContainsKey(gardanixLiveOven.ovenIDForDisplay))
                        {
                            OvensLiveData.Remove(gardanixLiveOven.ovenIDForDisplay);
                        }
                    }

                    SingleOvenLiveData newData = null;
                    // 0 asks the manager for the run from its start; it stays 0 for a new run or
                    // an entry with no boards.
                    int tempMaxBoardIndex = 0;
                    bool isNewRun = false;
                    // An unknown oven or a different production run ID makes this a new run, whose
                    // fetched data replaces the entry.
                    if (OvensLiveData.ContainsKey(ovenIDForDisplay))
                    {
                        if (OvensLiveData[ovenIDForDisplay].ProductionRunID != productionRunID)
                        {
                            isNewRun = true;
                        }
                        else
                        {
                            if (OvensLiveData[ovenIDForDisplay].BoardInfos != null && OvensLiveData[ovenIDForDisplay].BoardInfos.Count > 0)
                            {
                                // Example: cached board indexes 1..5 give count 5 and max 5, so 5
                                // is passed to the fetch and its boards are appended. Indexes 1,
                                // 2, 5 give count 3, which is less than max 5. That marks gaps in
                                // the cache, so the index goes back to 0 and the whole run is
                                // refetched and replaces the entry.
                                tempMaxBoardIndex = OvensLiveData[ovenIDForDisplay].BoardInfos.Max(bo => bo.boardIndex);
                                if (OvensLiveData[ovenIDForDisplay].BoardInfos.Count < tempMaxBoardIndex)
                                {
                                    tempMaxBoardIndex = 0;
                                    isNewRun = true;
                                }
                            }

                        }
                    }
                    else
                    {
                        isNewRun = true;
                    }

                    //lets get the new data now
                    using (var gardaNixOvenMachineManager = new GARDANIXOvenMachineManager())
                    {
                        // Fetched while the lock is held, so every other cache reader and writer
                        // waits for this call.
                        newData = gardaNixOvenMachineManager.GetSingleLiveDataDetail(productionRunID, tempMaxBoardIndex);
                    }
                    if (isNewRun)
                    {
                        if (OvensLiveData.ContainsKey(ovenIDForDisplay))
                        {
                            OvensLiveData[ovenIDForDisplay] = newData;
                        }
                        else
                        {
                            OvensLiveData.Add(ovenIDForDisplay, newData);
                        }
                    }
                    else
                    {
                        // Reaching here means the key exists, so the indexer cannot throw; a null
                        // entry is first replaced by an empty one.
                        if (OvensLiveData[ovenIDForDisplay] == null)
                            OvensLiveData[ovenIDForDisplay] = new SingleOvenLiveData
                            {
                                BoardInfos = new List<BoardInfo>(),
                                ProductionRunID = Guid.Empty,
                                EventInfos = new List<EventInfo>()
                            };
                        List<BoardInfo> listBoard = OvensLiveData[ovenIDForDisplay].BoardInfos;
                        if (listBoard == null)
                        {
                            listBoard = OvensLiveData[ovenIDForDisplay].BoardInfos = new List<BoardInfo>();
                        }
                        if (listBoard != null)
                        {
                            // Concat keeps every board from both lists; the combined list is
                            // re-sorted by the time each board entered the oven.
                            listBoard = listBoard.Concat(newData.BoardInfos).ToList();
                            OvensLiveData[ovenIDForDisplay].BoardInfos =
                                listBoard.OrderBy(bo => bo.timeBoardEnteredOven).ToList();
                        }
                        // Events are not merged: the fetched list replaces the cached one, and the
                        // run ID is taken from the fetched data.
                        OvensLiveData[ovenIDForDisplay].EventInfos = newData.EventInfos;
                        OvensLiveData[ovenIDForDisplay].ProductionRunID = newData.ProductionRunID;
                    }
                }
                catch (Exception ex)
                {
                    GARDANIXFileIO.Log.LogFile.WriteLog("Error AddDataLive: " + ex.Message, LogFile);
                }
            }
        }


        /// <summary>
        /// Returns the cached entry for the oven, or null when there is none or the lookup fails.
        /// </summary>
        public SingleOvenLiveData GetLiveData(string ovenIDForDisplay)
        {
            lock (Lock)
            {
                try
                {
                    if (OvensLiveData.ContainsKey(ovenIDForDisplay))
                    {
                        return OvensLiveData[ovenIDForDisplay];
                    }
                }
                catch (Exception ex)
                {
                    GARDANIXFileIO.Log.LogFile.WriteLog("Error GetLiveData: " + ex.Message, LogFile);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an oven's status object plus its cached boards and events. The cache is read
        /// only while that oven's VP is running. Otherwise, or for an unknown oven, both lists are
        /// empty and ProductionRunID is Guid.Empty. A body without ovenIDForDisplay throws on
        /// ToString and ends in the general catch.
        /// </summary>
        [HttpPost]
        [DeflateCompression]
        [Route("GetAllOvenData")]
        [AllowAnonymous]
        public IHttpActionResult GetAllOvenData(JObject obj)
        {
            try
            {
                string ovenIDForDisplay = obj["ovenIDForDisplay"].ToString();
                var liveOven = VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.FirstOrDefault(ov => ov.ovenIDForDisplay == ovenIDForDisplay);
                SingleOvenLiveData liveData = null;
                if (liveOven != null && liveOven.isVPRunning) // is VP running
                {
                    liveData = GetLiveData(ovenIDForDisplay);
                }
                var returnBoardInfos = new List<object>();
                var returnEventInfos = new List<object>();
                var productionRunID = Guid.Empty;
                if (liveData != null)
                {
                    // Boards are sent ordered by boardIndex, while the cache keeps them by entry
                    // time. Cast<object> lets the anonymous projection fit the List<object>
                    // declared above.
                    returnBoardInfos = liveData.BoardInfos
                        .OrderBy(boardInfo => boardInfo.boardIndex)
                        .Select(boardInfo => new
                        {
                            displayHighestPWI = (float)GARDANIXDataUtility.LimitTheMaxPWI(boardInfo.displayHighestPWI),
                            isEvent = boardInfo.isEvent,
                            boardID = boardInfo.boardID,
                            boardIndex = boardInfo.boardIndex
                        })
                        .ToList()
                        .Cast<object>()
                        .ToList();
                    returnEventInfos = liveData.EventInfos
                        .OrderBy(eventInfo => eventInfo.currentTime)
                        .Select(eventInfo => new
                        {
                            eventImage = eventInfo.eventImage,
                            eventText = eventInfo.eventText,
                            currentTime = eventInfo.currentTime
                        })
                        .ToList()
                        .Cast<object>()
                        .ToList();
                    productionRunID = liveData.ProductionRunID;

                }
                // OvenInfo is the matched live oven object and is null when no oven has that
                // display ID.
                returnObject = new
                {
                    OvenInfo = liveOven,
                    LiveData = new
                    {
                        ReturnBoardInfos = returnBoardInfos,
                        ReturnEventInfos = returnEventInfos,
                        ProductionRunID = productionRunID
                    }
                };
            }
            catch (GARDANIXException kex)
            {
                returnMessage = CreateError("TEST001", "Error SenAllData - kex: " + kex.Message);
                GARDANIXFileIO.Log.LogFile.WriteLog("Error SenAllData - kex: " + kex.Message, LogFile);
            }
            catch (Exception ex)
            {
                returnMessage = CreateError("TEST002", "Error SenAllData: " + ex.Message);
                GARDANIXFileIO.Log.LogFile.WriteLog("Error SenAllData: " + ex.Message, LogFile);
            }
            return CreateActionResult();
        }

        private bool IsUseCompensation(string vpID)
        {
            // check to get vp using compensation
            using (var model = new VirtualProfileModel())
            {
                return model.GetCompensationVPList(new List<string> {vpID}).Any();
            }
        }

        /// <summary>
        /// Empties the whole cache; later OvenChangeStatus or AddLiveData calls rebuild entries
        /// from the manager.
        /// </summary>
        public static void Reset()
        {
            lock (Lock)
            {
                try
                {
                    OvensLiveData.Clear();
                }
                catch (Exception ex)
                {
                    GARDANIXFileIO.Log.LogFile.WriteLog("Error Reset OvensLiveData: " + ex.Message, LogFile);
                }
            }
        }
    }
}
