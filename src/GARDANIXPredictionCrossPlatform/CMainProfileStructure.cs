using System;
using System.Xml.Serialization;
using GARDANIXDataStructure;
using Newtonsoft.Json;

namespace GARDANIXPredictionCrossPlatform
{
    /// <summary>
    /// A thermal profile as data. Its XmlSerializer form is the profile XML that the uploader sends
    /// (see VTProfilesController.GetProfileXML) and the form in which profiles are stored.
    /// </summary>
    [Serializable]
    public class CMainProfileStructure : MainProfileInterface
    {
        public bool prophetEnabled { get; set; }
        public bool mvpEnable { get; set; }
        public bool mvpBaselineEnable { get; set; }
        public int vpCreationStatus { get; set; }
        public float highestPWI { get; set; }
        public float originalPWI { get; set; }
        public float predictedPWI { get; set; }
        public int atEndOfProfileUserSaidThatTCsWereNotProperlyAttached { get; set; }
        public int[] tcUsed { get; set; }
        public int[] tcValid { get; set; }
        public int numberOfZone { get; set; }
        public int numberOfProductTCs { get; set; }
        public int thermalProcessType { get; set; }

        [XmlIgnore]
        public ProcessWindowSpecInterface processWindowSpecs { get; set; }

        /// <summary>The process window in the profile XML (XmlSerializer cannot write an interface).</summary>
        [XmlElement("processWindowSpecs")]
        [JsonIgnore]
        public CPFProcessWindowSpec processWindowSpecsXML
        {
            get { return processWindowSpecs as CPFProcessWindowSpec; }
            set { processWindowSpecs = value; }
        }

        public string[] productTCLabels { get; set; }
        public string productName { get; set; }
        public string productNameXML { get; set; }
        public string profileName { get; set; }
        public string ovenName { get; set; }
        public string computerID { get; set; }
        public string profileDescription { get; set; }
        public long profileStartTime { get; set; }
        public int lastModified { get; set; }
        public bool useCompensationFactorForBaseline { get; set; }
        public bool useAlternateFormulaForCompensation { get; set; }
        public float originalConveyorSpeed { get; set; }
        public float predictedConveyorSpeed { get; set; }
        public float[] zoneSetpointsTop { get; set; }
        public float[] zoneSetpointsBottom { get; set; }
        public float[] predictedZoneSetpointsTop { get; set; }
        public float[] predictedZoneSetpointsBottom { get; set; }
        public int autoPredictAlgorithmToUse { get; set; }
        public bool autoPredictAllowConveyorSpeedToVary { get; set; }
        public float autoPredictMinimumConveyorSpeed { get; set; }
        public float autoPredictMaximumConveyorSpeed { get; set; }
        public bool autoPredictAllowSetpointsToVary { get; set; }
        public float autoPredictTargetPWI { get; set; }

        /// <summary>The oven recipe's setpoints: [0] top, [1] bottom.</summary>
        public float[][] zoneSetpoints { get; set; }
        /// <summary>The oven's zone lengths in inches, from the entrance; the setpoints are per zone.</summary>
        public float[] zoneLengths { get; set; }
        /// <summary>The time of each measured sample, in seconds from the oven entrance.</summary>
        public float[] productTimeStampOffset { get; set; }
        /// <summary>The measured temperature of each TC at each sample: [tc][sample].</summary>
        public float[][] productTemperature { get; set; }
        /// <summary>The temperatures predicted for the predicted conveyor speed and setpoints, on the same sample interval: [tc][sample].</summary>
        public float[][] predictedProductTemperature { get; set; }
        /// <summary>Per TC, the predicted statistic and PWI of each entry of its spec: [tc][entry].</summary>
        public float[][] processSpecPredictedStatistics { get; set; }
        public float[][] processSpecPredictedPWIs { get; set; }
    }
}
