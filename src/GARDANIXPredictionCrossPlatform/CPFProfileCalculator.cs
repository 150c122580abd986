using System;
using System.Collections.Generic;
using System.Linq;
using GARDANIXDataBusiness.Common;
using GARDANIXDataStructure;

namespace GARDANIXPredictionCrossPlatform
{
    /// <summary>
    /// The statistics, PWI and prediction of a profile.
    /// Model: each TC heats towards the air temperature of the zone it is in (the zone's setpoint, the mean of
    /// top and bottom when both are given; outside the oven the TC's first measured temperature), as
    /// T(t + dt) = Tair + (T(t) - Tair)·e^(-dt/τ), with one time constant τ per TC fitted (least squares) on its
    /// measured curve at the recorded conveyor speed and setpoints. A prediction runs the same model over the
    /// same distance for another conveyor speed and other setpoints.
    /// PWI of a statistic: its distance from the middle of its spec as a percentage of half the spec's range;
    /// the PWI of a profile is the largest absolute PWI of the checked specs of its used, valid TCs.
    /// </summary>
    public static class CPFProfileCalculator
    {
        public const int PREDICTION_OK = 0;
        public const int AT_LEAST_ONE_TC_WAS_OVER_RANGE = 7;
        public const int MISSING_PROFILE_DATA = 9;

        /// <summary>The most steps the search takes.</summary>
        private const int MAX_MOVES = 500;

        /// <summary>The PWI of a profile none of whose specs can be scored.</summary>
        public const float NO_PWI = -1;

        /// <summary>
        /// Scores the measured curves (original values) and predicts the curves for the predicted conveyor
        /// speed and setpoints (taken from the recorded ones when unset), then scores those (predicted values).
        /// </summary>
        public static int Calculate(CMainProfileStructure px)
        {
            double[] decays;
            int error = Prepare(px, out decays);
            if (error != PREDICTION_OK)
            {
                return error;
            }
            Apply(px, decays, px.predictedConveyorSpeed, px.predictedZoneSetpointsTop, px.predictedZoneSetpointsBottom);
            return PREDICTION_OK;
        }

        /// <summary>
        /// Searches, from the current predicted setting, for the conveyor speed and setpoints the configuration
        /// allows that give the lowest predicted PWI (steepest descent with shrinking steps, stopping at the
        /// target PWI), and keeps it as the predicted setting.
        /// </summary>
        public static int Optimize(CMainProfileStructure px, CPFAutoPredictConfiguration config)
        {
            double[] decays;
            int error = Prepare(px, out decays);
            if (error != PREDICTION_OK)
            {
                return error;
            }
            float speed = px.predictedConveyorSpeed;
            float[] top = (float[])px.predictedZoneSetpointsTop.Clone();
            float[] bottom = px.predictedZoneSetpointsBottom == null ? null : (float[])px.predictedZoneSetpointsBottom.Clone();
            bool speedMayVary = config.allowConveyorSpeedToVary && config.maximumConveyorSpeed > config.minimumConveyorSpeed;
            if (speedMayVary)
            {
                speed = Math.Min(Math.Max(speed, config.minimumConveyorSpeed), config.maximumConveyorSpeed);
            }
            var zones = Enumerable.Range(0, top.Length)
                .Where(z => config.allowSetpointsToVary && config.zonesAllowToChange != null && z < config.zonesAllowToChange.Length && config.zonesAllowToChange[z] != 0).ToList();

            float best = Score(px, decays, speed, top, bottom);
            float speedStep = 4, setpointStep = 16;
            for (int move = 0; move < MAX_MOVES && best > config.targetPWI && setpointStep >= 0.5f; move++)
            {
                float moveBest = best, moveSpeed = speed;
                int moveZone = -1;
                float moveDelta = 0;
                foreach (var delta in new[] { speedStep, -speedStep })
                {
                    float newSpeed = speed + delta;
                    if (speedMayVary && newSpeed >= config.minimumConveyorSpeed && newSpeed <= config.maximumConveyorSpeed)
                    {
                        float pwi = Score(px, decays, newSpeed, top, bottom);
                        if (pwi < moveBest)
                        {
                            moveBest = pwi; moveSpeed = newSpeed; moveZone = -1;
                        }
                    }
                }
                foreach (int zone in zones)
                {
                    foreach (var delta in new[] { setpointStep, -setpointStep })
                    {
                        if (top[zone] + delta <= 0)
                        {
                            continue;
                        }
                        Shift(top, bottom, zone, delta);
                        float pwi = Score(px, decays, speed, top, bottom);
                        Shift(top, bottom, zone, -delta);
                        if (pwi < moveBest)
                        {
                            moveBest = pwi; moveSpeed = speed; moveZone = zone; moveDelta = delta;
                        }
                    }
                }
                if (moveBest < best)
                {
                    best = moveBest;
                    speed = moveSpeed;
                    if (moveZone >= 0)
                    {
                        Shift(top, bottom, moveZone, moveDelta);
                    }
                }
                else
                {
                    speedStep /= 2;
                    setpointStep /= 2;
                }
            }
            Apply(px, decays, speed, top, bottom);
            return PREDICTION_OK;
        }

        private static void Shift(float[] top, float[] bottom, int zone, float delta)
        {
            top[zone] += delta;
            if (bottom != null && zone < bottom.Length)
            {
                bottom[zone] += delta;
            }
        }

        /// <summary>
        /// Checks the data, fills the predicted setting from the recorded one where unset, fits each TC and scores
        /// the measured curves. A used, valid TC whose curve does not follow its zones (no time constant fits) is
        /// AT_LEAST_ONE_TC_WAS_OVER_RANGE.
        /// </summary>
        private static int Prepare(CMainProfileStructure px, out double[] decays)
        {
            decays = null;
            var t = px.productTimeStampOffset;
            if (px.productTemperature == null || px.productTemperature.Length == 0 || t == null || t.Length < 2 || px.zoneSetpointsTop == null
                || px.zoneLengths == null || px.zoneLengths.Length < px.zoneSetpointsTop.Length || px.originalConveyorSpeed <= 0
                || px.productTemperature.Any(tc => tc == null || tc.Length != t.Length))
            {
                return MISSING_PROFILE_DATA;
            }
            if (px.predictedConveyorSpeed <= 0)
            {
                px.predictedConveyorSpeed = px.originalConveyorSpeed;
            }
            if (px.predictedZoneSetpointsTop == null || px.predictedZoneSetpointsTop.Length != px.zoneSetpointsTop.Length)
            {
                px.predictedZoneSetpointsTop = (float[])px.zoneSetpointsTop.Clone();
                px.predictedZoneSetpointsBottom = px.zoneSetpointsBottom == null ? null : (float[])px.zoneSetpointsBottom.Clone();
            }

            double dt = SampleInterval(px);
            decays = new double[px.productTemperature.Length];
            for (int tc = 0; tc < decays.Length; tc++)
            {
                var temperatures = px.productTemperature[tc];
                double sumAD = 0, sumAA = 0;
                for (int i = 0; i + 1 < temperatures.Length; i++)
                {
                    double air = Air(px, px.originalConveyorSpeed * (t[i] - t[0]) / 60, px.zoneSetpointsTop, px.zoneSetpointsBottom, temperatures[0]) - temperatures[i];
                    sumAD += air * (temperatures[i + 1] - temperatures[i]);
                    sumAA += air * air;
                }
                double k = sumAA > 0 ? sumAD / sumAA : 0;
                if (!(k > 0 && k < 1))
                {
                    if (TCCounts(px, tc))
                    {
                        return AT_LEAST_ONE_TC_WAS_OVER_RANGE;
                    }
                    k = 0; // a TC that is not used or not valid: kept at its first temperature
                }
                decays[tc] = 1 - k;
            }

            var original = Statistics(px, px.productTemperature, dt);
            px.originalPWI = ProfilePWI(px, original, (entry, statistic, pwi) => { entry.originalStatisticValue = statistic; entry.originalPWIValue = pwi; });
            return PREDICTION_OK;
        }

        private static double SampleInterval(CMainProfileStructure px)
        {
            var t = px.productTimeStampOffset;
            return (t[t.Length - 1] - t[0]) / (double)(t.Length - 1);
        }

        /// <summary>Predicts and scores the curves of a setting and keeps them as the profile's prediction.</summary>
        private static void Apply(CMainProfileStructure px, double[] decays, float speed, float[] top, float[] bottom)
        {
            px.predictedConveyorSpeed = speed;
            px.predictedZoneSetpointsTop = top;
            px.predictedZoneSetpointsBottom = bottom;
            px.predictedProductTemperature = Predict(px, decays, speed, top, bottom);
            var predicted = Statistics(px, px.predictedProductTemperature, SampleInterval(px));
            px.processSpecPredictedStatistics = predicted.Select(tc => tc == null ? null : tc.Select(s => s.Statistic).ToArray()).ToArray();
            px.processSpecPredictedPWIs = predicted.Select(tc => tc == null ? null : tc.Select(s => s.PWI).ToArray()).ToArray();
            px.predictedPWI = ProfilePWI(px, predicted, (entry, statistic, pwi) => { entry.predictedStatisticValue = statistic; entry.predictedPWIValue = pwi; });
        }

        private static float Score(CMainProfileStructure px, double[] decays, float speed, float[] top, float[] bottom)
        {
            return ProfilePWI(px, Statistics(px, Predict(px, decays, speed, top, bottom), SampleInterval(px)), null);
        }

        private static float[][] Predict(CMainProfileStructure px, double[] decays, float speed, float[] top, float[] bottom)
        {
            var t = px.productTimeStampOffset;
            double dt = SampleInterval(px);
            double distance = px.originalConveyorSpeed * (t[t.Length - 1] - t[0]) / 60;
            int samples = (int)Math.Round(distance / (speed * dt / 60)) + 1;
            var curves = new float[decays.Length][];
            for (int tc = 0; tc < decays.Length; tc++)
            {
                float ambient = px.productTemperature[tc][0];
                var curve = new float[samples];
                curve[0] = ambient;
                for (int i = 0; i + 1 < samples; i++)
                {
                    double air = Air(px, speed * i * dt / 60, top, bottom, ambient);
                    curve[i + 1] = (float)(air + (curve[i] - air) * decays[tc]);
                }
                curves[tc] = curve;
            }
            return curves;
        }

        /// <summary>The air temperature at a distance (inches) from the oven entrance.</summary>
        private static double Air(CMainProfileStructure px, double position, float[] top, float[] bottom, float ambient)
        {
            double zoneStart = 0;
            for (int zone = 0; zone < top.Length; zone++)
            {
                double zoneEnd = zoneStart + px.zoneLengths[zone];
                if (position >= zoneStart && position < zoneEnd)
                {
                    return bottom != null && zone < bottom.Length ? (top[zone] + bottom[zone]) / 2.0 : top[zone];
                }
                zoneStart = zoneEnd;
            }
            return ambient;
        }

        private struct Scored
        {
            public float Statistic;
            public float PWI;
            public bool HasPWI;
        }

        /// <summary>Per TC, the statistic and PWI of each entry of its spec (null for a TC without spec).</summary>
        private static Scored[][] Statistics(CMainProfileStructure px, float[][] curves, double dt)
        {
            var result = new Scored[curves.Length][];
            for (int tc = 0; tc < curves.Length; tc++)
            {
                var spec = SpecOfTC(px, tc);
                if (spec == null)
                {
                    continue;
                }
                result[tc] = spec.processSpecEntrys.Select(entry => Score(entry, curves[tc], dt)).ToArray();
            }
            return result;
        }

        private static ProcessSpecForTCInterface SpecOfTC(CMainProfileStructure px, int tc)
        {
            var window = px.processWindowSpecs;
            if (window == null || window.processSpecTCForSections.Count == 0 || window.processSpecTCForSections[0].Count == 0)
            {
                return null;
            }
            var tcs = window.processSpecTCForSections[0];
            return tcs[Math.Min(tc, tcs.Count - 1)];
        }

        private static bool TCCounts(CMainProfileStructure px, int tc)
        {
            return (px.tcUsed == null || tc >= px.tcUsed.Length || px.tcUsed[tc] != 0) && (px.tcValid == null || tc >= px.tcValid.Length || px.tcValid[tc] != 0);
        }

        /// <summary>The profile's PWI; write (when given) gets each checked entry's values from the worst counted TC it scores.</summary>
        private static float ProfilePWI(CMainProfileStructure px, Scored[][] scored, Action<ProcessSpecEntryInterface, float, float> write)
        {
            float worst = NO_PWI;
            var worstOfEntry = new Dictionary<ProcessSpecEntryInterface, Scored>();
            for (int tc = 0; tc < scored.Length; tc++)
            {
                if (scored[tc] == null || !TCCounts(px, tc))
                {
                    continue;
                }
                var entries = SpecOfTC(px, tc).processSpecEntrys;
                for (int e = 0; e < entries.Count; e++)
                {
                    Scored previous;
                    if (!entries[e].checkedFlag || !scored[tc][e].HasPWI)
                    {
                        continue;
                    }
                    if (!worstOfEntry.TryGetValue(entries[e], out previous) || Math.Abs(scored[tc][e].PWI) > Math.Abs(previous.PWI))
                    {
                        worstOfEntry[entries[e]] = scored[tc][e];
                    }
                    worst = Math.Max(worst, Math.Abs(scored[tc][e].PWI));
                }
            }
            if (write != null)
            {
                foreach (var pair in worstOfEntry)
                {
                    write(pair.Key, pair.Value.Statistic, pair.Value.PWI);
                }
            }
            return worst;
        }

        private static Scored Score(ProcessSpecEntryInterface entry, float[] curve, double dt)
        {
            var scored = new Scored();
            float? statistic = Statistic((eSpecType)entry.specType, entry, curve, dt);
            float? low = Limit(entry, "ProcessSpecInputLowLimits", "ProcessSpecInputLowValid");
            float? high = Limit(entry, "ProcessSpecInputHighLimits", "ProcessSpecInputHighValid");
            if (statistic.HasValue)
            {
                scored.Statistic = statistic.Value;
                if (low.HasValue && high.HasValue && high.Value > low.Value)
                {
                    scored.PWI = (statistic.Value - (low.Value + high.Value) / 2) / ((high.Value - low.Value) / 2) * 100;
                    scored.HasPWI = true;
                }
            }
            return scored;
        }

        private static float? Info(ProcessSpecEntryInterface entry, string key)
        {
            foreach (var pair in entry.statisticInformationTable)
            {
                if (pair.Key == key)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        /// <summary>A limit of the spec, unless its Valid flag says it is not set.</summary>
        private static float? Limit(ProcessSpecEntryInterface entry, string limitKey, string validKey)
        {
            float? valid = Info(entry, validKey);
            return valid.HasValue && valid.Value != 1 ? null : Info(entry, limitKey);
        }

        /// <summary>The statistic of a curve sampled every dt seconds; null for a spec type this model does not measure.</summary>
        private static float? Statistic(eSpecType specType, ProcessSpecEntryInterface entry, float[] curve, double dt)
        {
            float temperature1 = Info(entry, "ProcessSpecKeyTemperature1") ?? 0;
            float temperature2 = Info(entry, "ProcessSpecKeyTemperature2") ?? 0;
            switch (specType)
            {
                case eSpecType.ePeakTemperature:
                case eSpecType.eMaxTemperature:
                case eSpecType.MaximumPeakTemperature:
                    return curve.Max();
                case eSpecType.eTotalTimeAbove1PlusFallingTime23:
                case eSpecType.TimeAbove:
                    return (float)(curve.Count(v => v > temperature1) * dt);
                case eSpecType.eSoakTime:
                case eSpecType.ePreheatTime:
                case eSpecType.eTimeTemperature1AndTemperature2:
                case eSpecType.eTimeBetweenTemperature1AndTemperature2:
                    float low = Math.Min(temperature1, temperature2), high = Math.Max(temperature1, temperature2);
                    return (float)(curve.Count(v => v >= low && v <= high) * dt);
                case eSpecType.eMaxRisingSlope:
                case eSpecType.MaximumHeatingRate:
                case eSpecType.eMaxFallingSlope:
                case eSpecType.MinimumCoolingRate:
                    float milliseconds = Info(entry, "MillisecondsMaximumSlopeIsCalculatedOver") ?? 0;
                    int span = Math.Max(1, (int)Math.Round(milliseconds / 1000 / dt));
                    var slopes = Enumerable.Range(0, Math.Max(0, curve.Length - span)).Select(i => (float)((curve[i + span] - curve[i]) / (span * dt))).ToList();
                    if (slopes.Count == 0)
                    {
                        return null;
                    }
                    return specType == eSpecType.eMaxRisingSlope || specType == eSpecType.MaximumHeatingRate ? slopes.Max() : slopes.Min();
                default:
                    return null;
            }
        }
    }
}
