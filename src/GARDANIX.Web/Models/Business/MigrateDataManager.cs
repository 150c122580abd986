/*
 * Turns uploaded byte arrays back into profile or VP data objects and hands them to a
 * MigrateManager, either for insertion or for duplicate checks keyed by lane. The manager lives in
 * a static field created by the first constructor and reused by every later instance; Dispose
 * leaves it in place. Each method passes GARDANIXException through unchanged and wraps any other
 * exception in one.
 */
using GARDANIX.Web.Utility;
using GARDANIXDataStructure;
using MigrationData.Migration;
using System;
using System.Collections.Generic;

namespace GARDANIX.Web.Models.Business
{
    public class MigrateDataManager : IDisposable
    {
        private static MigrateManager _migrateManager;

        public MigrateDataManager()
        {
            if (_migrateManager == null)
            {
                _migrateManager = new MigrateManager();
            }
        }

        /// <summary>
        /// Deserializes the header and the event summary dictionary; a wrong type yields null from
        /// the as-cast rather than an exception. When dataTest is given, its PC ID, oven name and
        /// product name overwrite the matching fields on both the header and its nested
        /// pxStructure, so the two agree before insertion.
        /// </summary>
        public InsertdbReturnValue MigrateVPdata(AutoUploadData data, TestVPDataFromJS dataTest = null)
        {
            InsertdbReturnValue insertRes;
            VPDataHeaderStruct mainProfile = null;
            Dictionary<string, VPEventSummaryInfo> eventInfo = null;
            UserInformation userInfo = null;
            try
            {
                mainProfile = KICHUBUtility.ByteArrayToObject(data.FileData) as VPDataHeaderStruct;
                eventInfo = KICHUBUtility.ByteArrayToObject(data.VpEventSummaryInfos) as Dictionary<string, VPEventSummaryInfo>;
                userInfo = data.UserInfo;

                if (dataTest != null)
                {
                    mainProfile.computerID = dataTest.PcID;
                    mainProfile.pxStructure.computerID = dataTest.PcID;
                    mainProfile.pxStructure.ovenName = dataTest.OvenName;
                    mainProfile.ovenName = dataTest.OvenName;
                    mainProfile.pxStructure.productName = dataTest.ProductName;
                    mainProfile.pxStructure.productNameXML = dataTest.ProductName;
                    mainProfile.productName = dataTest.ProductName;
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

            // This check sits outside the try, so a null header surfaces as a plain Exception
            // rather than a wrapped GARDANIXException.
            if (mainProfile == null)
            {
                throw (new Exception("MainProfile is Null"));
            }

            try
            {
                insertRes = _migrateManager.AddVPData(mainProfile, eventInfo, data.ComputerInfor, data.HashFile, data.LaneID, userInfo, true);

            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXException(ex);
            }
            return insertRes;
        }

        /// <summary>
        /// Same flow as MigrateVPdata for a full profile; the product name handed to the manager is
        /// taken from the deserialized profile itself.
        /// </summary>
        public InsertdbReturnValue MigrateProfileData(AutoUploadData data)
        {
            InsertdbReturnValue insertRes;
            MainProfileInterface mainProfile = null;
            UserInformation userInfo = null;
            try
            {
                mainProfile = KICHUBUtility.ByteArrayToObject(data.FileData) as MainProfileInterface;
                userInfo = data.UserInfo;
            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXException(ex);
            }

            if (mainProfile == null)
            {
                throw (new Exception("MainProfile is Null"));
            }

            try
            {
                insertRes = _migrateManager.MigrateProfileFromMainProfileInterface(mainProfile, userInfo, data.ComputerInfor, mainProfile.productName, data.HashFile, data.LaneID, true);
            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXException(ex);
            }
            return insertRes;
        }

        /// <summary>
        /// Deserializes only a header-info object and asks the manager whether that data already
        /// exists for the lane.
        /// </summary>
        public InsertdbReturnValue CheckExistVPData(AutoUploadData data)
        {
            InsertdbReturnValue insertRes;
            try
            {
                VPDataHeaderInfo mainProfile = KICHUBUtility.ByteArrayToObject(data.FileData) as VPDataHeaderInfo;

                insertRes = _migrateManager.CheckExistVPData(mainProfile, data.LaneID);

            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXException(ex);
            }
            return insertRes;
        }

        /// <summary>
        /// Profile counterpart of CheckExistVPData, visible only inside the assembly.
        /// </summary>
        internal InsertdbReturnValue CheckExistProfileData(AutoUploadData data)
        {
            InsertdbReturnValue insertRes;
            try
            {
                ProfileHeaderInfo mainProfile = KICHUBUtility.ByteArrayToObject(data.FileData) as ProfileHeaderInfo;

                insertRes = _migrateManager.CheckExistProfileData(mainProfile, data.LaneID);

            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXException(ex);
            }
            return insertRes;
        }

        /// <summary>
        /// Only requests a garbage collection; the shared manager is not released.
        /// </summary>
        public void Dispose()
        {
            GC.Collect();
        }
    }

    /// <summary>
    /// Optional values that MigrateVPdata writes over identifiers in the deserialized header.
    /// </summary>
    public class TestVPDataFromJS
    {
        public string PcID { get; set; }
        public string OvenName { get; set; }
        public string ProductName { get; set; }
    }
}
