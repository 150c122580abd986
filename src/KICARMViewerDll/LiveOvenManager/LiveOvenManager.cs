using System.Collections.Generic;
using System.Linq;
using GARDANIXDataStructure;
using KICARMViewerDll.Data;

namespace KICARMViewerDll.LiveOvenManager
{
    /// <summary>
    /// The registry of the live ovens, one entry per oven (ovenIDForDisplay): the ovens the oven PCs report on,
    /// and the known ovens no PC reports on (offline). Safe to use from many threads.
    /// </summary>
    public class LiveOvenManager
    {
        private readonly List<GARDANIXLiveOven> ovens = new List<GARDANIXLiveOven>();

        /// <summary>A copy of the registry, in the order the ovens came in.</summary>
        public List<GARDANIXLiveOven> GARDANIXLiveOvenList
        {
            get
            {
                lock (ovens)
                {
                    return ovens.ToList();
                }
            }
        }

        /// <summary>Records what an oven PC reports on an oven lane, in place of what was known of that oven; flag is 0.</summary>
        public void AddOven(GARDANIXLiveOven oven, int flag)
        {
            if (string.IsNullOrEmpty(oven.ovenIDForDisplay))
            {
                oven.ovenIDForDisplay = oven.ovenID;
            }
            lock (ovens)
            {
                // The lane now reports on this oven: another oven it reported on is no longer live
                foreach (var other in ovens.Where(o => o.pcID == oven.pcID && o.LaneID == oven.LaneID && o.ovenIDForDisplay != oven.ovenIDForDisplay))
                {
                    SetOffline(other);
                }
                int index = ovens.FindIndex(o => o.ovenIDForDisplay == oven.ovenIDForDisplay);
                if (index >= 0)
                {
                    ovens[index] = oven;
                }
                else
                {
                    ovens.Add(oven);
                }
            }
        }

        /// <summary>The oven PC no longer reports on that lane: its oven stays listed, offline; flag is 0.</summary>
        public void RemoveOven(GARDANIXLiveOven oven, int flag)
        {
            lock (ovens)
            {
                foreach (var known in ovens.Where(o => o.pcID == oven.pcID && o.LaneID == oven.LaneID))
                {
                    SetOffline(known);
                }
            }
        }

        /// <summary>Takes in the stored ovens that are not in the registry yet, with the names of their oven PCs.</summary>
        public void UpdateOfflineOvenList(List<GARDANIXLiveOven> offlineOvens, List<ComputerInfor> computers)
        {
            lock (ovens)
            {
                foreach (var oven in offlineOvens)
                {
                    var computer = computers == null ? null : computers.FirstOrDefault(c => c.ComputerID == oven.pcID);
                    if (computer != null && string.IsNullOrEmpty(oven.computerName))
                    {
                        oven.computerName = computer.ComputerName;
                    }
                    if (!ovens.Any(o => o.ovenIDForDisplay == oven.ovenIDForDisplay))
                    {
                        ovens.Add(oven);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the oven each oven PC lane reports on now, and the PC's name; with doMergeOvens, an oven of that list
        /// not in the registry yet comes in offline.
        /// </summary>
        public void UpdateCurrentOvenInFactoryList(List<CurrentOvenInfoSupportDualLane> currentOvens, bool doMergeOvens)
        {
            lock (ovens)
            {
                foreach (var current in currentOvens)
                {
                    var oven = ovens.FirstOrDefault(o => o.pcID == current.ComputereID && o.LaneID == current.LaneID && o.liveOvenStatus == enLiveOvenStatus.RUNNING);
                    if (oven != null)
                    {
                        oven.ovenID = current.OvenID;
                        oven.computerName = current.ComputerName;
                    }
                    else if (doMergeOvens && !ovens.Any(o => o.ovenIDForDisplay == current.OvenID))
                    {
                        var added = new GARDANIXLiveOven(current.ComputereID, current.OvenID, current.ComputerName, current.OvenID, current.LaneID);
                        SetOffline(added);
                        ovens.Add(added);
                    }
                }
            }
        }

        /// <summary>The oven PC was renamed.</summary>
        public void UpdateComputerName(string computerID, string computerName)
        {
            lock (ovens)
            {
                foreach (var oven in ovens.Where(o => o.pcID == computerID))
                {
                    oven.computerName = computerName;
                }
            }
        }

        private static void SetOffline(GARDANIXLiveOven oven)
        {
            oven.alarmID = (int)eOvenAlarm.NOT_ONLINE;
            oven.isVPRunning = false;
            oven.currentPWI = ARMDefine.NO_PWI_RECORDED;
            oven.CreateMessageAndStatus();
        }
    }
}
