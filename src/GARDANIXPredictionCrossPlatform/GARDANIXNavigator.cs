using System.Linq;

namespace GARDANIXPredictionCrossPlatform
{
    /// <summary>The virtual profile of one board: the profile predicted for the oven as that board met it.</summary>
    public class GARDANIXNavigator
    {
        /// <summary>
        /// Predicts the profile at the board's conveyor speed, with the recorded zone setpoints moved by the change the
        /// KIC probe measured in each zone (the mean of the zone's new readings less the mean of those taken when the
        /// profile was made; weighted by kpWeightage when useWeightedKP), and writes the predicted statistics and PWIs
        /// into the board's tables. compareWeightRatio weighs PWIs against each other in an optimisation, which a
        /// virtual profile does not run. Returns the prediction's error code (CPFProfileCalculator).
        /// </summary>
        public int CalculateVP(CMainProfileStructure px, float[][] originalKICprobeTemperatures, float[][] newKICprobeTemperatures, float newConveyorSpeed,
            float[][] processSpecPredictedStatistics, float[][] processSpecPredictedPWIs, bool useWeightedKP, float kpWeightage, float compareWeightRatio)
        {
            px.predictedConveyorSpeed = newConveyorSpeed > 0 ? newConveyorSpeed : px.originalConveyorSpeed;
            px.predictedZoneSetpointsTop = Shift(px.zoneSetpointsTop, originalKICprobeTemperatures, newKICprobeTemperatures, useWeightedKP ? kpWeightage : 1);
            px.predictedZoneSetpointsBottom = Shift(px.zoneSetpointsBottom, originalKICprobeTemperatures, newKICprobeTemperatures, useWeightedKP ? kpWeightage : 1);
            int error = CPFProfileCalculator.Calculate(px);
            if (error == CPFProfileCalculator.PREDICTION_OK)
            {
                CopyInto(px.processSpecPredictedStatistics, processSpecPredictedStatistics);
                CopyInto(px.processSpecPredictedPWIs, processSpecPredictedPWIs);
            }
            return error;
        }

        private static float[] Shift(float[] setpoints, float[][] original, float[][] now, float weight)
        {
            if (setpoints == null)
            {
                return null;
            }
            var shifted = (float[])setpoints.Clone();
            for (int zone = 0; zone < shifted.Length && original != null && now != null && zone < original.Length && zone < now.Length; zone++)
            {
                if (original[zone] != null && now[zone] != null && original[zone].Length > 0 && now[zone].Length > 0)
                {
                    shifted[zone] += weight * (now[zone].Average() - original[zone].Average());
                }
            }
            return shifted;
        }

        private static void CopyInto(float[][] source, float[][] target)
        {
            for (int tc = 0; source != null && target != null && tc < source.Length && tc < target.Length; tc++)
            {
                for (int i = 0; source[tc] != null && target[tc] != null && i < source[tc].Length && i < target[tc].Length; i++)
                {
                    target[tc][i] = source[tc][i];
                }
            }
        }
    }
}
