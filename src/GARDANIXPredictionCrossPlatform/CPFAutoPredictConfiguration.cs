namespace GARDANIXPredictionCrossPlatform
{
    /// <summary>What the navigator may change when it searches for the best setting of a profile.</summary>
    public class CPFAutoPredictConfiguration
    {
        /// <summary>Per zone, 1 when its setpoint may change.</summary>
        public int[] zonesAllowToChange { get; set; }
        public int algorithmToUse { get; set; }
        public bool allowConveyorSpeedToVary { get; set; }
        public float minimumConveyorSpeed { get; set; }
        public float maximumConveyorSpeed { get; set; }
        public bool allowSetpointsToVary { get; set; }
        /// <summary>The search stops once the predicted PWI is at most this.</summary>
        public float targetPWI { get; set; }
    }
}
