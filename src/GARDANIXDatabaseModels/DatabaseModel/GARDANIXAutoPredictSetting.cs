namespace GARDANIXDatabaseModels.DatabaseModel
{
    /// <summary>The navigator's default auto-prediction setting, used when a profile is opened.</summary>
    public class GARDANIXAutoPredictSetting
    {
        public const int MAX_ZONES = 32;

        /// <summary>Per zone, 1 when auto-prediction may change its setpoint.</summary>
        public int[] NavAutoPredictAllowSetpointCheck { get; set; }
        public int NavAutoPredictAlgorithmToUse { get; set; }
        public bool NavAutoPredictAllowConveyorSpeedToVary { get; set; }
        /// <summary>The conveyor speed range of the search, in inches per minute (the standard unit).</summary>
        public float NavAutoPredictMinimumConveyorSpeed { get; set; }
        public float NavAutoPredictMaximumConveyorSpeed { get; set; }
        public bool NavAutoPredictAllowSetpointsToVary { get; set; }
        public float NavAutoPredictTargetPWI { get; set; }
        /// <summary>A virtual profile is only started from a profile whose PWI is at most this.</summary>
        public float MaxAllowablePWIToStartAVirtualProfile { get; set; }
        /// <summary>How PWIs are weighed against each other when predictions are compared.</summary>
        public float CompareWeightRatio { get; set; }

        public GARDANIXAutoPredictSetting()
        {
            NavAutoPredictAllowSetpointCheck = new int[MAX_ZONES];
            for (int i = 0; i < MAX_ZONES; i++)
            {
                NavAutoPredictAllowSetpointCheck[i] = 1;
            }
            NavAutoPredictAllowConveyorSpeedToVary = true;
            NavAutoPredictMinimumConveyorSpeed = 10;
            NavAutoPredictMaximumConveyorSpeed = 80;
            NavAutoPredictAllowSetpointsToVary = true;
            NavAutoPredictTargetPWI = 0;
            MaxAllowablePWIToStartAVirtualProfile = 100;
            CompareWeightRatio = 1;
        }
    }
}
