using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using GARDANIXDataStructure;
using GARDANIXDataStructure.SPC;

namespace GARDANIXDataBusiness.BusinessLogic
{
    /// <summary>
    /// The stored production runs of KICHUB.sql: ProductionRun, VPData (header and baseline profile of each VP data file),
    /// VPBoard and VPEvent. Times are Unix seconds (UTC). A run's board count and PWI range are those of its boards.
    /// No customer is stored with a run, so customers filter nothing and CustomerNames is empty.
    /// </summary>
    public class KICVPDataManagers : IDisposable
    {
        private static readonly XmlSerializer HeaderSerializer = new XmlSerializer(typeof(VPDataHeaderStruct));
        private static readonly XmlSerializer BoardSerializer = new XmlSerializer(typeof(BoardInfo));

        /// <summary>
        /// The board statistics come from a LEFT JOIN so runs without boards still appear. The
        /// inner join to Oven drops runs whose oven row is missing.
        /// </summary>
        private const string RUN_TABLES = " FROM ProductionRun r JOIN Oven o ON o.OvenID = r.OvenID LEFT JOIN (SELECT ProductionRunID AS RunID, COUNT(*) AS BoardCount, MAX(HighestPWI) AS MaxPWI, " +
            "MIN(HighestPWI) AS MinPWI FROM VPBoard GROUP BY ProductionRunID) s ON s.RunID = r.ProductionRunID";
        /// <summary>
        /// The aliases match RunRow's property names, which SqlQuery maps by name. IFNULL turns the
        /// null statistics of a run without boards into 0.
        /// </summary>
        private const string RUN_COLUMNS = "r.ProductionRunID, r.VPDataName, r.ProductName, r.LotID, o.OvenName, r.ProcessWindowName, r.VPStartTime, r.LastUpdatedTime, " +
            "IFNULL(s.BoardCount, 0) AS LiveVPBoardCount, IFNULL(s.MaxPWI, 0.0) AS MaxPWI, IFNULL(s.MinPWI, 0.0) AS MinPWI";

        /// <summary>The columns a run search may be ordered by, by the names of the run list.</summary>
        private static readonly Dictionary<string, string> OrderColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "vpStartTime", "VPStartTime" }, { "lastUpdatedTime", "LastUpdatedTime" }, { "vpDataName", "VPDataName" }, { "product", "ProductName" }, { "productName", "ProductName" },
            { "lotID", "LotID" }, { "ovenID", "OvenName" }, { "ovenName", "OvenName" }, { "processWindow", "ProcessWindowName" }, { "liveVPBoardCount", "LiveVPBoardCount" },
            { "maxLiveVPPWI", "MaxPWI" }, { "minLiveVPPWI", "MinPWI" }
        };

        /// <summary>The columns a barcode search may be ordered by.</summary>
        private static readonly Dictionary<string, string> BoardOrderColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "timeBoardEnteredOven", "TimeBoardEnteredOven" }, { "boardIndex", "BoardIndex" }, { "barcode", "Barcode" }, { "displayHighestPWI", "HighestPWI" }
        };

        /// <summary>
        /// The manager owns this context and disposes of it with itself.
        /// </summary>
        protected readonly KICHUBDbContext db = new KICHUBDbContext();

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>One page (pageIndex from 1) of the boards with exactly this barcode, the most recent first unless ordered otherwise.</summary>
        public IEnumerable<BoardInfo> Barcodesearch(string barcode, int pageIndex, int pageSize, string orderBy, bool asc, out int totalCount)
        {
            string column;
            // A missing or unknown order name falls back to entry time instead of failing.
            if (orderBy == null || !BoardOrderColumns.TryGetValue(orderBy, out column))
            {
                column = "TimeBoardEnteredOven";
            }
            // Pages start at 1, and 0 or less reads the first page. The offset is a long so large
            // pages do not overflow: page 3 at 20 a page skips 40 rows.
            long offset = (long)(Math.Max(pageIndex, 1) - 1) * pageSize;
            // Counts every match, not only the page.
            totalCount = db.Database.SqlQuery<int>("SELECT COUNT(*) FROM VPBoard WHERE Barcode = @p0", barcode).First();
            // Run and board index break ties, so rows with equal sort values keep the same order
            // from page to page.
            return db.Database.SqlQuery<BoardRow>("SELECT VPID, BoardXML FROM VPBoard WHERE Barcode = @p0 ORDER BY " + column + (asc ? " ASC" : " DESC") + ", ProductionRunID, BoardIndex LIMIT " + pageSize +
                " OFFSET " + offset, barcode).ToList().Select(b => b.ToBoardInfo()).ToList();
        }

        /// <summary>One page of the runs that pass the filters; with getSummaryAllRuns, also the PWI range of every run found.</summary>
        public ProductionSearch SearchProductionRun(List<string> products, DateTime? minStart, DateTime? maxStart, List<string> processWindows, List<string> ovenIDs, List<string> lotIDs,
            int pageIndex, string searchText, bool asc, string orderBy, int pageSize, bool getSummaryAllRuns)
        {
            var parameters = new List<object>();
            // Filter appends its values to parameters in placeholder order. The same list then
            // serves the page, count and summary queries.
            var filter = Filter(parameters, products, minStart, maxStart, processWindows, ovenIDs, lotIDs, searchText);
            var search = Search("SELECT " + RUN_COLUMNS + filter, filter, parameters, pageIndex, asc, orderBy, pageSize);
            if (getSummaryAllRuns)
            {
                // The summary reads every matching run, not only the page, with the same filter
                // and values.
                var runs = db.Database.SqlQuery<RunRow>("SELECT " + RUN_COLUMNS + filter, parameters.ToArray()).ToList();
                search.RunSummary = new RunSearchSummary
                {
                    RunMinMaxPWIList = runs.Select(r => r.ToRunMinMaxPWI()).ToList(),
                    maxLiveVPPWI = runs.Count == 0 ? 0 : runs.Max(r => (float)r.MaxPWI),
                    minLiveVPPWI = runs.Count == 0 ? 0 : runs.Min(r => (float)r.MinPWI)
                };
            }
            return search;
        }

        /// <summary>One page of the products of the runs that pass the filters, each with the span, boards and PWI range of its runs.</summary>
        public ProductionSearch SearchLotIDStepProduct(List<string> products, List<string> customers, DateTime? minStart, DateTime? maxStart, int pageIndex, string searchText, bool asc,
            string orderBy, int pageSize)
        {
            var parameters = new List<object>();
            var filter = Filter(parameters, products, minStart, maxStart, null, null, null, searchText);
            // Grouped rows have no run ID, oven or process window. The count wraps the grouped
            // query, so it counts products, not runs.
            return Search(GroupSelect("r.ProductName", "NULL") + filter + " GROUP BY r.ProductName", filter + " GROUP BY r.ProductName", parameters, pageIndex, asc, orderBy, pageSize);
        }

        /// <summary>One page of the lots (product and lot ID) of the runs that pass the filters, each with the span, boards and PWI range of its runs.</summary>
        public ProductionSearch SearchLotIDStepLotID(List<string> lotIDs, List<string> products, List<string> customers, DateTime? minStart, DateTime? maxStart, int pageIndex, string searchText,
            bool asc, string orderBy, int pageSize)
        {
            var parameters = new List<object>();
            var filter = Filter(parameters, products, minStart, maxStart, null, null, lotIDs, searchText);
            return Search(GroupSelect("r.ProductName", "r.LotID") + filter + " GROUP BY r.ProductName, r.LotID", filter + " GROUP BY r.ProductName, r.LotID", parameters, pageIndex, asc, orderBy,
                pageSize);
        }

        /// <summary>The PWI range of each run of a product (and lot, when given) started between the two times, the earliest first.</summary>
        public List<RunMinMaxPWI> GetSummaryRunSearch(string productName, string lotID, string customers, long? minVpStart, long? maxVpStart)
        {
            // IS also matches a null product name, which = never does. A missing bound becomes the
            // extreme of long, so it excludes nothing.
            var sql = "SELECT " + RUN_COLUMNS + RUN_TABLES + " WHERE r.ProductName IS @p0 AND r.VPStartTime >= @p1 AND r.VPStartTime <= @p2";
            var parameters = new List<object> { productName, minVpStart ?? long.MinValue, maxVpStart ?? long.MaxValue };
            if (lotID != null)
            {
                // @p3 follows the three fixed values, matching the position at which lotID is
                // added.
                sql += " AND r.LotID = @p3";
                parameters.Add(lotID);
            }
            return db.Database.SqlQuery<RunRow>(sql + " ORDER BY r.VPStartTime, r.ProductionRunID", parameters.ToArray()).ToList().Select(r => r.ToRunMinMaxPWI()).ToList();
        }

        /// <summary>The boards of a run (by board index) with its process window and the TCs of its baseline profile.</summary>
        public Task GetProductionRunSPC(Guid productionRunID, ProductionRunSPCInfor output)
        {
            List<EventInfo> eventInfos;
            var run = GetProductionRun(productionRunID, out eventInfos);
            if (run == null)
            {
                // A missing run leaves output as it was.
                return Task.CompletedTask;
            }
            var px = run.pxStructure;
            output.Boards = run.boardInfoList;
            output.LiveVPBoardCount = run.liveVPBoardCount;
            output.VPStartTime = run.vpStartTime;
            output.LastUpdatedTime = run.lastUpdatedTime;
            // Without events the last event time is 0.
            output.LastEventTime = eventInfos.Count == 0 ? 0 : eventInfos.Max(e => e.currentTime);
            output.ProductName = run.productName;
            // RunRow carries only the oven's name, so the ID is read from the run row. The Guid
            // constructor throws if the stored value is not a GUID.
            output.OvenID = new Guid(db.Database.SqlQuery<string>("SELECT OvenID FROM ProductionRun WHERE ProductionRunID = @p0", productionRunID.ToString()).First());
            output.ProductID = ProductDataHeaderInfor.ProductIDOf(run.productName);
            output.OvenName = run.ovenName;
            output.ProcessWindowName = run.processSpecName;
            // When the baseline profile has no process window specs, output keeps the window it
            // already held.
            output.ProcessWindow = px.processWindowSpecs ?? output.ProcessWindow;
            output.MVPBaselineEnable = px.mvpBaselineEnable;
            output.MVPEnable = px.mvpEnable;
            output.NumberOfProductTCs = px.numberOfProductTCs;
            output.ThermalProcessType = px.thermalProcessType;
            output.UseCompensationFactorForBaseline = px.useCompensationFactorForBaseline;
            output.ProphetEnabled = px.prophetEnabled;
            output.TCLabels = px.productTCLabels;
            output.TCUsed = px.tcUsed;
            output.TCValid = px.tcValid;
            return Task.CompletedTask;
        }

        /// <summary>
        /// A run as one VP: the header and baseline profile of its first VP data file, the run's names and times, all its boards
        /// (by board index) with their count and PWI range; its events, the earliest first. Null when there is no such run.
        /// </summary>
        public VPDataHeaderStruct GetProductionRun(Guid productionRunID, out List<EventInfo> eventInfos)
        {
            // Events are read first so that eventInfos is set, possibly empty, even when null is
            // returned.
            eventInfos = GetProductionRunEvents(productionRunID);
            var run = db.Database.SqlQuery<RunRow>("SELECT " + RUN_COLUMNS + RUN_TABLES + " WHERE r.ProductionRunID = @p0", productionRunID.ToString()).FirstOrDefault();
            if (run == null)
            {
                return null;
            }
            // First throws unless the run has at least one VP data file. The lowest
            // StartBoardIndex picks the first file.
            var vpData = ReadHeader(db.Database.SqlQuery<string>("SELECT HeaderXML FROM VPData WHERE ProductionRunID = @p0 ORDER BY StartBoardIndex LIMIT 1", productionRunID.ToString()).First());
            // The run's own values replace those stored in the header.
            vpData.vpDataName = run.VPDataName;
            vpData.productName = run.ProductName;
            vpData.lotID = run.LotID;
            vpData.ovenName = run.OvenName;
            vpData.processSpecName = run.ProcessWindowName;
            vpData.vpStartTime = run.VPStartTime;
            vpData.lastUpdatedTime = run.LastUpdatedTime;
            vpData.liveVPBoardCount = (int)run.LiveVPBoardCount;
            vpData.maxLiveVPPWI = (float)run.MaxPWI;
            vpData.minLiveVPPWI = (float)run.MinPWI;
            vpData.boardInfoList = db.Database.SqlQuery<BoardRow>("SELECT VPID, BoardXML FROM VPBoard WHERE ProductionRunID = @p0 ORDER BY BoardIndex", productionRunID.ToString()).ToList()
                .Select(b => b.ToBoardInfo()).ToList();
            return vpData;
        }

        /// <summary>
        /// The VP data file vpID with the board of that index only (none when it has no such board); null when there is no such file.
        /// The baseline profile is read as it was stored, so pxHolder is not filled.
        /// </summary>
        public VPDataHeaderStruct GetVPDataForProductionRunByVPID(MainProfileInterface pxHolder, string vpID, long boardIndex)
        {
            var header = db.Database.SqlQuery<string>("SELECT HeaderXML FROM VPData WHERE VPID = @p0", vpID).FirstOrDefault();
            if (header == null)
            {
                return null;
            }
            var vpData = ReadHeader(header);
            // The list is empty when the file has no board of that index.
            vpData.boardInfoList = db.Database.SqlQuery<BoardRow>("SELECT VPID, BoardXML FROM VPBoard WHERE VPID = @p0 AND BoardIndex = @p1", vpID, boardIndex).ToList()
                .Select(b => b.ToBoardInfo()).ToList();
            return vpData;
        }

        /// <summary>The run of a VP on one oven PC lane; Guid.Empty when there is none.</summary>
        public Guid GetProductionRunIDBy(string vpDataName, string productName, string computerID, int laneID)
        {
            // IS lets a null product or computer ID match a stored null.
            var id = db.Database.SqlQuery<string>("SELECT ProductionRunID FROM ProductionRun WHERE VPDataName = @p0 AND ProductName IS @p1 AND ComputerID IS @p2 AND LaneID = @p3",
                vpDataName, productName, computerID, laneID).FirstOrDefault();
            return id == null ? Guid.Empty : Guid.Parse(id);
        }

        /// <summary>The first VP data file of the most recent run of a product named vpDataName or with that lot ID (of that oven PC when given); null when there is none.</summary>
        public string GetVPIDForQA(string vpDataName, string productName, string computerID)
        {
            // @p0 is compared with both VPDataName and LotID. A null @p2 drops the computer
            // filter.
            return db.Database.SqlQuery<string>("SELECT v.VPID FROM VPData v JOIN ProductionRun r ON r.ProductionRunID = v.ProductionRunID WHERE (r.VPDataName = @p0 OR r.LotID = @p0) " +
                "AND r.ProductName IS @p1 AND (@p2 IS NULL OR r.ComputerID = @p2) ORDER BY r.VPStartTime DESC, v.StartBoardIndex LIMIT 1", vpDataName, productName, computerID).FirstOrDefault();
        }

        /// <summary>Those of the VP data files given whose baseline profile uses the compensation factor.</summary>
        public List<string> GetCompensationVPList(IEnumerable<string> vpIDs)
        {
            // Duplicates are dropped so each ID takes one placeholder, and an empty list makes no
            // query. Three IDs give "@p0, @p1, @p2".
            var ids = vpIDs.Distinct().ToList();
            if (ids.Count == 0)
            {
                return new List<string>();
            }
            return db.Database.SqlQuery<string>("SELECT VPID FROM VPData WHERE UseCompensation = 1 AND VPID IN (" + string.Join(", ", ids.Select((v, i) => "@p" + i)) + ")",
                ids.Cast<object>().ToArray()).ToList();
        }

        /// <summary>
        /// The PWI of the boards that entered the oven between the two times and the runs of the oven that overlap them,
        /// each with its events, the earliest first.
        /// </summary>
        public DashBoardStateVirtualProfile GetAllPWIFromBoardByOven(long beginEpochSec, long endEpochSec, string ovenIDForDisplay)
        {
            // A run overlaps the window when it started by its end and was last updated at or
            // after its beginning. Note that @p1 is the end and @p2 is the beginning. Events are
            // then read with one query per run.
            var runs = db.Database.SqlQuery<RunRow>("SELECT " + RUN_COLUMNS + RUN_TABLES + " WHERE o.OvenName = @p0 AND r.VPStartTime <= @p1 AND r.LastUpdatedTime >= @p2 ORDER BY r.VPStartTime",
                ovenIDForDisplay, endEpochSec, beginEpochSec).ToList().Select(r => r.ToHeaderInfo()).ToList();
            foreach (var run in runs)
            {
                run.EvenList = GetProductionRunEvents(run.productionRunID);
            }
            return new DashBoardStateVirtualProfile
            {
                CPKList = db.Database.SqlQuery<double>("SELECT b.HighestPWI FROM VPBoard b JOIN ProductionRun r ON r.ProductionRunID = b.ProductionRunID JOIN Oven o ON o.OvenID = r.OvenID " +
                    "WHERE o.OvenName = @p0 AND b.TimeBoardEnteredOven >= @p1 AND b.TimeBoardEnteredOven <= @p2 ORDER BY b.TimeBoardEnteredOven", ovenIDForDisplay, beginEpochSec, endEpochSec).ToList(),
                VPProductionRunHeaderInfoList = runs
            };
        }

        /// <summary>Deletes a run with its VP data, boards and events.</summary>
        public void DeleteProduction(Guid productionRunID)
        {
            // The four deletes commit together: the run's rows go first and the run itself last.
            // Leaving the block without Commit rolls the transaction back when it is disposed.
            using (var transaction = db.Database.BeginTransaction())
            {
                foreach (var table in new[] { "VPEvent", "VPBoard", "VPData", "ProductionRun" })
                {
                    db.Database.ExecuteSqlCommand("DELETE FROM " + table + " WHERE ProductionRunID = @p0", productionRunID.ToString());
                }
                transaction.Commit();
            }
        }

        private List<EventInfo> GetProductionRunEvents(Guid productionRunID)
        {
            // rowid orders events that share a time.
            return db.Database.SqlQuery<EventRow>("SELECT CurrentTime, EventType, EventText FROM VPEvent WHERE ProductionRunID = @p0 ORDER BY CurrentTime, rowid", productionRunID.ToString())
                .ToList().Select(e => new EventInfo { currentTime = e.CurrentTime, eventType = (int)e.EventType, eventText = e.EventText }).ToList();
        }

        private static string Filter(List<object> parameters, List<string> products, DateTime? minStart, DateTime? maxStart, List<string> processWindows, List<string> ovenIDs,
            List<string> lotIDs, string searchText)
        {
            // "1 = 1" lets every condition be joined with AND and keeps the clause valid when no
            // filter is given.
            var where = new List<string> { "1 = 1" };
            GARDANIXProfileManagers.AddIn(where, parameters, "r.ProductName", products);
            GARDANIXProfileManagers.AddIn(where, parameters, "r.ProcessWindowName", processWindows);
            GARDANIXProfileManagers.AddIn(where, parameters, "o.OvenName", ovenIDs);
            GARDANIXProfileManagers.AddIn(where, parameters, "r.LotID", lotIDs);
            GARDANIXProfileManagers.AddRange(where, parameters, "r.VPStartTime", minStart, maxStart);
            if (!string.IsNullOrEmpty(searchText))
            {
                where.Add(string.Format("(r.VPDataName LIKE @p{0} OR r.ProductName LIKE @p{0} OR r.LotID LIKE @p{0} OR o.OvenName LIKE @p{0} OR r.ProcessWindowName LIKE @p{0})", parameters.Count));
                parameters.Add("%" + searchText + "%");
            }
            return RUN_TABLES + " WHERE " + string.Join(" AND ", where);
        }

        private static string GroupSelect(string product, string lotID)
        {
            // The aliases match RUN_COLUMNS so grouped rows read as RunRow. Board counts are
            // summed, and the PWI range spans all boards of the group.
            return "SELECT NULL AS ProductionRunID, NULL AS VPDataName, " + product + " AS ProductName, " + lotID + " AS LotID, NULL AS OvenName, NULL AS ProcessWindowName, " +
                "MIN(r.VPStartTime) AS VPStartTime, MAX(r.LastUpdatedTime) AS LastUpdatedTime, SUM(IFNULL(s.BoardCount, 0)) AS LiveVPBoardCount, IFNULL(MAX(s.MaxPWI), 0.0) AS MaxPWI, " +
                "IFNULL(MIN(s.MinPWI), 0.0) AS MinPWI";
        }

        /// <summary>One page (pageIndex from 1) of the rows of select, with the number of rows of from and the names to filter by.</summary>
        private ProductionSearch Search(string select, string from, List<object> parameters, int pageIndex, bool asc, string orderBy, int pageSize)
        {
            string column;
            if (orderBy == null || !OrderColumns.TryGetValue(orderBy, out column))
            {
                column = "VPStartTime";
            }
            long offset = (long)(Math.Max(pageIndex, 1) - 1) * pageSize;
            var rows = db.Database.SqlQuery<RunRow>(select + " ORDER BY " + column + (asc ? " ASC" : " DESC") + ", ProductName, LotID, ProductionRunID LIMIT " + pageSize + " OFFSET " + offset,
                parameters.ToArray()).ToList();
            return new ProductionSearch
            {
                VPProductionRunHeaderInfos = rows.Select(r => r.ToHeaderInfo()).ToList(),
                TotalProfile = db.Database.SqlQuery<int>("SELECT COUNT(*) FROM (SELECT 1" + from + ")", parameters.ToArray()).First(),
                ProductNames = Names("r.ProductName"),
                LotIDs = Names("r.LotID"),
                OvenNames = Names("o.OvenName"),
                ProcessWindowNames = Names("r.ProcessWindowName"),
                CustomerNames = new List<string>()
            };
        }

        private List<string> Names(string column)
        {
            // column is only ever one of the fixed names passed in Search.
            return db.Database.SqlQuery<string>("SELECT DISTINCT " + column + RUN_TABLES + " WHERE " + column + " IS NOT NULL ORDER BY " + column).ToList();
        }

        private static VPDataHeaderStruct ReadHeader(string headerXml)
        {
            using (var reader = new StringReader(headerXml))
            {
                return (VPDataHeaderStruct)HeaderSerializer.Deserialize(reader);
            }
        }

        private class BoardRow
        {
            public string VPID { get; set; }
            public string BoardXML { get; set; }

            public BoardInfo ToBoardInfo()
            {
                using (var reader = new StringReader(BoardXML))
                {
                    var board = (BoardInfo)BoardSerializer.Deserialize(reader);
                    // The VP ID comes from the row and replaces any ID in the XML.
                    board.vpID = Guid.Parse(VPID);
                    return board;
                }
            }
        }

        private class EventRow
        {
            public long CurrentTime { get; set; }
            public long EventType { get; set; }
            public string EventText { get; set; }
        }

        private class RunRow
        {
            public string ProductionRunID { get; set; }
            public string VPDataName { get; set; }
            public string ProductName { get; set; }
            public string LotID { get; set; }
            public string OvenName { get; set; }
            public string ProcessWindowName { get; set; }
            public long VPStartTime { get; set; }
            public long LastUpdatedTime { get; set; }
            public long LiveVPBoardCount { get; set; }
            public double MaxPWI { get; set; }
            public double MinPWI { get; set; }

            public VPProductionRunHeaderInfo ToHeaderInfo()
            {
                return new VPProductionRunHeaderInfo
                {
                    productionRunID = ProductionRunID == null ? Guid.Empty : Guid.Parse(ProductionRunID),
                    vpDataName = VPDataName,
                    productName = ProductName,
                    lotID = LotID,
                    ovenName = OvenName,
                    processWindowName = ProcessWindowName,
                    vpStartTime = VPStartTime,
                    lastUpdatedTime = LastUpdatedTime,
                    liveVPBoardCount = (int)LiveVPBoardCount,
                    maxLiveVPPWI = (float)MaxPWI,
                    minLiveVPPWI = (float)MinPWI
                };
            }

            public RunMinMaxPWI ToRunMinMaxPWI()
            {
                // Called only on ungrouped rows; a null ID would make Guid.Parse throw.
                return new RunMinMaxPWI { productionRunID = Guid.Parse(ProductionRunID), maxLiveVPPWI = (float)MaxPWI, minLiveVPPWI = (float)MinPWI };
            }
        }
    }
}
