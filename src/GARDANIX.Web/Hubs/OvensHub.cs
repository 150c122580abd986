/*
 * SignalR hub that pushes live oven data to browser connections grouped by oven display ID.
 * Clients call JoinOven and LeaveOven to add or remove their connection in a static map shared by
 * all hub instances, and disconnects remove the mapping too. The static SendLiveOvenData and
 * SendDetailLiveOvenData methods look up the map and send to every connection for an oven through
 * the global hub context, each on its own task. Every entry point catches all exceptions and
 * writes them to a log file instead of rethrowing.
 */
using KICARMViewerDll.LiveOvenManager;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXErrorManager.BLogic;
using GARDANIXFileIO.Log;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Models.DataClasses;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARDANIX.Web.Hubs
{
    [HubName("OvensHub")]
    public class OvensHub : Hub
    {
        /// <summary>
        /// Log file under the application base directory that every handler here writes its errors
        /// to.
        /// </summary>
        private static readonly string LogFile = AppDomain.CurrentDomain.BaseDirectory + "\\Log\\OvensHub.log";
        /// <summary>
        /// Static because SignalR creates a new hub instance for each call. It maps a trimmed oven
        /// display ID to the connection IDs watching that oven.
        /// </summary>
        private static readonly ConnectionMapping<string> Connections = new ConnectionMapping<string>();

        // Joins a oven
        public void JoinOven(string ovenIDForDisplay)
        {
            try
            {
                // Trimming keeps keys consistent with LeaveOven and SendLiveOvenData. A null ID
                // throws here, and the error is logged by the general catch.
                ovenIDForDisplay = ovenIDForDisplay.Trim();
                // Only an oven present in the live oven list can be joined.
                if (VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.FirstOrDefault(ov => ov.ovenIDForDisplay == ovenIDForDisplay) != null)
                {
                    Connections.Add(ovenIDForDisplay, Context.ConnectionId);
                }
                else
                {
                    // Replies only to the calling connection with an ERROR message carrying "-1".
                    Clients.Client(Context.ConnectionId).OnMessage(OvenSingleLiveType.ERROR, "-1");
                }
            }
            catch (GARDANIXException kex)
            {
                GARDANIXFileIO.Log.LogFile.WriteLog("Error JoinOven - kex: " + kex.Message, LogFile);
            }
            catch (Exception ex)
            {
                GARDANIXFileIO.Log.LogFile.WriteLog("Error JoinOven: " + ex.Message, LogFile);
            }
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            try
            {
                // Finds the oven this connection joined so that only that entry is removed.
                string ovenIDForDisplay = Connections.GetKeyByConnectionId(Context.ConnectionId);
                Connections.Remove(ovenIDForDisplay, Context.ConnectionId);
                // If the lookup or removal throws, the error is logged and the base handler is not
                // called. The method then returns null instead of a task.
                return base.OnDisconnected(stopCalled);
            }
            catch (GARDANIXException kex)
            {
                GARDANIXFileIO.Log.LogFile.WriteLog("Error OnDisconnected - kex: " + kex.Message, LogFile);
            }
            catch (Exception ex)
            {
                GARDANIXFileIO.Log.LogFile.WriteLog("Error OnDisconnected: " + ex.Message, LogFile);
            }
            return null;
        }

        // Leaves a group
        public void LeaveOven(string ovenIDForDisplay)
        {
            try
            {
                // Trimmed so the key matches the one stored by JoinOven.
                ovenIDForDisplay = ovenIDForDisplay.Trim();
                Connections.Remove(ovenIDForDisplay, Context.ConnectionId);
            }
            catch (GARDANIXException kex)
            {
                GARDANIXFileIO.Log.LogFile.WriteLog("Error LeaveOven - kex: " + kex.Message, LogFile);
            }
            catch (Exception ex)
            {
                GARDANIXFileIO.Log.LogFile.WriteLog("Error LeaveOven: " + ex.Message, LogFile);
            }
        }

        public static void SendLiveOvenData(string ovenIDForDisplay)
        {
            // Runs on a thread-pool task, so the caller returns at once, and exceptions are logged
            // inside the task rather than reaching the caller.
            new Task(() =>
            {
                try
                {
                    ovenIDForDisplay = ovenIDForDisplay.Trim();
                    // Skips the oven lookup when nobody is watching this oven.
                    if (Connections.ContainsKey(ovenIDForDisplay))
                    {
                        // Wrapped as "result". The value is null if the oven has since left the
                        // live list, and it is still sent.
                        var liveOven = new { result = VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.FirstOrDefault(ov => ov.ovenIDForDisplay == ovenIDForDisplay) };
                        SendDataToGroup(ovenIDForDisplay, OvenSingleLiveType.DATA_OVEN, liveOven);
                    }
                }
                catch (GARDANIXException kex)
                {
                    GARDANIXFileIO.Log.LogFile.WriteLog("Error SendLiveOvenData - kex: " + kex.Message, LogFile);
                }
                catch (Exception ex)
                {
                    GARDANIXFileIO.Log.LogFile.WriteLog("Error SendLiveOvenData: " + ex.Message, LogFile);
                }
            }).Start();
        }

        public static void SendDetailLiveOvenData(Guid productionRunID, string ovenIDForDisplay)
        {
            new Task(() =>
            {
                try
                {
                    // The ID is not trimmed here. Guid.Empty means there is no production run, so
                    // nothing is sent.
                    if (Connections.ContainsKey(ovenIDForDisplay) && productionRunID != Guid.Empty)
                    {
                        SingleOvenLiveData liveOvenData = null;
                        // The manager is disposed before sending, so only the fetched detail
                        // leaves the block.
                        using (GARDANIXOvenMachineManager manager = new GARDANIXOvenMachineManager())
                        {
                            liveOvenData = manager.GetSingleLiveDataDetail(productionRunID);
                        }
                        var data = new { live = liveOvenData };
                        SendDataToGroup(ovenIDForDisplay, OvenSingleLiveType.DETAIL_OVEN, data);
                    }
                }
                catch (GARDANIXException kex)
                {
                    GARDANIXFileIO.Log.LogFile.WriteLog("Error SendDetailLiveOvenData - kex: " + kex.Message, LogFile);
                }
                catch (Exception ex)
                {
                    GARDANIXFileIO.Log.LogFile.WriteLog("Error SendDetailLiveOvenData: " + ex.Message, LogFile);
                }
            }).Start();
        }

        private static void SendDataToGroup(string group, OvenSingleLiveType type, object data)
        {
            // Static methods have no hub instance, so they reach clients through the hub context
            // from GlobalHost.
            IHubContext myHubContext = GlobalHost.ConnectionManager.GetHubContext<OvensHub>();
            // Each connection mapped to the oven gets its own message, rather than using SignalR
            // groups.
            var connections = Connections.GetConnections(group);
            foreach (var connection in connections)
            {
                myHubContext.Clients.Client(connection).OnMessage(type, data);
            }
        }

        /// <summary>
        /// Private, so clients cannot call it. It sends the oven summary and its detail to the
        /// current connection only.
        /// </summary>
        private void SendAllData(string ovenIDForDisplay)
        {
            new Task(() =>
            {
                try
                {
                    var liveOven = VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.FirstOrDefault(ov => ov.ovenIDForDisplay == ovenIDForDisplay);
                    SingleOvenLiveData liveOvenData = null;
                    // Detail is fetched only while the oven reports a running process, using its
                    // production run data name.
                    if (liveOven != null && liveOven.isVPRunning)
                    {
                        using (GARDANIXOvenMachineManager manager = new GARDANIXOvenMachineManager())
                        {
                            liveOvenData = manager.GetSingleLiveDataDetail(ovenIDForDisplay, liveOven.productionRun.vpDataName);
                        }
                    }
                    // When there is no detail, an empty one with empty lists and Guid.Empty is
                    // sent, so the client always receives a non-null detail.
                    var data = new { live = liveOven, detail = liveOvenData ?? new SingleOvenLiveData() { BoardInfos = new List<BoardInfo>(), ProductionRunID = Guid.Empty, EventInfos = new List<EventInfo>() } };
                    // A missing oven is logged, but the message is still sent with live set to
                    // null.
                    if (liveOven == null)
                    {
                        GARDANIXFileIO.Log.LogFile.WriteLog("SendAllData - oven is null: " + ovenIDForDisplay, LogFile);
                    }
                    Clients.Client(Context.ConnectionId).OnMessage(OvenSingleLiveType.DATA_ALL, data);
                }
                catch (GARDANIXException kex)
                {
                    GARDANIXFileIO.Log.LogFile.WriteLog("Error SendAllData - kex: " + kex.Message, LogFile);
                }
                catch (Exception ex)
                {
                    GARDANIXFileIO.Log.LogFile.WriteLog("Error SendAllData: " + ex.Message, LogFile);
                }
            }).Start();
        }

    }
}
