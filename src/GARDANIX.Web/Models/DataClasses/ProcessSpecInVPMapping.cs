/*
 * Maps process-window spec entries onto a fixed display order and turns each board's statistic and
 * PWI values into per-spec, per-TC chart series. ConvertSpecOfProfileToSpecOfBoard walks
 * StatisticDisplayOrderForRPI for every TC from startTCIndex and packs the values of checked
 * entries into jagged arrays on a BoardInfo. Init resolves each spec in that order to its position
 * in a process window's entry list. GetUsingSpecList walks the same order and pops one value pair
 * from a SpecInVPBoardManager for each checked entry, so the manager's arrays must hold exactly
 * one pair per checked entry, in display order. Init has to run before GetUsingSpecList.
 * GetAvailableSpecList wraps the available spec list in a process-window-shaped JSON object so the
 * unit convertor can work on it.
 */
using GARDANIX.Web.Models.Taltatia;
using GARDANIXDataBusiness.Common;
using GARDANIXDataStructure;
using GARDANIXUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace GARDANIX.Web.Models.DataClasses {
    /// <summary>
    /// ProcessSpec của ProcessWindow mapping vào các BoardStatistic trên ValidationPeak Chart
    /// </summary>

    public class ProcessSpecInVPMapping {
        /// <summary>
        /// Per-instance copy of StatisticDisplayOrderForRPI whose IndexInList values Init fills in.
        /// It stays null until Init runs, so GetUsingSpecList throws if it is called first.
        /// </summary>
        private List<SimpleSpec> statisticDisplayOrder;

        /// <summary>
        /// Thứ tự Hiển thị của Statistic cho RPI
        /// </summary>
        public static readonly List<SimpleSpec> StatisticDisplayOrderForRPI = new List<SimpleSpec>() {
            new SimpleSpec(eSpecType.MaximumPeakTemperature, 0),
            new SimpleSpec(eSpecType.MaximumHeatingRate, 0),
            new SimpleSpec(eSpecType.PackageTemperature, 0),//Lay thang temperature tren cac Zone de phan biet MinPackageTemperature va MaximumPackageTemperature
            new SimpleSpec(eSpecType.Gradient,0),            //MaxDTAcrossProduct
            new SimpleSpec(eSpecType.Temperature, 2),       //MaximumPackageTemperature
            new SimpleSpec(eSpecType.GradientOfZones,0),
            new SimpleSpec(eSpecType.Temperature, 3),        //MaxMinPackageTemperatureRange
            new SimpleSpec(eSpecType.AreaOfPreheat,0),
            new SimpleSpec(eSpecType.DeltaTOfZones,0),
            new SimpleSpec(eSpecType.Temperature,0),          //Lay thang temperature tren cac Zone de phan biet MinPackageTemperature va MaximumPackageTemperature
            new SimpleSpec(eSpecType.Temperature,1),               //MinPackageTemperature
            new SimpleSpec(eSpecType.MinimumCoolingRate,0),
            new SimpleSpec(eSpecType.MinimumCoolingRate,1),
            new SimpleSpec(eSpecType.MinimumFanSpeed,0),
            new SimpleSpec(eSpecType.MaximumFanSpeed,0),
            new SimpleSpec(eSpecType.MaximumFanSpeed,1),
            new SimpleSpec(eSpecType.MaximumFanSpeed,2),
            new SimpleSpec(eSpecType.PackageTemperature,1),
            new SimpleSpec(eSpecType.PackageTemperature,2),
            new SimpleSpec(eSpecType.PackageTemperature,3),
            new SimpleSpec(eSpecType.Gradient,1),
            new SimpleSpec(eSpecType.Gradient,2),
            new SimpleSpec(eSpecType.Gradient,3),
            new SimpleSpec(eSpecType.Temperature,4),
            new SimpleSpec(eSpecType.Temperature,5),
            new SimpleSpec(eSpecType.Temperature,6),
            new SimpleSpec(eSpecType.TimeAbove,0),
            new SimpleSpec(eSpecType.MaximumFanSpeed,3),
            new SimpleSpec(eSpecType.MaximumFanSpeed,4),
            new SimpleSpec(eSpecType.MaximumFanSpeed,5),
            new SimpleSpec(eSpecType.MaximumFanSpeed,6),
            new SimpleSpec(eSpecType.MaximumFanSpeed,7),
            new SimpleSpec(eSpecType.TotalTimePreHeatZoneFanSpeedViolation,0),
            new SimpleSpec(eSpecType.PeakSoakViolation,0),
            new SimpleSpec(eSpecType.TSoakAboveSlopeViolation,0),
            new SimpleSpec(eSpecType.TSoakBelowSlopeViolation,0),
            new SimpleSpec(eSpecType.TLSlopeViolation,0),      //LiquiduSlopeAbove
            new SimpleSpec(eSpecType.BelowLiquidusSlopeViolation,0),
            new SimpleSpec(eSpecType.WeldabilityTimeViolation,0),
            new SimpleSpec(eSpecType.TotalTimePreHTCSlopeViolation,0),
            new SimpleSpec(eSpecType.CoolingSlopeViolation,0),
            new SimpleSpec(eSpecType.CoolingSlopeViolation,1),
            new SimpleSpec(eSpecType.CoolingSlopeViolation,2),
            new SimpleSpec(eSpecType.CoolingSlopeViolation,3),
            new SimpleSpec(eSpecType.OtherViolation,0),
        };

        /// <summary>
        /// Specs that can be offered for a process window: 41 entries. Each of them also appears in
        /// the 45-entry display order, which additionally holds DeltaTOfZones 0, MinimumFanSpeed 0
        /// and Temperature 0 and 1.
        /// </summary>
        public static readonly List<SimpleSpec> AvailableProcessWindowSpecList = new List<SimpleSpec>() {
            new SimpleSpec(eSpecType.MaximumFanSpeed, 0),
            new SimpleSpec(eSpecType.MaximumFanSpeed, 1),
            new SimpleSpec(eSpecType.MaximumFanSpeed, 2),
            new SimpleSpec(eSpecType.MaximumFanSpeed, 3),
            new SimpleSpec(eSpecType.MaximumFanSpeed, 4),
            new SimpleSpec(eSpecType.MaximumFanSpeed, 5),
            new SimpleSpec(eSpecType.MaximumFanSpeed, 6),
            new SimpleSpec(eSpecType.MaximumFanSpeed, 7),
            new SimpleSpec(eSpecType.MaximumPeakTemperature, 0),
            new SimpleSpec(eSpecType.MaximumHeatingRate, 0),
            new SimpleSpec(eSpecType.TSoakAboveSlopeViolation, 0),
            new SimpleSpec(eSpecType.TSoakBelowSlopeViolation, 0),
            new SimpleSpec(eSpecType.PackageTemperature, 0),
            new SimpleSpec(eSpecType.PackageTemperature, 1),
            new SimpleSpec(eSpecType.PackageTemperature, 2),
            new SimpleSpec(eSpecType.PackageTemperature, 3),
            new SimpleSpec(eSpecType.Gradient, 0),              //MaxDTAcrossProduct
            new SimpleSpec(eSpecType.Gradient, 1),
            new SimpleSpec(eSpecType.Gradient, 2),
            new SimpleSpec(eSpecType.Gradient, 3),
            new SimpleSpec(eSpecType.Temperature, 3),
            new SimpleSpec(eSpecType.Temperature, 4),
            new SimpleSpec(eSpecType.Temperature, 5),
            new SimpleSpec(eSpecType.Temperature, 6),
            new SimpleSpec(eSpecType.MinimumCoolingRate, 0),
            new SimpleSpec(eSpecType.MinimumCoolingRate, 1),
            new SimpleSpec(eSpecType.Temperature, 2),
            new SimpleSpec(eSpecType.GradientOfZones,0),
            new SimpleSpec(eSpecType.PeakSoakViolation,0),
            new SimpleSpec(eSpecType.TLSlopeViolation,0),
            new SimpleSpec(eSpecType.AreaOfPreheat,0),
            new SimpleSpec(eSpecType.TimeAbove, 0),
            new SimpleSpec(eSpecType.TotalTimePreHeatZoneFanSpeedViolation,0),
            new SimpleSpec(eSpecType.BelowLiquidusSlopeViolation,0),
            new SimpleSpec(eSpecType.WeldabilityTimeViolation,0),
            new SimpleSpec(eSpecType.TotalTimePreHTCSlopeViolation,0),
            new SimpleSpec(eSpecType.OtherViolation,0),
            new SimpleSpec(eSpecType.CoolingSlopeViolation,0),
            new SimpleSpec(eSpecType.CoolingSlopeViolation,1),
            new SimpleSpec(eSpecType.CoolingSlopeViolation,2),
            new SimpleSpec(eSpecType.CoolingSlopeViolation,3),
        };
        /// <summary>
        /// Copies the static entries before writing IndexInList, because SimpleSpec is a reference
        /// type and writing into the shared static list would leak positions between instances.
        /// Positions come only from section 0, TC 0, so GetUsingSpecList assumes every TC's entry
        /// list has the same layout.
        /// </summary>
        public void Init(ProcessWindowSpecInterface processWindow) {
            statisticDisplayOrder = StatisticDisplayOrderForRPI.Select(s => new SimpleSpec(s.SpecType, s.SpecTypeIndex)).ToList();
            foreach (var specInOrder in statisticDisplayOrder) {
                var entryList = processWindow.processSpecTCForSections[0][0].processSpecEntrys;
                // A spec the window lacks gives null here. IndexOf then reports -1 if the list
                // holds no null element, and GetUsingSpecList skips that spec.
                var statisticEntry = entryList.FirstOrDefault(s => s.specType == (int)specInOrder.SpecType && s.specTypeIndex == specInOrder.SpecTypeIndex);
                specInOrder.IndexInList = entryList.IndexOf(statisticEntry);
            }
        }

        /// <summary>
        /// Nếu specForTC->chon -> xem từng chỉ số statistic thuộc phần sử dụng list->chọn
        ///     - Nếu statistic được chọn-> đẩy thông số ấy vào List SpecForSPCChart
        ///       chú ý dùng thông tin được lưu trong danh sách  statisticDisplayOrder mà hàm Init đã tạo
        /// </summary>
        /// <param name="specForTC"></param>
        /// <param name="specInVPBoardManager"></param>
        /// <param name="tcNameList"></param>
        public void GetUsingSpecList(List<SpecForSPCChart> specForSPCChartList, ProcessSpecForTCInterface specForTC, SpecInVPBoardManager specInVPBoardManager,
                        List<string> tcNameList, int tc, BoardInfo board, GARDANIXUnitConvertor gardanixUnitConvertor) {
            // Example: TC 1's MaximumPeakTemperature and PackageTemperature 0 entries are checked
            // and MaximumHeatingRate is not. The first Pop then feeds MaximumPeakTemperature and
            // the second feeds PackageTemperature 0, each appending one board point to TCs[1] of
            // that spec's chart entry. specForSPCChartList accumulates across calls, and tc must
            // be below tcNameList.Count because each new chart entry gets one row per name.
            var specEntryList = specForTC.processSpecEntrys;
            #region Lọc các spec của TC được sử dụng rồi bỏ vào specForSPCChartList
            foreach (var spec in statisticDisplayOrder) {
                // When the TC itself is unchecked, nothing is popped for any spec, so the
                // manager's cursor is left where it was.
                if (specForTC.checkedFlag && spec.IndexInList >= 0) {
                    var specEntry = specEntryList[spec.IndexInList];
                    if ((specEntry != null) && (specEntry.checkedFlag == true)) {
                        // Chart entries are keyed by spec type and index, so boards and TCs for
                        // the same spec all land in one entry.
                        var specForChart = specForSPCChartList.FirstOrDefault(s => s.SpecType == (eSpecType)specEntry.specType && s.SpecTypeIndex == specEntry.specTypeIndex);
                        if (specForChart == null) {
                            specForChart = new SpecForSPCChart((eSpecType)specEntry.specType, specEntry.specTypeIndex, tcNameList);
                            specForSPCChartList.Add(specForChart);
                        }
                        float statisticValue, pwi;
                        //Lấy giá trị từ board dùng đẩy lên biểu đồ Statistic
                        specInVPBoardManager.Pop(out statisticValue, out pwi);
                        // Only the statistic goes through the unit convertor; the PWI is stored as
                        // popped.
                        specForChart.TCs[tc].BoardList.Add(new GARDANIXUtility.SPCChart.BoardForSPCChart() {
                            TimeBoardIn = board.timeBoardEnteredOven,
                            BoardIndex = board.boardIndex,
                            PWI = pwi,
                            Statistic = gardanixUnitConvertor.SpecUnitConvert(specForChart.SpecType, statisticValue),
                        });
                    }
                }
            }
            #endregion
        }

        public ProcessSpecInVPMapping() {
        }

        /// <summary>
        /// 2 Dòng sau: Process trước ra làm Validation
        /// BaseLineGenerator.cs
        /// SPCReportProcess.cs
        /// </summary>
        public void ConvertSpecOfProfileToSpecOfBoard(MainProfileInterface mainProfile, int section, int startTCIndex, BoardInfo board) {
            // Example: with numberOfProductTCs 5 and startTCIndex 2, three rows are built, and TC
            // 2 is stored in row 0. If startTCIndex exceeds the TC count, the negative size makes
            // the array creation throw.
            board.timeBoardEnteredOven = (long)mainProfile.profileStartTime;
            var numberOfTcForSPC = mainProfile.numberOfProductTCs - startTCIndex;
            var statisticValueList = new float[numberOfTcForSPC][];
            var pwiList = new float[numberOfTcForSPC][];
            for (int tc = startTCIndex; tc < mainProfile.numberOfProductTCs; tc++) {
                List<float> statisticValueListOfTC = new List<float>();
                List<float> pwiListOfTC = new List<float>();
                // Entries are looked up by type and index rather than by position, so each row
                // follows display order whatever order the profile stores them in.
                var specList = mainProfile.processWindowSpecs.GetProcessSpecForTC(section, tc).processSpecEntrys;
                foreach (var simpleSpec in StatisticDisplayOrderForRPI) {
                    //Loop theo Spec của ProcessWindow
                    ProcessSpecEntryInterface spec = specList.FirstOrDefault(s => s.specType == (int)simpleSpec.SpecType && s.specTypeIndex == simpleSpec.SpecTypeIndex);
                    // Unchecked or missing specs add nothing, so a row's length equals that TC's
                    // number of checked specs in display order.
                    if (spec != null && (spec.checkedFlag == true)) {
                        // With the compensation flag set, the predicted values are taken and end
                        // up in the compensated board fields. Without it, the original values are
                        // taken and end up in the predicted board fields.
                        if (mainProfile.useCompensationFactorForBaseline == true) {
                            statisticValueListOfTC.Add(spec.predictedStatisticValue);
                            pwiListOfTC.Add(spec.predictedPWIValue);
                        } else {
                            statisticValueListOfTC.Add(spec.originalStatisticValue);
                            pwiListOfTC.Add(spec.originalPWIValue);
                        }
                    }
                }
                statisticValueList[tc - startTCIndex] = statisticValueListOfTC.ToArray();
                pwiList[tc - startTCIndex] = pwiListOfTC.ToArray();
            }
            if (mainProfile.useCompensationFactorForBaseline == true) {
                board.processSpecsCompensatedStatistics = statisticValueList;
                board.processSpecCompensatedPWIs = pwiList;
            } else {
                board.processSpecPredictedStatistics = statisticValueList;
                board.processSpecPredictedPWIs = pwiList;
            }
        }

        #region Display Valiation Activity

        /// <summary>
        /// The returned list is read back from specEntryList itself, the same JArray placed inside
        /// rootObj, so it carries whatever changes the convertor makes there. The names come from
        /// the specName and specShortEntryName JSON properties.
        /// </summary>
        public List<SimpleSpecWithName> GetAvailableSpecList(GARDANIXUnitConvertor gardanixUnitConvertor) {
            var specList = AvailableProcessWindowSpecList.ToList();
            var specEntryList = JArray.FromObject(specList);
            var jSection = new JArray();
            var jPW = new JArray();
            jSection.Add(jPW);
            var spec = new JObject();
            jPW.Add(spec);
            spec["numberOfSpecEntry"] = specList.Count;
            spec["processSpecEntrys"] = specEntryList;
            // jPW already has a parent at this point, so this second add puts a copy into the
            // section array, and the first element keeps the array that is read back.
            jSection.Add(jPW);
            var rootObj = new JObject();
            rootObj["processSpecTCForSections"] = jSection;
            rootObj["numberOfProductTCs"] = 1;
            rootObj["sameSpecForAllTCs"] = true;
            gardanixUnitConvertor.ConvertProcessWindowUnit(rootObj, true);

            return specEntryList.ToObject<List<SimpleSpecWithName>>();
        }

        #endregion
    }
    /// <summary>
    /// Class tạm để loop trên StatisticDisplayOrderForRPI và Available spec List
    /// </summary>
    public class SimpleSpec {
        /// <summary>
        /// The JSON property names match those of process-window spec entries, which is what lets
        /// JSON and these objects be matched up by specType and specTypeIndex.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("specType")]
        public eSpecType SpecType { get; set; }
        [Newtonsoft.Json.JsonProperty("specTypeIndex")]
        public int SpecTypeIndex { get; set; }
        [Newtonsoft.Json.JsonProperty("specName")]
        public string SpecName { get; set; }
        /// <summary>
        /// Index vị trí hiển thị trong cả 2 danh sách:
        /// ProcessSpecInVPMapping.StatisticDisplayOrderForRPI
        /// ProcessSpecInVPMapping.AvailableProcessWindowSpecList
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int IndexInList { get; set; }
        /// <summary>
        /// IndexInList starts at 0 and only holds a real position after Init; SpecName stays null
        /// until it is set elsewhere.
        /// </summary>
        public SimpleSpec(eSpecType specType, int specIndex) {
            SpecType = specType;
            SpecTypeIndex = specIndex;
            IndexInList = 0;
        }
    }
    public class SimpleSpecWithName : SimpleSpec {
        public SimpleSpecWithName(eSpecType specType, int specIndex) : base(specType, specIndex) {
        }
        /// <summary>
        /// Chi lay S2S tren RPI xuong de dua vao SPCChart
        /// </summary>
        [Newtonsoft.Json.JsonProperty("specShortEntryName")]
        public string SpecShortName { get; set; }
    }

    /// <summary>
    /// Thông số của 1 board 1 thob: Cung cấp các thuộc tính lấy từ list specForBoards và pwiForBoards
    /// IList only
    /// </summary>
    public class SpecInVPBoardManager {
        /// <summary>
        /// Parallel arrays read through a single cursor; entry i of both arrays belongs to the same
        /// spec.
        /// </summary>
        private float[] statisticValueList;
        private float[] pwiList;
        /// <summary>
        /// Thứ tự xuất
        /// </summary>
        private int currentIndex;

        /// <summary>
        /// Restarts the cursor, so each board's arrays are read from their first pair. Pop needs
        /// non-null arrays, so Setup must run with real arrays before Pop is called.
        /// </summary>
        public void Setup(float[] statistics, float[] pwis) {
            this.statisticValueList = statistics;
            this.pwiList = pwis;
            currentIndex = 0;
        }

        public void Reset() {
            Setup(null, null);
        }

        /// <summary>
        ///     : Trả về giá trị statistis pwi dạng pop từ các list
        /// </summary>
        public void Pop(out float statisticValue, out float pwi) {
            // The bounds check uses only pwiList's length, so both arrays are expected to be the
            // same length. When the cursor has run out, the cursor stays put and the -1000000
            // sentinel is returned.
            statisticValue = pwi = -1000000f;
            if (currentIndex >= 0 && currentIndex < pwiList.Length) {
                statisticValue = statisticValueList[currentIndex];
                pwi = pwiList[currentIndex];
                currentIndex++;
            }
        }
    }
}
