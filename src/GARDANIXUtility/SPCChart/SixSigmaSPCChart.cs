using System;
using System.Collections.Generic;
using System.Linq;

namespace GARDANIXUtility.SPCChart
{
    /// <summary>
    /// Shewhart X̄, R and S charts of one statistic: a subgroup is one board (or profile), its members are
    /// the TCs. The X̄ limits are X̄̄ ± A2·R̄ (X̄̄ ± A3·S̄ beyond the table's 25 TCs), the R limits D3·R̄ and
    /// D4·R̄, the S limits B3·S̄ and B4·S̄. With a single TC the X̄ chart is an individuals chart whose limits
    /// come from the mean moving range (X̄ ± 2.66·MR̄), and there is no R or S chart.
    /// </summary>
    public class SixSigmaSPCChart
    {
        /// <summary>d2 and d3 of the range of a subgroup of n = 2..25 (index n - 2).</summary>
        private static readonly double[] D2 = { 1.128, 1.693, 2.059, 2.326, 2.534, 2.704, 2.847, 2.970, 3.078, 3.173, 3.258, 3.336, 3.407, 3.472, 3.532, 3.588, 3.640, 3.689, 3.735, 3.778, 3.819, 3.858, 3.895, 3.931 };
        private static readonly double[] D3 = { 0.853, 0.888, 0.880, 0.864, 0.848, 0.833, 0.820, 0.808, 0.797, 0.787, 0.778, 0.770, 0.763, 0.756, 0.750, 0.744, 0.739, 0.734, 0.729, 0.724, 0.720, 0.716, 0.712, 0.708 };

        public XBarChartWithSpecControl XBarDatas { get; set; }
        public XBarChart RangeDatas { get; set; }
        public XBarChart SigmaDatas { get; set; }
        public bool IsChartable { get; set; }

        public SixSigmaSPCChart()
        {
            XBarDatas = new XBarChartWithSpecControl("XBar");
            RangeDatas = new XBarChart("Range");
            SigmaDatas = new XBarChart("Sigma");
        }

        /// <summary>
        /// The charts of tcs[tc].BoardList[board].Statistic. Chartable when every TC has the same boards and
        /// there are at least minimumBoards of them (at least one). bUseSTDEVP: the S of a board is the
        /// population standard deviation of its TCs, else the sample one.
        /// </summary>
        public void CalculateStatisticValues(List<RowForSPCChart> tcs, int minimumBoards, bool bUseSTDEVP)
        {
            XBarDatas.Datas = new List<float>();
            RangeDatas.Datas = new List<float>();
            SigmaDatas.Datas = new List<float>();
            int boards = tcs.Count > 0 ? tcs[0].BoardList.Count : 0;
            IsChartable = boards > 0 && boards >= minimumBoards && tcs.All(tc => tc.BoardList.Count == boards);
            if (!IsChartable)
            {
                return;
            }

            int n = tcs.Count;
            var subgroups = Enumerable.Range(0, boards).Select(board => tcs.Select(tc => (double)tc.BoardList[board].Statistic).ToList()).ToList();
            var means = subgroups.Select(s => s.Average()).ToList();
            double grandMean = means.Average();
            XBarDatas.Datas = means.Select(m => (float)m).ToList();
            XBarDatas.XBar = (float)grandMean;

            if (n == 1)
            {
                double movingRange = boards > 1 ? Enumerable.Range(1, boards - 1).Average(i => Math.Abs(means[i] - means[i - 1])) : 0;
                XBarDatas.UCL = (float)(grandMean + 3 / D2[0] * movingRange);
                XBarDatas.LCL = (float)(grandMean - 3 / D2[0] * movingRange);
                return;
            }

            var ranges = subgroups.Select(s => s.Max() - s.Min()).ToList();
            var sigmas = subgroups.Select(s => Math.Sqrt(s.Sum(v => (v - s.Average()) * (v - s.Average())) / (bUseSTDEVP ? n : n - 1))).ToList();
            double meanRange = ranges.Average();
            double meanSigma = sigmas.Average();

            double c4 = C4(n);
            double b = 3 * Math.Sqrt(1 - c4 * c4) / c4;
            SigmaDatas.Datas = sigmas.Select(s => (float)s).ToList();
            SigmaDatas.XBar = (float)meanSigma;
            SigmaDatas.UCL = (float)((1 + b) * meanSigma);
            SigmaDatas.LCL = (float)(Math.Max(0, 1 - b) * meanSigma);

            double xBarHalfWidth = 3 / (c4 * Math.Sqrt(n)) * meanSigma;
            if (n - 2 < D2.Length)
            {
                double d2 = D2[n - 2];
                double d = 3 * D3[n - 2] / d2;
                RangeDatas.Datas = ranges.Select(r => (float)r).ToList();
                RangeDatas.XBar = (float)meanRange;
                RangeDatas.UCL = (float)((1 + d) * meanRange);
                RangeDatas.LCL = (float)(Math.Max(0, 1 - d) * meanRange);
                xBarHalfWidth = 3 / (d2 * Math.Sqrt(n)) * meanRange;
            }
            XBarDatas.UCL = (float)(grandMean + xBarHalfWidth);
            XBarDatas.LCL = (float)(grandMean - xBarHalfWidth);
        }

        /// <summary>c4(n) = sqrt(2 / (n - 1)) · Γ(n / 2) / Γ((n - 1) / 2), the bias of the sample standard deviation.</summary>
        private static double C4(int n)
        {
            return Math.Sqrt(2.0 / (n - 1)) * HalfIntegerGamma(n) / HalfIntegerGamma(n - 1);
        }

        /// <summary>Γ(k / 2) for k ≥ 1.</summary>
        private static double HalfIntegerGamma(int k)
        {
            double gamma = k % 2 == 0 ? 1 : Math.Sqrt(Math.PI);
            for (double x = k % 2 == 0 ? 1 : 0.5; x < k / 2.0; x++)
            {
                gamma *= x;
            }
            return gamma;
        }
    }
}
