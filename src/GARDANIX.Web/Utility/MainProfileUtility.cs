using GARDANIXDataStructure;
using GARDANIXDataStructure.SPC;

namespace GARDANIX.Web.Utility
{
    /// <summary>The TCs of a profile that count, read the same way from a profile and from its SPC summary.</summary>
    public static class MainProfileUtility
    {
        /// <summary>thermalProcessType of a wave-soldering profile (0 is reflow).</summary>
        public const int WAVE_THERMAL_PROCESS = 1;

        /// <summary>A wave profile begins with the wave fixture's own TCs, which are not product TCs.</summary>
        public const int WAVE_FIXTURE_TCS = 3;

        public static bool IsWaveThermal(MainProfileInterface mainProfile)
        {
            return mainProfile.thermalProcessType == WAVE_THERMAL_PROCESS;
        }

        public static bool IsWaveThermal(ProfileSPCInfor profile)
        {
            return profile.ThermalProcessType == WAVE_THERMAL_PROCESS;
        }

        /// <summary>The first product TC.</summary>
        public static int GetRightStartTC(MainProfileInterface mainProfile)
        {
            return IsWaveThermal(mainProfile) ? WAVE_FIXTURE_TCS : 0;
        }

        public static int GetRightStartTC(ProfileSPCInfor profile)
        {
            return IsWaveThermal(profile) ? WAVE_FIXTURE_TCS : 0;
        }

        public static int GetRightStartTC(ProductionRunSPCInfor productionRun)
        {
            return productionRun.ThermalProcessType == WAVE_THERMAL_PROCESS ? WAVE_FIXTURE_TCS : 0;
        }

        /// <summary>The labels of the product TCs of a production run that are both valid and used.</summary>
        public static System.Collections.Generic.List<string> GetValidTCNames(ProductionRunSPCInfor productionRun)
        {
            var names = new System.Collections.Generic.List<string>();
            for (int tc = GetRightStartTC(productionRun); tc < productionRun.NumberOfProductTCs; tc++)
            {
                if (CountValid(tc, tc + 1, productionRun.TCValid, productionRun.TCUsed) == 1)
                {
                    names.Add(productionRun.TCLabels != null && tc < productionRun.TCLabels.Length ? productionRun.TCLabels[tc] : "TC" + (tc + 1));
                }
            }
            return names;
        }

        /// <summary>The product TCs that are both valid and used.</summary>
        public static int GetValidTCsCount(MainProfileInterface mainProfile)
        {
            return CountValid(GetRightStartTC(mainProfile), mainProfile.numberOfProductTCs, mainProfile.tcValid, mainProfile.tcUsed);
        }

        public static int GetValidTCsCount(ProfileSPCInfor profile)
        {
            return CountValid(GetRightStartTC(profile), profile.NumberOfProductTCs, profile.TCValid, profile.TCUsed);
        }

        private static int CountValid(int startTC, int numberOfTCs, int[] tcValid, int[] tcUsed)
        {
            int count = 0;
            for (int tc = startTC; tc < numberOfTCs; tc++)
            {
                if ((tcValid == null || tc >= tcValid.Length || tcValid[tc] != 0) && (tcUsed == null || tc >= tcUsed.Length || tcUsed[tc] != 0))
                {
                    count++;
                }
            }
            return count;
        }
    }
}
