/*
 * Computes the SPC chart values for every collected spec. Calculate converts a JSON copy of the
 * process window to display units and loads the saved setting list and minimum board count for the
 * run's oven and product. Then, for each SpecForSPCChart, it reads the spec limits, computes the
 * six-sigma statistics and scales the control limits by any saved percentage changes.
 * ProductionRunSPC must be set before Calculate runs, and callers fill SpecForSPCChartList
 * beforehand.
 */
using GARDANIX.Web.Models.Taltatia;
using GARDANIXDataBusiness.Common;
using GARDANIXDataStructure;
using GARDANIXDataStructure.SPC;
using GARDANIXUtility;
using GARDANIXUtility.SPCChart;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace GARDANIX.Web.Models.DataClasses
{
    /// <summary>
    /// PW + SPC CHART
    /// </summary>
    public class SpecsForSPCChart
    {
        /// <summary>
        ///  Nhận thông tin setting tùy chỉnh từ database
        /// </summary>
        private List<GARDANIXDataStructure.SPC.SPCSpecSetting> spcSpecSettingList { get; set; }
        /// <summary>
        /// 1 biến dùng để get SPCSpecSetting
        /// </summary>
        public ProductionRunSPCInfor ProductionRunSPC { get; set; }
        /// <summary>
        /// TC bắt đầu dùng tính biểu đồ SPC gồm TTC TBC
        /// </summary>
        public int StartTCIndex { get; set; }
        public List<SpecForSPCChart> SpecForSPCChartList { get; set; }
        
        public SpecsForSPCChart(int startTCIndex)
        {
            SpecForSPCChartList = new List<SpecForSPCChart>();
            StartTCIndex = startTCIndex;
        }

        /// <summary>
        /// Lượng tính các chỉ số trên biểu đồ
        /// Sau khi chạy hàm này xong
        /// + processSpec dùng chart đã được tính toán hệ số
        /// Lưu ý: processWindow chưa được convert Unit nên phải convert lại trong hàm này trước khi duyệt
        /// </summary>
        public async Task Calculate(bool bUseSTDEVP, ProcessWindowSpecInterface processWindow, 
                bool bIsRPIProfile, int section, GARDANIXUnitConvertor gardanixUnitConvertor)
        {
            // The conversion works on a JSON copy, so processWindow itself stays in its original
            // units while the limits are read from the converted copy.
            var jProcessWindow = Newtonsoft.Json.Linq.JObject.FromObject(processWindow);
            gardanixUnitConvertor.ConvertProcessWindowUnit(jProcessWindow, bIsRPIProfile);
            using (var spcDataModel = new GARDANIX.Web.Models.Business.SPCDataModel())
                {
                var result = await spcDataModel.GetSPCSpecSetting(ProductionRunSPC.OvenID, ProductionRunSPC.ProductID);
                if(result != null)
                {
                    spcSpecSettingList = result.SPCSpecSetting;
                }

                int minimumBoard;
                // A missing result or a Minimum that is not an integer falls back to 0.
                if(result == null || !int.TryParse(result.Minimum, out minimumBoard))
                {
                    minimumBoard = 0;
                }

                // Only the first TC's entries of the chosen section are read, so every TC of a
                // spec shares one set of limits.
                JArray specEntryList = (JArray)jProcessWindow["processSpecTCForSections"][section][0]["processSpecEntrys"];
                foreach (var spec in SpecForSPCChartList)
                {
                    SetupSpecDefine(spec, specEntryList, processWindow.sameSpecForAllTCs, gardanixUnitConvertor);
                    // ApplySetting runs after CalculateStatisticValues, so the percentages act on
                    // the control limits as they stand after that call.
                    spec.SixSigmaSPCChart.CalculateStatisticValues(spec.TCs, minimumBoard, bUseSTDEVP);
                    /// Add thêm chức năng Apply Setting
                    ApplySetting(spec);
                }
            }
        }

        /// <summary>
        /// Tham chiếu từ vitrichart.js
        /// </summary>
        /// <param name="spec"></param>
        /// <param name="specEntryList"></param>
        private void SetupSpecDefine(SpecForSPCChart spec, JArray jSpecEntryList, bool isSameSpecForAllTCs, GARDANIXUnitConvertor gardanixUnitConvertor)
        {
            // The chart spec must exist among the section's entries; otherwise jSpec is null and
            // the next line throws.
            var jSpec = jSpecEntryList.FirstOrDefault(s => (int)s["specType"] == (int)spec.SpecType && (int)s["specTypeIndex"] == spec.SpecTypeIndex);
            spec.SpecName = (string)jSpec["specShortEntryName"];
            // -10000000 marks a limit as unset. It is kept when a limit's valid flag is not 1, and
            // for both limits when TCs do not share one spec.
            float SpecLowerLimit = -10000000f;
            float SpecUpperLimit = -10000000f;
            if(isSameSpecForAllTCs == true)
            {
                if((int)gardanixUnitConvertor.GetStatisticInfoValue((JArray)jSpec["statisticInformationTable"], "ProcessSpecInputLowValid") == 1)
                {
                    SpecLowerLimit = gardanixUnitConvertor.GetStatisticInfoValue((JArray)jSpec["statisticInformationTable"], "ProcessSpecInputLowLimits");
                }
                if ((int)gardanixUnitConvertor.GetStatisticInfoValue((JArray)jSpec["statisticInformationTable"], "ProcessSpecInputHighValid") == 1)
                {
                    SpecUpperLimit = gardanixUnitConvertor.GetStatisticInfoValue((JArray)jSpec["statisticInformationTable"], "ProcessSpecInputHighLimits");
                }
            }
            spec.SixSigmaSPCChart.XBarDatas.LSpec = SpecLowerLimit;
            spec.SixSigmaSPCChart.XBarDatas.USpec = SpecUpperLimit;
        }

        /// <summary>
        /// Lưu ý : spcSpecSettingList lưu danh sách thay đổi Phần Trăn so với Default
        /// </summary>
        /// <param name="spec"></param>
        private void ApplySetting(SpecForSPCChart spec)
        {
            if(spcSpecSettingList != null)
            {
                // Settings are matched by spec type and index, and only the first match is used.
                var defaultSetting = spcSpecSettingList.FirstOrDefault(s => s.SpecType == (int)spec.SpecType && s.SpecTypeIndex == spec.SpecTypeIndex);
                if(defaultSetting != null)
                {
                    spec.SixSigmaSPCChart.XBarDatas.LCL = ApplyChangeSetting(spec.SixSigmaSPCChart.XBarDatas.LCL, defaultSetting.XBARLCL);
                    spec.SixSigmaSPCChart.XBarDatas.UCL = ApplyChangeSetting(spec.SixSigmaSPCChart.XBarDatas.UCL, defaultSetting.XBARUCL);
                    spec.SixSigmaSPCChart.RangeDatas.LCL = ApplyChangeSetting(spec.SixSigmaSPCChart.RangeDatas.LCL, defaultSetting.RANGELCL);
                    spec.SixSigmaSPCChart.RangeDatas.UCL = ApplyChangeSetting(spec.SixSigmaSPCChart.RangeDatas.UCL, defaultSetting.RANGEUCL);
                    spec.SixSigmaSPCChart.SigmaDatas.LCL = ApplyChangeSetting(spec.SixSigmaSPCChart.SigmaDatas.LCL, defaultSetting.SIGMALCL);
                    spec.SixSigmaSPCChart.SigmaDatas.UCL = ApplyChangeSetting(spec.SixSigmaSPCChart.SigmaDatas.UCL, defaultSetting.SIGMAUCL);
                }
            }
        }

        /// <summary>
        /// Example: value 50 with "10" gives 55, and with "-20" gives 40. Text that float.TryParse
        /// rejects under the current culture, or null, leaves the value unchanged.
        /// </summary>
        private float ApplyChangeSetting(float value, string changePercentInString)
        {
            float changePercent;
            if (float.TryParse(changePercentInString, out changePercent) == true)
            {
                value = value * (100f + changePercent) / 100f;
            }
            return value;
        }
    }
}
