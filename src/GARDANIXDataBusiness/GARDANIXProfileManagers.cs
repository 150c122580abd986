/*
 * Reads and writes stored profiles with raw SQL on the KICHUB context. Headers are joined to Oven
 * so that listings show oven names, and the stored XML is turned back into a profile structure by
 * the KIC XML reader. GetMainProfile is the shared loader that GetTopProfileStructure and
 * GetProfileSPC call for each ID. SearchProfile builds one WHERE clause and one positional
 * parameter list through AddIn and AddRange, numbering each @pN by the list's length at that
 * moment. It reuses that filter for the page, the total and the grouped statistics. The
 * Task-returning methods do their work synchronously and return completed tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using GARDANIXDataStructure;
using GARDANIXDataStructure.SPC;
using GARDANIXPredictionCrossPlatform;

namespace GARDANIXDataBusiness.BusinessLogic
{
    /// <summary>
    /// The stored profiles: ProfileHeader (what a search lists) and ProfileData (the profile XML) of KICHUB.sql.
    /// Times are stored as Unix seconds (UTC).
    /// </summary>
    public class GARDANIXProfileManagers : IDisposable
    {
        /// <summary>
        /// Column names match HeaderRow's properties, which is how SqlQuery maps each row.
        /// </summary>
        private const string HEADER_COLUMNS = "h.ProfileID, o.OvenName, h.ProductName, h.ProfileName, h.ProcessWindowName, h.ProfileDescription, h.ComputerID, h.HighestPWI, h.StartTime, h.LastModified";
        /// <summary>
        /// An inner join: a header whose OvenID has no Oven row is never listed, counted or
        /// included in statistics.
        /// </summary>
        private const string HEADER_TABLES = " FROM ProfileHeader h JOIN Oven o ON o.OvenID = h.OvenID";

        /// <summary>The columns a search may be ordered by, by the names of the profile list.</summary>
        private static readonly Dictionary<string, string> OrderColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "startTime", "h.StartTime" }, { "startTimeTimestamp", "h.StartTime" }, { "lastModified", "h.LastModified" }, { "lastModifiedTimestamp", "h.LastModified" }, { "ovenID", "o.OvenName" }, { "processWindow", "h.ProcessWindowName" },
            { "product", "h.ProductName" }, { "PWI", "h.HighestPWI" }, { "profile", "h.ProfileName" }, { "description", "h.ProfileDescription" }, { "computerID", "h.ComputerID" }
        };

        protected readonly KICHUBDbContext db = new KICHUBDbContext();

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>Loads a stored profile; false when there is none with that ID.</summary>
        public bool GetMainProfile(Guid profileID, ref MainProfileInterface mainProfile)
        {
            // IDs are stored as text, so the Guid is passed as its string. Because of the join, a
            // data row without a header counts as missing.
            var row = db.Database.SqlQuery<ProfileRow>("SELECT d.ProfileXML, h.ProfileDescription FROM ProfileData d JOIN ProfileHeader h ON h.ProfileID = d.ProfileID WHERE d.ProfileID = @p0",
                profileID.ToString()).FirstOrDefault();
            if (row == null)
            {
                return false;
            }
            var profile = (CMainProfileStructure)new KICXMLReader.XMLReader().GetMainProfileStructureFromXML(XElement.Parse(row.ProfileXML));
            // The description comes from the header column, not the XML, so a change made with
            // UpdateProfileDescription shows up here.
            profile.profileDescription = row.ProfileDescription;
            // mainProfile is replaced only on success; on false the caller's object stays as it
            // was.
            mainProfile = profile;
            return true;
        }

        /// <summary>Fills the slots with the most recent profiles (by start time), the newest first; slots left over keep an empty ID.</summary>
        public void GetTopProfileStructure(ref List<DashBoardRecentProfile> profiles)
        {
            // The slot count is the LIMIT, so ids never outnumber the slots: with 5 slots and 3
            // stored profiles, only slots 0–2 are replaced.
            var ids = db.Database.SqlQuery<string>("SELECT ProfileID FROM ProfileHeader ORDER BY StartTime DESC, LastModified DESC LIMIT @p0", profiles.Count).ToList();
            for (int i = 0; i < ids.Count; i++)
            {
                MainProfileInterface profile = profiles[i].mainProfile;
                // A slot whose profile data fails to load keeps its previous content.
                if (GetMainProfile(Guid.Parse(ids[i]), ref profile))
                {
                    profiles[i] = new DashBoardRecentProfile(profile) { profileID = Guid.Parse(ids[i]) };
                }
            }
        }

        /// <summary>Fills output[i] with what the SPC chartable check needs of profile profileIDs[i]; an unknown profile leaves its item as it is.</summary>
        public Task GetProfileSPC(List<Guid> profileIDs, List<ProfileSPCInfor> output)
        {
            // Items are matched by index, so output must hold at least as many items as
            // profileIDs, or the indexer throws.
            for (int i = 0; i < profileIDs.Count; i++)
            {
                MainProfileInterface profile = new CMainProfileStructure();
                if (GetMainProfile(profileIDs[i], ref profile))
                {
                    output[i].ProfileID = profileIDs[i];
                    // A profile without a process window keeps the window the item already had;
                    // every other field is overwritten on a successful load.
                    output[i].ProcessWindow = profile.processWindowSpecs ?? output[i].ProcessWindow;
                    output[i].MVPEnable = profile.mvpEnable;
                    output[i].ThermalProcessType = profile.thermalProcessType;
                    output[i].HighestPWI = profile.highestPWI;
                    output[i].NumberOfProductTCs = profile.numberOfProductTCs;
                    output[i].TCValid = profile.tcValid;
                    output[i].TCUsed = profile.tcUsed;
                }
            }
            // Everything is already done at this point; the completed task only fits the
            // signature.
            return Task.FromResult(0);
        }

        public bool UpdateProfileDescription(Guid profileID, string description)
        {
            // True only when a header with that ID exists; the description is written as given,
            // null included.
            return db.Database.ExecuteSqlCommand("UPDATE ProfileHeader SET ProfileDescription = @p0 WHERE ProfileID = @p1", description, profileID.ToString()) > 0;
        }

        /// <summary>The SPC setting saved for the oven and product, its spec limits read from their JSON; null when there is none.</summary>
        public Task<SPCSetting> GetSPCSetting(Guid ovenID, Guid productID)
        {
            var row = db.Database.SqlQuery<SPCSettingRow>("SELECT SPCSpecSettingJson, Minimum FROM SPCSetting WHERE OvenID = @p0 AND ProductID = @p1",
                ovenID.ToString(), productID.ToString()).FirstOrDefault();
            // A null JSON column is deserialised from "", which Json.NET returns as null, so the
            // setting can exist with a null SPCSpecSetting.
            return Task.FromResult(row == null ? null : new SPCSetting
            {
                OvenID = ovenID,
                ProductID = productID,
                SPCSpecSettingJson = row.SPCSpecSettingJson,
                SPCSpecSetting = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SPCSpecSetting>>(row.SPCSpecSettingJson ?? ""),
                Minimum = row.Minimum
            });
        }

        /// <summary>Saves the SPC setting of its oven and product; its spec limits are kept as JSON.</summary>
        public Task<bool> AddOrUpdateSPCSetting(SPCSetting setting)
        {
            // Filled JSON text is stored as given and the list is ignored; the list is serialised
            // only when the text is null or empty.
            var json = string.IsNullOrEmpty(setting.SPCSpecSettingJson) ? Newtonsoft.Json.JsonConvert.SerializeObject(setting.SPCSpecSetting) : setting.SPCSpecSettingJson;
            // INSERT OR REPLACE removes any row that conflicts on a unique or primary key before
            // inserting; true when a row was written.
            return Task.FromResult(db.Database.ExecuteSqlCommand("INSERT OR REPLACE INTO SPCSetting (OvenID, ProductID, SPCSpecSettingJson, Minimum) VALUES (@p0, @p1, @p2, @p3)",
                setting.OvenID.ToString(), setting.ProductID.ToString(), json, setting.Minimum) > 0);
        }

        /// <summary>
        /// One page (pageIndex from 1) of the profiles that pass the filters; a null or empty list filters nothing.
        /// With fullResult, also the names to filter by and the statistics of the whole result.
        /// No customer is stored with a profile, so customers filters nothing and CustomerNames is empty.
        /// </summary>
        public ProfileSearch SearchProfile(List<string> products, DateTime? minStartTime, DateTime? maxStartTime, DateTime? minLastModified, DateTime? maxLastModified,
            List<string> processWindows, List<string> ovenIDs, List<string> customers, float minPWI, float maxPWI, int pageIndex, string searchText, bool asc, string orderBy,
            int pageSize, bool fullResult)
        {
            // @p0 and @p1 are always the inclusive PWI bounds, so later placeholders start at @p2,
            // and each number equals its value's index in parameters.
            var where = new List<string> { "h.HighestPWI >= @p0", "h.HighestPWI <= @p1" };
            var parameters = new List<object> { minPWI, maxPWI };
            // The call order fixes the numbering: products ["A","B"] become @p2 and @p3, then one
            // process window becomes @p4, and so on.
            AddIn(where, parameters, "h.ProductName", products);
            AddIn(where, parameters, "h.ProcessWindowName", processWindows);
            AddIn(where, parameters, "o.OvenName", ovenIDs);
            // Dates become Unix seconds, the form in which StartTime and LastModified are stored.
            AddRange(where, parameters, "h.StartTime", minStartTime, maxStartTime);
            AddRange(where, parameters, "h.LastModified", minLastModified, maxLastModified);
            if (!string.IsNullOrEmpty(searchText))
            {
                where.Add(string.Format("(h.ProfileName LIKE @p{0} OR h.ProductName LIKE @p{0} OR o.OvenName LIKE @p{0} OR h.ProcessWindowName LIKE @p{0} OR h.ProfileDescription LIKE @p{0} OR h.ComputerID LIKE @p{0})", parameters.Count));
                // The number is taken before the value is added, so it points at the new item. One
                // placeholder serves all six LIKE tests, and the % wrappers match the text
                // anywhere; % or _ typed in searchText keep their LIKE meaning.
                parameters.Add("%" + searchText + "%");
            }
            // Starts at FROM, so the same text serves the page query, COUNT(*) and Statistics.
            var filter = HEADER_TABLES + " WHERE " + string.Join(" AND ", where);

            string column;
            // Only names found in OrderColumns reach ORDER BY; a null or unknown orderBy sorts by
            // start time.
            if (orderBy == null || !OrderColumns.TryGetValue(orderBy, out column))
            {
                column = "h.StartTime";
            }
            // Page 1 or below gives offset 0; page 3 with pageSize 20 gives (3−1)×20 = 40. Because
            // of the long cast, the product is computed in 64 bits.
            long offset = (long)(Math.Max(pageIndex, 1) - 1) * pageSize;
            // h.ProfileID breaks ties, so rows with equal sort values keep the same order from
            // page to page. A pageSize of 0 returns no rows, but the total is still counted.
            var rows = db.Database.SqlQuery<HeaderRow>("SELECT " + HEADER_COLUMNS + filter + " ORDER BY " + column + (asc ? " ASC" : " DESC") + ", h.ProfileID LIMIT " + pageSize + " OFFSET " + offset,
                parameters.ToArray()).ToList();

            var search = new ProfileSearch
            {
                ProfileHeaderInfos = rows.Select(r => r.ToHeaderInfo()).ToList(),
                TotalProfile = db.Database.SqlQuery<int>("SELECT COUNT(*)" + filter, parameters.ToArray()).First()
            };
            if (fullResult)
            {
                // These lists ignore the filters: each is every distinct non-null value among
                // headers that have an oven, so the choices don't shrink as filters apply.
                search.ProductNames = Names("h.ProductName");
                search.OvenNames = Names("o.OvenName");
                search.ProcessWindowNames = Names("h.ProcessWindowName");
                search.CustomerNames = new List<string>();
                // strftime('%w') gives the UTC weekday with Sunday as 0, so the keys run from 1
                // for Sunday to 7 for Saturday.
                search.PerDayStatistics = Statistics("CAST(strftime('%w', h.StartTime, 'unixepoch') AS INTEGER) + 1", filter, parameters);
                search.ProductNameStatistics = Statistics("h.ProductName", filter, parameters);
                search.OvenNamesStatistics = Statistics("o.OvenName", filter, parameters);
            }
            return search;
        }

        internal static void AddIn(List<string> where, List<object> parameters, string column, List<string> values)
        {
            if (values != null && values.Count > 0)
            {
                where.Add(column + " IN (" + string.Join(", ", values.Select((v, i) => "@p" + (parameters.Count + i))) + ")");
                parameters.AddRange(values);
            }
        }

        /// <summary>
        /// Either bound may be missing; each given bound adds one inclusive condition, numbered
        /// just before its value is appended.
        /// </summary>
        internal static void AddRange(List<string> where, List<object> parameters, string column, DateTime? min, DateTime? max)
        {
            if (min.HasValue)
            {
                where.Add(column + " >= @p" + parameters.Count);
                parameters.Add(ToUnixTime(min.Value));
            }
            if (max.HasValue)
            {
                where.Add(column + " <= @p" + parameters.Count);
                parameters.Add(ToUnixTime(max.Value));
            }
        }

        private static long ToUnixTime(DateTime time)
        {
            // An Unspecified value is taken as UTC; a Local value is shifted by the machine's
            // offset before it is converted to seconds.
            return new DateTimeOffset(time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Utc) : time).ToUnixTimeSeconds();
        }

        private List<string> Names(string column)
        {
            // The column is a fixed string chosen in SearchProfile. NULLs are dropped, but empty
            // strings stay.
            return db.Database.SqlQuery<string>("SELECT DISTINCT " + column + HEADER_TABLES + " WHERE " + column + " IS NOT NULL ORDER BY " + column).ToList();
        }

        private List<ProfileSearchStatistics> Statistics(string key, string filter, List<object> parameters)
        {
            // The key is cast to text, so weekday numbers and names come back as the same type;
            // GROUP BY 1 and ORDER BY 1 refer to that first column.
            return db.Database.SqlQuery<ProfileSearchStatistics>("SELECT CAST(" + key + " AS TEXT) AS key, COUNT(*) AS value" + filter + " GROUP BY 1 ORDER BY 1", parameters.ToArray()).ToList();
        }

        private class ProfileRow
        {
            public string ProfileXML { get; set; }
            public string ProfileDescription { get; set; }
        }

        private class HeaderRow
        {
            public string ProfileID { get; set; }
            public string OvenName { get; set; }
            public string ProductName { get; set; }
            public string ProfileName { get; set; }
            public string ProcessWindowName { get; set; }
            public string ProfileDescription { get; set; }
            public string ComputerID { get; set; }
            /// <summary>
            /// SQLite returns REAL values, hence double; ToHeaderInfo narrows it to float.
            /// </summary>
            public double HighestPWI { get; set; }
            public long StartTime { get; set; }
            public long LastModified { get; set; }

            /// <summary>
            /// Each time is given both raw in seconds and as a UTC DateTime: 86400 becomes one day
            /// after the Unix epoch. Guid.Parse throws on a stored ID that isn't a GUID.
            /// </summary>
            public ProfileHeaderInfo ToHeaderInfo()
            {
                return new ProfileHeaderInfo
                {
                    profileID = Guid.Parse(ProfileID),
                    ovenName = OvenName,
                    productName = ProductName,
                    profileName = ProfileName,
                    processWindowName = ProcessWindowName,
                    profileDescription = ProfileDescription,
                    computerID = ComputerID,
                    highestPWI = (float)HighestPWI,
                    startTime = StartTime,
                    profileStartTime = DateTimeOffset.FromUnixTimeSeconds(StartTime).UtcDateTime,
                    lastModified = LastModified,
                    profileLastModified = DateTimeOffset.FromUnixTimeSeconds(LastModified).UtcDateTime
                };
            }
        }

        private class SPCSettingRow
        {
            public string SPCSpecSettingJson { get; set; }
            public string Minimum { get; set; }
        }
    }
}
