/*
 * Enforces a dongle limit on how many client computers may hold a license mapping, using one
 * static cached list of computer records loaded through the autoupload manager. Checks read that
 * list, loading it first when it is still null, and write changes back through
 * UpdateComputerInfor, usually reloading the list afterwards. A first upload goes through
 * CheckLicenseConnectBeforeRun, which rejects clashing computer names and then compares summed
 * license counts with the dongle limit. Later uploads go through CheckLicenseConnect, which ranks
 * mapped computers by TimeConnect. UnMappingLicense frees mappings by computer ID, and a dongle
 * value of -1 makes the capacity checks pass.
 */
using GARDANIX.Web.Utility;
using GARDANIXDatabaseModelSQLServer;
using GARDANIXDatabaseModels;
using GARDANIXDataBusiness;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXErrorManager;
using GARDANIXFileIO.AppSetting;
using GARDANIXFileIO.Log;
using GARDANIXUtility;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace GARDANIX.Web.Models.Business
{
    public class VantageLicenses : IDisposable
    {
        /// <summary>
        /// Log path is resolved against the application base directory, so every instance and the
        /// background refresh write to the same file.
        /// </summary>
        private static string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log/OvenLicenses.log");
        /// <summary>
        /// Static, so it serialises CheckLicenseConnect and UnMappingLicense across all instances;
        /// CheckLicenseConnectBeforeRun locks _lock instead.
        /// </summary>
        private static object Lock = new object();
        private static object _lock = new object();

        private GARDANIXAutouploadManagers gardanixAutoupload;
        /// <summary>
        /// Static cache shared by every instance and by the background task in SetLocationList;
        /// each reload replaces the whole list reference rather than editing it in place.
        /// </summary>
        private static List<ComputerInfor> LocationInfor { get; set; }

        public VantageLicenses()
        {
            gardanixAutoupload = new GARDANIXAutouploadManagers();
            // Only the first instance that finds the cache empty pays for the database read; later
            // instances reuse the shared list.
            if (LocationInfor == null)
                LoadListLocation();
        }

        public static void SetLocationList()
        {
            // Runs the reload on a new task with its own manager, so the caller returns at once
            // and the cache is swapped whenever the query finishes.
            new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    using (GARDANIXAutouploadManagers gardanixAutoupload = new GARDANIXAutouploadManagers())
                    {
                        LocationInfor = gardanixAutoupload.GetAllComputer();
                    }
                }
                catch (Exception ex)
                {
                    LogFile.WriteLog("VantageLicenses - SetLocationList: " + ex.Message, logFile);
                }
            }).Start();
        }

        public void LoadListLocation()
        {
            try
            {
                // On failure the exception is only logged and LocationInfor keeps its previous
                // value, which may still be null.
                LocationInfor = gardanixAutoupload.GetAllComputer();
            }
            catch (Exception ex)
            {
                LogFile.WriteLog("VantageLicenses - SetLocationList: " + ex.Message, logFile);
            }
        }

        public List<ComputerInfor> GetListComputerWithoutDB()
        {
            if (LocationInfor == null)
                LoadListLocation();
            return LocationInfor;
        }

        public List<ComputerInfor> GetList()
        {
            // Unlike GetListComputerWithoutDB, this always reloads from the database before
            // returning.
            LoadListLocation();
            return LocationInfor;
        }

        //4.Check license moi lan auto upload khi Client/ARM ket noi toi server 
        public bool CheckLicenseConnect(GARDANIXDataStructure.ComputerInfor computerInfor, ref string sResult)
        {
            lock (Lock)
            {
                bool result = false;
                // The dongle model supplies the allowed number of locations; -1 is treated as
                // unlimited by the check below.
                var maxLocation = Web.Controllers.Taltatia.BaseApiController.GardanixDongleModel.GetNumberOfLocation();
                if (CheckLicenseConnected(computerInfor, maxLocation, ref sResult))
                {
                    result = true;
                }
                return result;
            }
        }

        //1.Check license khi AUTO UPLOAD DAU TIEN KHI Client/ARM ket noi toi server
        public bool CheckLicenseConnectBeforeRun(GARDANIXDataStructure.ComputerInfor computerInfor, ref string errorCode)
        {
            bool result = false;

            lock (_lock)
            {
                // A name clash ends the method here with errorCode already set, so no capacity
                // check or factory refresh happens.
                if (!CheckExistedComputerName(computerInfor, ref errorCode))
                {
                    var maxLocation = Web.Controllers.Taltatia.BaseApiController.GardanixDongleModel.GetNumberOfLocation();
                    if (BeforeCheckLicenseConnected(computerInfor, maxLocation, ref errorCode))
                    {
                        result = true;
                    }
                    // The oven factory view is refreshed whether or not the capacity check passed,
                    // because BeforeCheckLicenseConnected persists the mapping state either way.
                    using (OvenFactoryModel ovenFactoryMOdel = new OvenFactoryModel(MyStatic.MyLiveOvenManager))
                    {
                        ovenFactoryMOdel.UpdateCurrentOvenInFactory(true, true);
                    }
                }
            }

            return result;
        }

        public bool IsRegisteredLocation(GARDANIXDataStructure.ComputerInfor computerInfor)
        {
            bool result = false;
            if (LocationInfor == null)
                LoadListLocation();
            var info = LocationInfor.FirstOrDefault(l =>
                                                                      l.ComputerID == computerInfor.ComputerID);
            if (info != null)
                result = info.IsMapPing ?? false;
            return result;
        }

        private bool CheckExistedComputerName(GARDANIXDataStructure.ComputerInfor computerInfor, ref string errorCode)
        {
            bool result = false;
            if (LocationInfor == null)
                LoadListLocation();
            var info = LocationInfor.FirstOrDefault(l =>
                                    l.ComputerID == computerInfor.ComputerID);
            if (info != null)
            {
                // For a known ID, a clash means the name changed to one another ID already uses;
                // e.g. ID 7 renamed from "A" to "B" clashes when ID 9 is named "B", but keeping
                // "A" never clashes.
                if (computerInfor.ComputerName != info.ComputerName &&
                    LocationInfor.Exists(l => l.ComputerID != computerInfor.ComputerID
                                           && l.ComputerName == computerInfor.ComputerName))
                {
                    result = true;
                }
            }
            else
            {
                // For an unknown ID, any existing record with the same name is a clash.
                result = LocationInfor.Exists(l => l.ComputerName == computerInfor.ComputerName);
            }
            if (result)
                errorCode = LicenseError.EXISTED_LOCATION_NAME;
            return result;
        }

        //2.Free License
        public bool UnMappingLicense(List<string> list)
        {
            lock (Lock)
            {
                bool result = false;
                if (list != null)
                {
                    // Reloads first so the flags are cleared on current records; every entry whose
                    // ComputerID matches an ID in the list is unmapped.
                    LoadListLocation();
                    foreach (var c in list)
                    {
                        foreach (var l in LocationInfor)
                        {
                            if (c == l.ComputerID)
                            {
                                l.IsMapPing = false;
                                // Both timestamps are reset to now; TimeConnect is the ordering
                                // key used when ranking mapped computers.
                                l.TimeConnect = DateTime.Now;
                                l.LastTimeConnect = DateTime.Now;
                                if (UpdateComputerInfor(l))
                                    result = true;
                            }
                        }
                    }
                }
                // The factory refresh and dashboard push run even when the list is null or nothing
                // matched.
                using (OvenFactoryModel ovenFactoryMOdel = new OvenFactoryModel(MyStatic.MyLiveOvenManager))
                {
                    ovenFactoryMOdel.UpdateCurrentOvenInFactory(true, true);
                    Hubs.DashboardHub.SendLiveOvenData(null, 0, null);
                }

                return result;
            }
        }

        //5.Check so luong loation co vuot qua so lan license khong?
        private bool CheckLicenseConnected(GARDANIXDataStructure.ComputerInfor computerInfor, int numberOfDongle, ref string errorCode)
        {
            bool result = false;
            bool isContainInfor = false;
            if (LocationInfor == null)
                LoadListLocation();
            // The computer must already be mapped in the cache; otherwise the result stays false
            // and LOCATION_ARE_REMOVED is reported.
            var info = LocationInfor.FirstOrDefault(o => o.ComputerID == computerInfor.ComputerID);
            if (info != null)
            {
                if (info.IsMapPing.HasValue)
                {
                    if (info.IsMapPing.Value)
                        isContainInfor = true;
                }
            }
            if (isContainInfor)
            {
                if (numberOfDongle == -1)
                    result = true;
                else
                {
                    // Mapped computers are ranked oldest TimeConnect first; info comes from the
                    // same cached list, so IndexOf finds it by reference.
                    var listComputer = LocationInfor.Where(o => o.IsMapPing == true)
                                                  .OrderBy(o => o.TimeConnect)
                                                  .ToList();
                    if (listComputer != null)
                    {
                        // With a limit of 3 and mapped order A, B, C, D, D has index 3 and fails,
                        // while A to C pass.
                        if (listComputer.IndexOf(info) < numberOfDongle)
                        {
                            result = true;
                        }
                        else
                        {
                            // A computer ranked beyond the limit loses its mapping in the
                            // database, and the cache is reloaded to match.
                            info.IsMapPing = false;
                            UpdateComputerInfor(info);
                            LoadListLocation();
                        }
                    }
                }
            }
            if (!result)
            {
                errorCode = LicenseError.LOCATION_ARE_REMOVED;
            }
            return result;
        }

        //3(1).Check so luong location co vuot qua so luong license khong truoc khi chay bang cach cong tat ca so luong license cua cac computer da map roi moi check
        private bool BeforeCheckLicenseConnected(GARDANIXDataStructure.ComputerInfor computerInfor, int numberOfDongle, ref string errorCode)
        {
            bool result = false;
            if (LocationInfor == null)
                LoadListLocation();
            var listComputer = LocationInfor.Where(o => o.IsMapPing == true)
                                              .OrderBy(o => o.TimeConnect)
                                              .ToList();
            if (listComputer != null)
            {
                // Sum over int? skips null counts and gives 0 when no computer is mapped.
                int? totalLicense = listComputer.Sum(o => o.NumberOfLicence);

                if (numberOfDongle == -1)
                    result = true;
                else
                {
                    // An already mapped computer is inside the total, so only the total is
                    // compared; a new one adds its own count, e.g. total 8 plus 3 against limit 10
                    // gives 11 and is rejected.
                    if (listComputer.Exists(o => o.ComputerID == computerInfor.ComputerID))
                    {
                        if (totalLicense <= numberOfDongle)
                            result = true;
                    }
                    else
                    {
                        // If computerInfor.NumberOfLicence is null the lifted sum is null, the
                        // comparison is false, and the computer is rejected.
                        if (totalLicense + computerInfor.NumberOfLicence <= numberOfDongle)
                            result = true;
                    }
                }
                if (!result)
                {
                    // Only a known computer is explicitly unmapped; for an unknown one IsMapPing
                    // keeps whatever the caller supplied.
                    if (LocationInfor.Exists(o => o.ComputerID == computerInfor.ComputerID))
                    {
                        computerInfor.IsMapPing = false;
                        computerInfor.LastTimeConnect = DateTime.Now;
                    }
                    errorCode = LicenseError.REACH_MAX_LOCATION;
                }
                else
                {
                    computerInfor.IsMapPing = true;
                    computerInfor.LastTimeConnect = DateTime.Now;
                }
                // The incoming object, not the cached record, is written to the database on both
                // outcomes; the list is then reloaded so the cache reflects it.
                UpdateComputerInfor(computerInfor);
                LoadListLocation();
            }
            return result;
        }

        /// <summary>
        /// Thuc hien cap nhat Computer
        /// </summary>
        /// <param name="computerInfor"> Doi tuong chua thong tin Computer can cap nhat DB</param>
        /// <returns>
        /// Return TRUE neu thuc hien cap nhat thanh cong
        /// Xuong DB
        /// </returns>
        private bool UpdateComputerInfor(GARDANIXDataStructure.ComputerInfor computerInfor)
        {
            bool result = false;
            try
            {
                result = gardanixAutoupload.UpdateComputerName(computerInfor);
                if (result)
                {
                    // The live oven manager is told the name only after the database update
                    // reports success; exceptions from either call reach the caller.
                    MyStatic.MyLiveOvenManager.UpdateComputerName(computerInfor.ComputerID, computerInfor.ComputerName);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        public bool UpdateCurrentOven(string computerID, string currentOvenName, int laneID)
        {
            bool result = false;
            try
            {
                bool isChanged = false;
                // Reads the cache, loading it only when null, so the comparison uses values from
                // the last load.
                var computerInfor = GetListComputerWithoutDB().FirstOrDefault(c => c.ComputerID == computerID);
                // Builds the combined current-oven string from the stored value, the new oven name
                // and the lane, so one lane's change keeps the other lane's part.
                string currentOvenInfo = SupportDualLane.CreateCurrentOvenInfoSupportDual(computerInfor != null ? computerInfor.CurrentOvenInfo : null, currentOvenName, laneID);

                if (computerInfor != null)
                {
                    if (computerInfor.CurrentOvenInfo != currentOvenInfo)
                    {
                        isChanged = true;
                    }
                }
                else
                {
                    isChanged = true;
                }

                if (isChanged)
                {
                    // The write carries only the ID and the new oven info, and the cached record
                    // is left unchanged.
                    ComputerInfor newInfor = new ComputerInfor()
                    {
                        ComputerID = computerID,
                        CurrentOvenInfo = currentOvenInfo
                    };
                    // Nothing is written when the computed string equals the stored one; the
                    // method then returns false.
                    result = gardanixAutoupload.UpdateComputerName(newInfor);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        public bool CheckMapping(ComputerInfor computerInfor)
        {
            bool result = false;
            if (LocationInfor == null)
                GetList();
            // Mapped computers in TimeConnect order; order does not matter here because only
            // presence is tested.
            var lst = LocationInfor.Where(o =>
                                          o.IsMapPing == true
                                          ).OrderBy(o => o.TimeConnect).ToList();
            if (lst != null)
            {
                // IndexOf uses ComputerInfor equality, which is reference equality unless the type
                // overrides Equals.
                if (lst.IndexOf(computerInfor) != -1)
                    result = true;
            }
            return result;
        }

        public void Dispose()
        {
            // Disposes only this instance's manager; the static cache stays loaded for other
            // instances.
            gardanixAutoupload.Dispose();
            GC.Collect();
        }
    }
}
