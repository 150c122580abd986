/*
 * Describes the request body for paged, filtered list queries, built by JSON deserialization.
 * VTApiRequestObject groups pagination, filter criteria, lot-ID mode, extra options and a settings
 * block under one object. Several setters normalize input as it arrives: page numbers are clamped,
 * sort names are trimmed, wrapped arrays are flattened into string lists, and date strings become
 * UTC-tagged DateTime values. The resulting getters are what consumers read, while the matching
 * setters accept the client's shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARDANIX.Web.DataLayer
{
    /// <summary>
    /// The constructor fills every section except lotIDMode, so a request that omits pagination,
    /// filter, extraOption or ldo still gets default objects instead of nulls; lotIDMode stays null
    /// unless supplied.
    /// </summary>
    public class VTApiRequestObject
    {
        public VTPagination pagination { get; set; }
        public VTFilter filter { get; set; }
        public string profileID {get;set;}
        public VPLotIDMode lotIDMode { get; set; }
        public VTExtraOption extraOption { get; set; }
        public VTLDO ldo { get; set; }

        public VTApiRequestObject()
        {
            pagination = new VTPagination();
            filter = new VTFilter();
            extraOption = new VTExtraOption();
            ldo = new VTLDO();
        }
    }

    /// <summary>
    /// The JsonProperty attributes map the camelCase JSON names onto these PascalCase properties.
    /// </summary>
    public class VTAPIRequestSPCForMultipleManualProfile
    {
        [Newtonsoft.Json.JsonProperty("isNeedToCheckChartable")]
        public bool IsNeedToCheckChartable { get; set; }

        [Newtonsoft.Json.JsonProperty("profileIDList")]
        public List<string> ProfileIDList { get; set; }
    }

    /// <summary>
    /// Wrapper for one array element as the client sends it; VTFilter's list setters keep only
    /// text.
    /// </summary>
    public class VTArrayRequestObj
    {
        public string text { get; set; }
    }

    public class VTPagination
    {
        private int _pageIndex;
        private string _orderBy;

        public int pageIndex 
        { 
            get 
            {
                return _pageIndex;
            } 
            // Pages are 1-based: any value below 1, such as 0 or -3, is stored as 1.
            set 
            {
                _pageIndex = value;
                if (_pageIndex < 1)
                    _pageIndex = 1;
            } 
        }
        public string orderBy 
        { 
            get 
            {
                return _orderBy;
            } 
            // Cuts the name at the first "String" occurring after position 0, so "nameString"
            // becomes "name" and "lotStringIdString" becomes "lot", while "StringValue" and null
            // stay unchanged.
            set 
            {
                _orderBy = value;
                if (null != _orderBy)
                {
                    int indexOfStr = _orderBy.IndexOf("String");
                    if (indexOfStr > 0)
                    {
                        _orderBy = _orderBy.Substring(0, indexOfStr);
                    }
                }
            } 
        }
        public bool asc { get; set; }

        public VTPagination()
        {
            pageIndex = 1;
            asc = true;
            orderBy = null;
        }
    }

    /// <summary>
    /// Most list criteria come in pairs: a write-only setter takes the client's wrapped array and a
    /// read-only getter returns the flattened strings.
    /// </summary>
    public class VTFilter
    {
        private List<string> _productList;
        private List<string> _ovenIDList;
        private List<string> _lotIDList;
        private List<string> _processWindowList;
        private List<string> _customerList;
        private Nullable<DateTime> _minStartTime;
        private Nullable<DateTime> _maxStartTime;
        private Nullable<DateTime> _minLastModified;
        private Nullable<DateTime> _maxLastModified;

        public string barcodeSearch { get; set; }
        public string searchText { get; set; }

        public List<string> productList
        {
            get
            {
                return _productList;
            }
        }
        /// <summary>
        /// Null clears the list to null; otherwise the list is replaced with each element's text,
        /// e.g. [{text:"A"},{text:"B"}] gives ["A","B"], and an empty array gives an empty list
        /// rather than null.
        /// </summary>
        public List<VTArrayRequestObj> products
        {
            set
            {
                _productList = null;
                if(null != value)
                {
                    _productList = new List<string>();
                    _productList.AddRange(value.Select((VTArrayRequestObj product) => { return product.text; }));
                }  
            }
        }

        public List<string> ovenIDList
        {
            get
            {
                return _ovenIDList;
            }
        }
        /// <summary>
        /// Same flattening as products, stored for ovenIDList.
        /// </summary>
        public List<VTArrayRequestObj> ovenIDs
        {
            set
            {
                _ovenIDList = null;
                if (null != value)
                {
                    _ovenIDList = new List<string>();
                    _ovenIDList.AddRange(value.Select((VTArrayRequestObj ovenID) => { return ovenID.text; }));
                }
            }
        }

        public List<string> lotIDList
        {
            get
            {
                return _lotIDList;
            }
        }
        /// <summary>
        /// Same flattening as products, stored for lotIDList.
        /// </summary>
        public List<VTArrayRequestObj> lotIDs
        {
            set
            {
                _lotIDList = null;
                if (null != value)
                {
                    _lotIDList = new List<string>();
                    _lotIDList.AddRange(value.Select((VTArrayRequestObj lotID) => { return lotID.text; }));
                }
            }
        }

        public List<string> processWindowList
        {
            get
            {
                return _processWindowList;
            }
        }
        /// <summary>
        /// Same flattening as products, stored for processWindowList.
        /// </summary>
        public List<VTArrayRequestObj> processWindows
        {
            set
            {
                _processWindowList = null;
                if (null != value)
                {
                    _processWindowList = new List<string>();
                    _processWindowList.AddRange(value.Select((VTArrayRequestObj processWindow) => { return processWindow.text; }));
                }
            }
        }

        public List<string> customerList
        {
            get
            {
                return _customerList;
            }
        }
        /// <summary>
        /// Same flattening as products, stored for customerList.
        /// </summary>
        public List<VTArrayRequestObj> customers
        {
            set
            {
                _customerList = null;
                if (null != value)
                {
                    _customerList = new List<string>();
                    _customerList.AddRange(value.Select((VTArrayRequestObj customer) => { return customer.text; }));
                }
            }
        }

        public Nullable<DateTime> minStartTime
        {
            get
            {
                return _minStartTime;
            }
        }

        /// <summary>
        /// A null or empty string clears the bound; otherwise DateTime.Parse reads it, which throws
        /// FormatException on unparseable text, and the value is rebuilt to whole seconds, dropping
        /// milliseconds, and tagged DateTimeKind.Utc without any time zone conversion.
        /// </summary>
        public string fromStartTime
        {
            set
            {
                _minStartTime = null;
                string dateStr = value;
                if (!String.IsNullOrEmpty(dateStr))
                {
                    DateTime date = DateTime.Parse(dateStr);
                    _minStartTime = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, DateTimeKind.Utc);
                }
            }
        }

        public Nullable<DateTime> maxStartTime
        {
            get
            {
                return _maxStartTime;
            }
        }
        /// <summary>
        /// Same parsing and UTC tagging as fromStartTime, stored as the upper start-time bound.
        /// </summary>
        public string toStartTime
        {
            set
            {
                _maxStartTime = null;
                string dateStr = value;
                if (!String.IsNullOrEmpty(dateStr))
                {
                    DateTime date = DateTime.Parse(dateStr);
                    _maxStartTime = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, DateTimeKind.Utc);
                }
            }
        }

        public Nullable<DateTime> minLastModified
        {
            get
            {
                return _minLastModified;
            }
        }

        /// <summary>
        /// Same parsing and UTC tagging as fromStartTime, stored as the lower last-modified bound.
        /// </summary>
        public string fromLastModified
        {
            set
            {
                _minLastModified = null;
                string dateStr = value;
                if (!String.IsNullOrEmpty(dateStr))
                {
                    DateTime date = DateTime.Parse(dateStr);
                    _minLastModified = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, DateTimeKind.Utc);
                }
            }
        }

        public Nullable<DateTime> maxLastModified
        {
            get
            {
                return _maxLastModified;
            }
        }
        
        /// <summary>
        /// Same parsing and UTC tagging as fromStartTime, stored as the upper last-modified bound.
        /// </summary>
        public string toLastModified
        {
            set
            {
                _maxLastModified = null;
                string dateStr = value;
                if (!String.IsNullOrEmpty(dateStr))
                {
                    DateTime date = DateTime.Parse(dateStr);
                    _maxLastModified = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, DateTimeKind.Utc);
                }
            }
        }

        public string customer { get; set; }
        public string product { get; set; }
        public string ovenID { get; set; }
        public string lotID { get; set; }
        public string processWindow { get; set; }
        public int pwiSearchType { get; set; }
        public float pwiSpec { get; set; }
        public int startTimeSearchUnit { get; set; }
        public string profileSelected { get; set; }

        /// <summary>
        /// The last-modified setters are not called here, but their backing fields already default
        /// to null; pwiSpec starts at 100 and profileSelected at an empty string, not null.
        /// </summary>
        public VTFilter()
        {
            barcodeSearch = null;
            searchText = null;

            products = null;
            ovenIDs = null;
            lotIDs = null;
            processWindows = null;
            customers = null;

            fromStartTime = null;
            toStartTime = null; 

            customer = null;
            product = null;
            ovenID = null;
            lotID = null;
            processWindow = null;
            pwiSearchType = 0;
            pwiSpec = 100.0f;
            startTimeSearchUnit = 0;
            profileSelected = "";
        }
    }

    /// <summary>
    /// Defaults to mode 0 with no property info.
    /// </summary>
    public class VPLotIDMode
    {
        public int mode { get; set; }
        public string propertyInfo { get; set; }
        public VPLotIDMode()
        {
            mode = 0;
            propertyInfo = null;
        }
    }

    /// <summary>
    /// Every option starts off.
    /// </summary>
    public class VTExtraOption
    {
        public bool shortResult { get; set; }
        public bool getSummaryAllRuns { get; set; }
        public bool forPrint { get; set; }
        public bool isSupportSPCChart { get; set; }

        public VTExtraOption()
        {
            shortResult = false;
            getSummaryAllRuns = false;
            forPrint = false;
            isSupportSPCChart = false;
        }

    }


    /// <summary>
    /// No constructor: strings start null, laneID 0 and useGlobalDefault false until the request
    /// supplies them.
    /// </summary>
    public class VTLDO
    {
        public string pcID { get; set; }
        public int laneID { get; set; }
        public string ovenName { get; set; }
        public string settingData { get; set; }
        public bool useGlobalDefault { get; set; }
    }

}
