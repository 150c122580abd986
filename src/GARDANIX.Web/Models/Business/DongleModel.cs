/*
 * Decides whether web requests are licensed. It reads a licence option from a hardware dongle, but
 * no more than once per 2000 ms window, and uses it to report licence presence, the allowed mode
 * for an API function, and whether a user or oven fits within the licensed count. User seats are
 * counted from stored refresh tokens, and oven seats from the constructor's oven list against a
 * limit kept in an INI file. For both counts, the earliest-issued entries up to the limit are
 * admitted and the rest are refused.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace GARDANIX.Web.Models.Business
{
    public class DongleModel
    {
        /// <summary>
        /// Status codes returned by CheckDongleFullOption and CheckDongleValidOven.
        /// </summary>
        public const int DONGLE_VANTAGE_OK = 0;
        public const int DONGLE_NO_DONGLE = 1;
        public const int DONGLE_REACH_LIMIT_USERS = 2;
        public const int DONGLE_REACH_LIMIT_OVENS = 3;

        private GARDANIXDongle.GardanixHubOption MyGardanixHubOption;
        /// <summary>
        /// Environment.TickCount value at the last real dongle read, in milliseconds.
        /// </summary>
        private int ReadingDongleTimestamp;
        /// <summary>
        /// Static, so reads from every DongleModel instance are serialised, although each instance
        /// keeps its own cached option and timestamp.
        /// </summary>
        private static object GardanixHubOptionLock = new object();

        public readonly GARDANIXDongle.KICHUBDongle GardanixDongle = new GARDANIXDongle.KICHUBDongle();
        private FakeDongle MyFakeDongle = new FakeDongle();

        public DongleModel(List<OvenComputer> ovenComputerList)
        {
            OvenComputerList = ovenComputerList;
        }

        private readonly List<OvenComputer> OvenComputerList;

        public GARDANIXDongle.GardanixHubOption GetDongleOption()
        {
            lock (GardanixHubOptionLock)
            {
                var currentTime = Environment.TickCount;
                // Re-reads only when more than TIME_TO_ACTUAL_READ_DONGLE ms have passed. For
                // example, after a read at tick 10000, a call at 11500 reuses the cache and a call
                // at 12001 queries the dongle again.
                if (Math.Abs(currentTime - ReadingDongleTimestamp) > TIME_TO_ACTUAL_READ_DONGLE)
                {
                    MyGardanixHubOption = GardanixDongle.IsGardanixHub();
                    ReadingDongleTimestamp = currentTime;
                }
            }

            return MyGardanixHubOption;
        }

        public bool CheckDongle()
        {
            try
            {
                // Any exception from the dongle read reaches the caller unchanged.
                return GetDongleOption().Licence;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Anonymous callers are never counted against the user limit, so they get
        /// DONGLE_VANTAGE_OK whenever a licence is present.
        /// </summary>
        public int CheckDongleFullOption(string userName, bool isAuthenticated)
        {
            var status = DONGLE_NO_DONGLE;
            if (CheckDongle())
            {
                status = DONGLE_VANTAGE_OK;
                if (isAuthenticated && IsUserLimitByDongle(userName))
                {
                    status = DONGLE_REACH_LIMIT_USERS;
                }
            }

            return status;
        }

        /// <summary>
        /// Auto-system mode allows every function. Profile-only mode refuses only the names in
        /// WEB_API_FOR_AUTO_SYSTEM_ONLY, matched exactly and case-sensitively.
        /// </summary>
        public bool CheckDongleValidMode(string apiFunctionName)
        {
            var status = false;
            switch (GetDongleValidMode())
            {
                case MODE_AUTO_SYSTEM:
                    status = true;
                    break;
                case MODE_PROFILE_ONLY:
                    if (WEB_API_FOR_AUTO_SYSTEM_ONLY.Contains(apiFunctionName))
                    {
                        status = false;
                    }
                    else
                    {
                        status = true;
                    }
                    break;
                default:
                    status = false; 
                    break;
            }
            return status;
        }

        public int GetDongleValidMode()
        {
            if (GetDongleOption().ProfileOnly)
            {
                return MODE_PROFILE_ONLY;
            }
            else
            {
                return MODE_AUTO_SYSTEM;
            }
        }

        /// <summary>
        /// The computerID is compared against OvenComputer.OvenName when checking the oven limit.
        /// </summary>
        public int CheckDongleValidOven(string computerID)
        {
            var status = DONGLE_NO_DONGLE;
            if (CheckDongle())
            {
                status = DONGLE_VANTAGE_OK;
                if (IsOvenLimitByDongle(computerID))
                {
                    status = DONGLE_REACH_LIMIT_OVENS;
                }
            }
            return status;
        }

        /// <summary>
        /// Returns true when the user must be refused. The sentinels are checked first: UNLIMITTED
        /// (-1) never refuses and EXPIRED (-2) always refuses.
        /// </summary>
        private bool IsUserLimitByDongle(string userName)
        {
            bool status;
            var maxDongle = GetDongleOption().NumberOfUser;
            if (maxDongle == UNLIMITTED)
            {
                status = false;
                return status;
            }

            if (maxDongle == EXPIRED)
            {
                status = true;
                return status;
            }

            using (var repo = new DataLayer.GardanixRepository())
            {
                var userList = repo.GetAllRefreshTokens();
                var removed = repo.RemoveExpiredUser(userList);
                // The database cleanup runs on a background task with its own repository, because
                // the outer repository is disposed when this using block ends. The task is not
                // awaited, so the check carries on at once.
                if (removed.Count > 0)
                {
                    Task.Run(async () =>
                    {
                        using (var anotherRepo = new DataLayer.GardanixRepository())
                        {
                            await anotherRepo.RemoveExpireUserAndUpdateDB();
                        }
                    });
                }

                // Admin will be excluded from the check
                if (userName == "admin")
                {
                    status = false;
                    return status;
                }
                // Removing the admin's token keeps the admin from occupying a licensed seat.
                var adminRecord = userList.FirstOrDefault(u => u.Subject == "admin");
                if (adminRecord != null)
                {
                    userList.Remove(adminRecord);
                }

                if (userList.Count < maxDongle)
                {
                    status = false;
                    return status;
                }

                // Seats go to the earliest-issued tokens. For example, with a limit of 3 and
                // tokens for A at 9:00, B at 9:05, C at 9:10 and D at 9:20, A, B and C pass and D
                // is refused. A user with no token is also refused once the seats are full.
                var orderedUserList = userList.OrderBy(r => r.IssuedUtc).Take(maxDongle);
                status = !orderedUserList.Any(f => f.Subject == userName);
            }

            return status;
        }

        public int GetNumberOfUser()
        {
            return GetDongleOption().NumberOfUser;
        }

        public int GetNumberOfLocation()
        {
            return GetDongleOption().NumberOfOven;
        }

        /// <summary>
        /// Takes the limit from the INI file, not from the dongle, and short-circuits only on
        /// UNLIMITTED. With a limit of 5 and 4 ovens, every oven passes. With 6 ovens, the one
        /// issued last is refused.
        /// </summary>
        private bool IsOvenLimitByDongle(string ovenName)
        {
            bool status;
            var maxDongle = MyFakeDongle.GetLocationLimited();
            if (maxDongle == UNLIMITTED)
            {
                status = false;
                return status;
            }

            if (OvenComputerList.Count < maxDongle)
            {
                status = false;
                return status;
            }
            var orderedOvenList = OvenComputerList.OrderBy(r => r.IssuedUtc).Take(maxDongle);
            status = !orderedOvenList.Any(o => o.OvenName == ovenName);

            return status;
        }

        /// <summary>
        /// API function names that profile-only mode refuses.
        /// </summary>
        private static readonly string[] WEB_API_FOR_AUTO_SYSTEM_ONLY =
        {
            "GetOvenCpk",
            "LiveSingleOven",
            "SearchVPByBarcode",
            "SearchProductionRuns",
            "GetVPSearchFilters",
            "SaveVPSearchFilter",
            "ChangeVPSearchFilterFavorite",
            "DeleteVPSearchFilter",
            "ChangeVPSearchFilterName",
            "ChangeVPSearchFilterShareName",
            "DeleteSharedVPSearchFilter",
            "RunSearchStepProduct",
            "RunSearchStepLotID",
            "GetProductionRunReport",
            "GetProductionRunSPCChart",
            "GetVirtualProfile_3",
            "GetOvenList",
            "GetLDOSetting",
            "SetLDOSetting",
            "SetGlobalLDOSetting",
            "UploadVPData",
            "UpdateBoardInfo",
        };

        /// <summary>
        /// Reads integer limits from the "Dongle" section of an INI file. A missing or empty value
        /// is written back as a default ("5" for limits, "0" for mode) before parsing, and a
        /// non-numeric value makes int.Parse throw.
        /// </summary>
        private class FakeDongle
        {
            /// <summary>
            /// The path is BaseDirectory followed directly by a path that starts with a backslash.
            /// </summary>
            private readonly GARDANIXFileIO.INI.IniFile FakeDongleFile = new GARDANIXFileIO.INI.IniFile(
                string.Concat(AppDomain.CurrentDomain.BaseDirectory,
                    @"\App_Data\DataFile\FakeDongle.demo"));

            public int GetLocationLimited()
            {
                var status = FakeDongleFile.IniReadValue("Dongle", "LocationLimit");
                if (string.IsNullOrEmpty(status))
                {
                    status = "5";
                    FakeDongleFile.IniWriteValue("Dongle", "LocationLimit", status);
                }
                return int.Parse(status);
            }

            public int GetUserLimited()
            {
                var status = FakeDongleFile.IniReadValue("Dongle", "UserLimit");
                if (string.IsNullOrEmpty(status))
                {
                    status = "5";
                    FakeDongleFile.IniWriteValue("Dongle", "UserLimit", status);
                }
                return int.Parse(status);
            }

            public int GetVantageMode()
            {
                var status = FakeDongleFile.IniReadValue("Dongle", "VantageMode");
                if (string.IsNullOrEmpty(status))
                {
                    status = "0";
                    FakeDongleFile.IniWriteValue("Dongle", "VantageMode", status);
                }
                return int.Parse(status);
            }
        }
        public const int  MODE_AUTO_SYSTEM = 0;
        public const int MODE_PROFILE_ONLY = 1;
        /// <summary>
        /// Sentinel values for NumberOfUser and the location limit, checked before any counting.
        /// </summary>
        public const int UNLIMITTED = -1;
        public const int EXPIRED = -2;

        /// <summary>
        /// Cache window in milliseconds, compared against differences of Environment.TickCount.
        /// </summary>
        private readonly int TIME_TO_ACTUAL_READ_DONGLE = 2000;
    }
}
