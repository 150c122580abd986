using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Utility;

// GARDANIX dependency file
using GARDANIXDataStructure;
using KICARMViewerDll.LiveOvenManager;
using GARDANIXErrorManager;
using static GARDANIX.Web.Utility.KICHUBUtility;
using GARDANIXFileIO.Log;

namespace GARDANIX.Web.Hubs
{
    /// <summary>
    /// This hub handle incomming request to dashboard and send response back to client (via SignalR)
    /// </summary>
    [HubName("DashboardHub")]
    public class DashboardHub: Hub
    {
        /// <summary>
        /// Log path under the application base directory, shared by every hub instance.
        /// </summary>
        private static string _LogFile = AppDomain.CurrentDomain.BaseDirectory + "\\Log\\DashboardHub.log";

        // To manage all current connections
        private static readonly Dictionary<string, string> CurrentConnections = new Dictionary<string, string>();
        /// <summary>
        /// When false, the static senders swallow exceptions without logging them.
        /// </summary>
        private static bool _isWriteLog = true;

        #region DashboardHub Members
        public override Task OnConnected()
        {
            LogFile.WriteLog("OnConnected: " + Context.ConnectionId, _LogFile);
            
            AssignToSecurityGroup();

            return base.OnConnected();
        }

        

        /// <summary>
        /// Handling assign to security group
        /// </summary>
        private void AssignToSecurityGroup()
        {
            // Each connection joins exactly one group by authentication state. Every broadcast
            // below targets only "authenticated".
            string group = Context.User.Identity.IsAuthenticated ? "authenticated" : "anonymous";
            Groups.Add(Context.ConnectionId, group);

            lock (CurrentConnections)
            {
                // OnReconnected calls this again. The check keeps the first recorded group and
                // avoids a duplicate-key exception.
                if (!CurrentConnections.ContainsKey(Context.ConnectionId))
                {
                    // Safe the current connection
                    CurrentConnections.Add(Context.ConnectionId, group);
                }
            }
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            LogFile.WriteLog("OnDisconnected: " + Context.ConnectionId, _LogFile);
            
            RemoveFromSecurityGroups();
            return base.OnDisconnected(stopCalled);
        }

        /// <summary>
        /// This is a overrideable method. It's will be called when 1 connection reconnected
        /// </summary>
        /// <returns></returns>
        public override Task OnReconnected()
        {
            LogFile.WriteLog("OnReconnected: " + Context.ConnectionId, _LogFile);

            // re-add dashboard connection
            AssignToSecurityGroup();

            return base.OnReconnected();
        }

        /// <summary>
        /// Handling remove from security group
        /// </summary>
        private void RemoveFromSecurityGroups()
        {
            // Both groups are left because the connection's group is not looked up here.
            Groups.Remove(Context.ConnectionId, "authenticated");
            Groups.Remove(Context.ConnectionId, "anonymous");

            lock (CurrentConnections)
            {
                if (CurrentConnections.ContainsKey(Context.ConnectionId))
                {
                    CurrentConnections.Remove(Context.ConnectionId);
                }
            }
        }
        #endregion

        #region Client Sent Stuff
        /// <summary>
        /// Send live oven data to all connection
        /// </summary>
        /// <param name="computerID"></param>
        /// <param name="laneID"></param>
        /// <param name="ovenID"></param>
        [Authorize]
        public static void SendLiveOvenData(string computerID = null, int laneID = 0, string ovenID = null)
        {
            // CurrentConnections also counts anonymous connections, so data is built and sent
            // whenever anyone is connected. With zero connections nothing happens.
            if (CurrentConnections.Count > 0)
            {
                var _hubContext = GlobalHost.ConnectionManager.GetHubContext<DashboardHub>();
                
                try
                {
                    // Without a dongle, the authenticated group gets DONGLE_ERROR instead of oven
                    // data.
                    if (BaseApiController.CheckDongle())
                    {
                        // Convert to list
                        var _ovenList = VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.ToList();
                        // With both ids null, the full list is sent. Otherwise one oven is matched
                        // on pcID, LaneID and ovenID, and nothing is sent when none matches.
                        if (computerID == null && ovenID == null)
                        {
                            // Return full list
                            _hubContext.Clients.Group("authenticated").OnMessage(DashBoardTypeHub.LIVE_OVEN, _ovenList);
                        }
                        else
                        {
                            // Return specified oven data
                            GARDANIXLiveOven _oven = _ovenList.FirstOrDefault(o => o.pcID == computerID && o.LaneID == laneID && o.ovenID == ovenID);
                            if (_oven != null)
                                _hubContext.Clients.Group("authenticated").OnMessage(DashBoardTypeHub.ONE_LIVE_OVEN, _oven);
                        }
                        
                    }
                    else
                    {
                        String _strError = Utility.KICHUBUtility.GARDANIXErrorManager.GetErrorMessage(GARDANIXErrorManager.ServerError.NO_DONGLE, null);
                        _hubContext.Clients.Group("authenticated").OnMessage(DashBoardTypeHub.DONGLE_ERROR, new { Error = _strError});
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so callers never see them.
                    if (_isWriteLog)
                        LogFile.WriteLog("SendLiveOvenData: " + ex.Message, _LogFile);
                }
            }
        }

        /// <summary>
        /// Send recent profile to client via signalR
        /// </summary>
        /// <param name="profileID"></param>
        /// <param name="startTime">FT Start Time</param>
        /// <param name="type"></param>
        [Authorize]
        public static void SendRecentProfile(Guid profileID, long? startTime, ResponseType type)
        {
            // Must be run on another Thread, beside Database thread
            // Run call back function here to get nothing to show user
            // while retrieving data
            Task _t = new Task(() =>
            {
                // Runs on a new task while the caller returns at once. A null result sends
                // nothing.
                try
                {
                    var _resultObject = DashBoardController.GetRecentProfileNew(profileID, startTime, type);
                    if (_resultObject != null)
                    {
                        var _hubContext = GlobalHost.ConnectionManager.GetHubContext<DashboardHub>();

                        _hubContext.Clients.Group("authenticated").OnMessage(DashBoardTypeHub.RECENT_PROFILE, _resultObject);
                    }
                }
                catch (GARDANIXException ex)
                {
                    if (_isWriteLog)
                        LogFile.WriteLog("SendRecentProfile: " + ex.Message, _LogFile);
                }
                catch (Exception ex)
                {
                    if (_isWriteLog)
                        LogFile.WriteLog("SendRecentProfile: " + ex.Message, _LogFile);
                }
            });
            _t.Start();
        }

        /// <summary>
        /// Send recent profile list (2 items) to client via SignalR
        /// </summary>
        [Authorize]
        public static void SendRecentProfileList()
        {
            // Must be run on another Thread, beside Database thread
            // Run call back function here to get nothing to show user
            // while retrieving data
            Task _t = new Task(() =>
            {
                // Unlike SendRecentProfile, the result is sent even when it is null.
                try
                {
                    var _resultObject = DashBoardController.CalculateAndGetRecentProfiles();
                    var _hubContext = GlobalHost.ConnectionManager.GetHubContext<DashboardHub>();

                    _hubContext.Clients.Group("authenticated").OnMessage(DashBoardTypeHub.RECENT_PROFILE_LIST, _resultObject);
                }
                catch (GARDANIXException ex)
                {
                    if (_isWriteLog)
                    LogFile.WriteLog("SendRecentProfileList ALL: " + ex.Message, _LogFile);
                }
                catch (Exception ex)
                {
                    if (_isWriteLog)
                    LogFile.WriteLog("SendRecentProfileList ALL: " + ex.Message, _LogFile);
                }
            });
            _t.Start();
        }
        #endregion
    }
}
