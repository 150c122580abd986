/*
 * Checks SixSigmaSPCChart against limits worked by hand for three TCs measured on four boards.
 * Each board is one subgroup of three values, one from each TC row, so the chart points are
 * per-board means, ranges and sigmas, and the constants for a subgroup of three apply.
 */
using System.Collections.Generic;
using System.Linq;
using GARDANIXUtility.SPCChart;
using Xunit;

namespace GARDANIX.Web.Tests
{
    public class SPCChartTests
    {
        /// <summary>Three TCs on four boards; per board: means 240, 245, 239, 241, ranges 4, 2, 6, 4, sample sigmas 2, 1, 3, 2.</summary>
        private static List<RowForSPCChart> ThreeTCsOnFourBoards()
        {
            // Rows are TCs, columns are boards: board 0 reads 240, 242, 238, mean 240, range 4,
            // deviations 0, +2, −2, so sample sigma is sqrt(8 / 2) = 2.
            var values = new[] { new float[] { 240, 244, 236, 241 }, new float[] { 242, 246, 239, 243 }, new float[] { 238, 245, 242, 239 } };
            return values.Select((tc, i) =>
            {
                var row = new RowForSPCChart(i.ToString(), "TC" + (i + 1));
                row.BoardList.AddRange(tc.Select((v, board) => new BoardForSPCChart { BoardIndex = board, Statistic = v }));
                return row;
            }).ToList();
        }

        [Fact]
        public void XBarRangeAndSigmaChartsHaveTheHandCalculatedLimits()
        {
            var chart = new SixSigmaSPCChart();
            chart.CalculateStatisticValues(ThreeTCsOnFourBoards(), 3, false);

            Assert.True(chart.IsChartable);
            Assert.Equal(new float[] { 240, 245, 239, 241 }, chart.XBarDatas.Datas);
            // The grand mean is (240 + 245 + 239 + 241) / 4 = 241.25, and the limits are 241.25 ±
            // 1.023 × 4, about 245.34 and 237.16.
            Assert.Equal(241.25f, chart.XBarDatas.XBar);
            Assert.Equal(241.25 + 1.023 * 4, chart.XBarDatas.UCL, 2); // A2(3) = 1.023
            Assert.Equal(241.25 - 1.023 * 4, chart.XBarDatas.LCL, 2);

            Assert.Equal(new float[] { 4, 2, 6, 4 }, chart.RangeDatas.Datas);
            Assert.Equal(4f, chart.RangeDatas.XBar);
            // 2.574 × 4 = 10.296, and the lower limit is 0 because D3 for a subgroup of three is
            // 0.
            Assert.InRange(chart.RangeDatas.UCL, 10.29f, 10.30f); // D4(3) = 2.574
            Assert.Equal(0f, chart.RangeDatas.LCL);

            Assert.Equal(new float[] { 2, 1, 3, 2 }, chart.SigmaDatas.Datas);
            Assert.Equal(2f, chart.SigmaDatas.XBar);
            Assert.Equal(2 * 2.568, chart.SigmaDatas.UCL, 2); // B4(3) = 2.568
            Assert.Equal(0f, chart.SigmaDatas.LCL);
        }

        [Fact]
        public void PopulationSigmaAndTooFewBoards()
        {
            var chart = new SixSigmaSPCChart();
            // True selects population sigma, so board 0's squared deviations of 8 are divided by 3
            // instead of 2.
            chart.CalculateStatisticValues(ThreeTCsOnFourBoards(), 0, true);
            Assert.Equal(1.633f, chart.SigmaDatas.Datas[0], 3); // sqrt(8 / 3)

            // The same chart is reused; asking for 5 against four boards makes it not chartable
            // and leaves the earlier XBar points empty.
            chart.CalculateStatisticValues(ThreeTCsOnFourBoards(), 5, false);
            Assert.False(chart.IsChartable);
            Assert.Empty(chart.XBarDatas.Datas);
        }
    }
}
