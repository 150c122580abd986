/*
 * Converts the unit-bearing numbers of a profile JSON object in place between standard units
 * (Celsius, inches, inches per minute, seconds) and the user's selected units. It also writes
 * localized display names, tooltips and unit text into each counted process spec entry. Text
 * tables are read once per language from App_Data/DataFile/ProcessSpecName-<language>.txt and
 * cached in a static map that all instances share. ConvertProfileUnit converts spec statistics
 * first, then builds names from those converted values, then converts recipe setpoints, conveyor
 * speeds and product temperatures. Set the unit fields, usually through GetUnitSetting, before
 * converting; IsConvertFrom picks the direction.
 */
using GARDANIXDataBusiness.Common;
using GARDANIXUtility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;
using GARDANIX.Web.Utility;
using Newtonsoft.Json.Linq;

namespace GARDANIX.Web.Models.Taltatia
{
    /// <summary>
    /// Each instance is bound to one language's text tables at construction and holds its own unit
    /// choices and direction flag. The conversion methods all read those instance fields at call
    /// time, so changing a unit property between calls changes the results of later calls only.
    /// </summary>
    public class GARDANIXUnitConvertor: IDisposable
    {
        private const int GARDANIX_DATA_NOT_READY = 5;

        /// <summary>
        /// Fallback language, used both when the constructor gets a null or empty language and when
        /// no text file exists for the requested language.
        /// </summary>
        private static readonly string DEFAULT_LANGUAGE = "en-US";
        /// <summary>
        /// Static cache keyed by the requested language string, not by the file actually loaded. A
        /// language without its own file is cached under its own key, holding the en-US tables, so
        /// the file system is checked only on the first instance for that key. Entries live for the
        /// life of the process and are shared by every instance.
        /// </summary>
        private static Dictionary<string, MyLanguageDictionary> SpecNameLanguageDictionary = new Dictionary<string, MyLanguageDictionary>();
        /// <summary>
        /// Shape of one language file. Json.NET's ToObject fills these public fields from the JSON
        /// object's top-level properties of the same names. A property absent from the file leaves
        /// its field null, and any later lookup through that field throws NullReferenceException.
        /// </summary>
        private class MyLanguageDictionary{
            /// <summary>
            /// SPEC_FULL_NAME, SPEC_NAME and SPEC_SHORT_NAME hold composite format strings keyed as
            /// "&lt;eSpecType member name&gt;_index&lt;n&gt;". SPEC_ATOM_NAME holds name fragments
            /// keyed by the English constants declared further down.
            /// </summary>
            public Dictionary<string, string> SPEC_FULL_NAME_DICTIONARY;
            public Dictionary<string, string> SPEC_NAME_DICTIONARY;
            public Dictionary<string, string> SPEC_SHORT_NAME_DICTIONARY;
            public Dictionary<string, string> SPEC_ATOM_NAME_DICTIONARY;
            /// <summary>
            /// Keyed by the unit strings in UNIT_DEGREE, UNIT_DISTANCE and the UNIT_TYPE_* fields;
            /// values are the unit text shown to the user.
            /// </summary>
            public Dictionary<string, string> UNIT_TEXT_DICTIONARY;
            public Dictionary<string, string> SPEC_REDUCE_NAME_DICTIONARY;
            /// <summary>
            /// MEASUREMENT_TYPE is keyed by the MeasurementTypeText entries. EXTRA_TEXT is keyed by
            /// the Tooltip and DecimalSeparator constants.
            /// </summary>
            public Dictionary<string, string> MEASUREMENT_TYPE_DICTIONARY;
            public Dictionary<string, string> EXTRA_TEXT_DICTIONARY;
        } 

        /// <summary>
        /// True (the value Initialization sets) selects the From* methods, which turn standard
        /// values into the selected units. False selects the To* methods, which turn entered values
        /// back into standard units. For time, true turns seconds into minutes.
        /// </summary>
        public bool IsConvertFrom { get; set; }
        /// <summary>
        /// Switches several naming branches in CreateSpecEntryNameWithUnit to alternate atom names
        /// and template indexes. Initialization resets it to false.
        /// </summary>
        public bool IsUseChangeSpecsName { get; set; }
        /// <summary>
        /// Only read during construction; assigning a new value afterwards does not reload the text
        /// tables already copied into the instance.
        /// </summary>
        public string Language{ get ; set; }

        public GARDANIXUnitConvertor(){
            Language = DEFAULT_LANGUAGE;
            Initialization(Language);
        }

        /// <summary>
        /// A null or empty language is replaced by en-US before the tables are loaded, so Language
        /// is never left empty by this constructor.
        /// </summary>
        public GARDANIXUnitConvertor(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                language = DEFAULT_LANGUAGE;
            }
            Language = language;
            Initialization(Language);
        }

        /// <summary>
        /// Resets conveyor speed to inches per minute, temperature to Celsius, IsConvertFrom to
        /// true and IsUseChangeSpecsName to false. weightUnit and distanceUnit keep their default
        /// values until GetUnitSetting runs. It then loads or reuses the language tables and copies
        /// references to them into the instance fields.
        /// </summary>
        private void Initialization(string language)
        {
            conveyorSpeedUnit = ConveyorSpeedUnits.SPEED_INCHES_PER_MINUTE;
            temperatureUnit = TemperatureUnits.TEMPERATURE_CELSIUS;
            IsConvertFrom = true;
            IsUseChangeSpecsName = false;
            
            MyLanguageDictionary specLanguageDictionary = null;
            if (!SpecNameLanguageDictionary.ContainsKey(language))
            {
                // For example, language "fr-FR" looks for ProcessSpecName-fr-FR.txt under the
                // application base directory. If neither this file nor the en-US file exists,
                // File.ReadAllText throws FileNotFoundException out of the constructor; a
                // malformed file makes JObject.Parse throw the same way.
                string specFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "DataFile", "ProcessSpecName-" + language + ".txt");
                if (!File.Exists(specFile))
                {
                    specFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "DataFile", "ProcessSpecName-" + DEFAULT_LANGUAGE + ".txt");
                }
                specLanguageDictionary = JObject.Parse(File.ReadAllText(specFile)).ToObject<MyLanguageDictionary>();
                // Removing any existing entry first means the following Add cannot throw a
                // duplicate-key ArgumentException.
                if (SpecNameLanguageDictionary.ContainsKey(language))
                {
                    SpecNameLanguageDictionary.Remove(language);
                }
                SpecNameLanguageDictionary.Add(language, specLanguageDictionary);
            }
            // The instance fields below reference the cached dictionary objects themselves, so
            // changing a dictionary through one instance would change it for every instance of
            // that language.
            specLanguageDictionary = SpecNameLanguageDictionary[language];
            SPEC_FULL_NAME_DICTIONARY = specLanguageDictionary.SPEC_FULL_NAME_DICTIONARY;
            SPEC_NAME_DICTIONARY = specLanguageDictionary.SPEC_NAME_DICTIONARY;
            SPEC_SHORT_NAME_DICTIONARY = specLanguageDictionary.SPEC_SHORT_NAME_DICTIONARY;
            SPEC_ATOM_NAME_DICTIONARY = specLanguageDictionary.SPEC_ATOM_NAME_DICTIONARY;
            UNIT_TEXT_DICTIONARY = specLanguageDictionary.UNIT_TEXT_DICTIONARY;
            SPEC_REDUCE_NAME_DICTIONARY = specLanguageDictionary.SPEC_REDUCE_NAME_DICTIONARY;
            MEASUREMENT_TYPE_DICTIONARY = specLanguageDictionary.MEASUREMENT_TYPE_DICTIONARY;
            EXTRA_TEXT_DICTIONARY = specLanguageDictionary.EXTRA_TEXT_DICTIONARY;
        }

        /// <summary>
        /// Indexed by the integer value of temperatureUnit, so the TemperatureUnits numeric values
        /// must match this order. A value outside 0..1 throws IndexOutOfRangeException. The entries
        /// are lookup keys into UNIT_TEXT_DICTIONARY, not display text.
        /// </summary>
        private static readonly string[] UNIT_DEGREE = { "°C", "°F" };
        /// <summary>
        /// Indexed by the integer value of distanceUnit in the same way; a value outside 0..2
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] UNIT_DISTANCE = { "Inches", "cm", "mm" };

        private static readonly string UNIT_TYPE_SHORT_SECONDS = "ShortSeconds";
        private static readonly string UNIT_TYPE_SECONDS = "Seconds";
        private static readonly string UNIT_TYPE_MINUTES = "Minutes";
        /// <summary>
        /// Entries 0 and 1 follow the temperature unit and serve as the statistic unit for rate
        /// specs. Entry 2, selected through UNIT_DEG_PER_SEC_INDEX, is the unit-neutral text used
        /// for the PWI unit whatever the temperature unit.
        /// </summary>
        private static readonly string[] UNIT_TYPE_DEG_PER_SECONDS = { "Degree Celsius/Seconds", "Degree Fahrenheit/Seconds" , "Degree/Seconds"};
        private static readonly string[] UNIT_TYPE_DEG = { "Degree Celsius", "Degree Fahrenheit" };
        /// <summary>
        /// Used only to build the area-under-curve unit text, which joins one of these with the
        /// seconds text using "*".
        /// </summary>
        private static readonly string[] UNIT_TYPE_DEG_SHORT = { "Short Celsius", "Short Fahrenheit" };
        private Dictionary<string, string> UNIT_TEXT_DICTIONARY = null;
        private static readonly int UNIT_DEG_PER_SEC_INDEX = 2;

        private ConveyorSpeedUnits conveyorSpeedUnit;
        private TemperatureUnits temperatureUnit;
        private WeightUnits weightUnit;
        private DistanceUnits distanceUnit;


        /// <summary>
        /// Passed as profileType to CreateSpecEntryNameWithUnit. RPI_PROFILE is chosen when the
        /// profile's prophetEnabled flag is true and PS_PROFILE otherwise; the choice changes value
        /// formatting and template indexes for several spec types.
        /// </summary>
        private const int RPI_PROFILE = 0;
        private const int PS_PROFILE = 1;

        /// <summary>
        /// This constant and the ones after it are keys into SPEC_ATOM_NAME_DICTIONARY. Each is
        /// matched literally, so text such as X_CELCIUS or X_INCH inside a key is part of the key
        /// and is never replaced by a number here.
        /// </summary>
        private const string Maximum_Slope_Between_Temperatures = "Maximum Slope Between Temperatures";

        /// <summary>
        /// The slope spec builds its key at run time as "Slope N", with " PS" appended for PS
        /// profiles, where N is specTypeIndex + 1. For indexes 0 to 7 the built key equals one of
        /// the numbered constants below; any other index gives a key that is missing unless the
        /// language file defines it.
        /// </summary>
        private const string Slope = "Slope";
        private const string Slope_1 = "Slope 1";
        private const string Slope_2 = "Slope 2";
        private const string Slope_3 = "Slope 3";
        private const string Slope_4 = "Slope 4";
        private const string Slope_5 = "Slope 5";
        private const string Slope_6 = "Slope 6";
        private const string Slope_7 = "Slope 7";
        private const string Slope_8 = "Slope 8";
       

        private const string Slope_1PS = "Slope 1 PS";
        private const string Slope_2PS = "Slope 2 PS";
        private const string Slope_3PS = "Slope 3 PS";
        private const string Slope_4PS = "Slope 4 PS";
        private const string Slope_5PS = "Slope 5 PS";
        private const string Slope_6PS = "Slope 6 PS";
        private const string Slope_7PS = "Slope 7 PS";
        private const string Slope_8PS = "Slope 8 PS";

        private const string Maximum_Rising_Slope = "Maximum Rising Slope (Ramp Rate)";
        private const string Maximum_Falling_Slope = "Maximum Falling Slope (Cooling Rate)";

        private const string Ramp_up_rate_liquidous_to_peak= "Ramp-up rate - liquidous to peak";
        private const string Ramp_down_rate_peak_to_liquidous = "Ramp-down rate - peak to liquidous";
       
        /// <summary>
        /// "Preheat N" keys are built the same way from specTypeIndex + 1 when IsUseChangeSpecsName
        /// is true; otherwise the plain Preheat key is used.
        /// </summary>
        private const string Preheat = "Preheat";
        private const string Preheat_1 = "Preheat 1";
        private const string Preheat_2 = "Preheat 2";
        private const string Preheat_3 = "Preheat 3";
        private const string Preheat_4 = "Preheat 4";

        private const string Soak_1 = "Soak 1";
        private const string Soak_2 = "Soak 2";
        private const string Soak_3 = "Soak 3";
        private const string Soak_4 = "Soak 4";

        private const string Reflow_Time = "Reflow Time";
        private const string Tot_Time = "Tot Time";
        private const string Total_Time_Above = "Total Time Above";
        private const string Soak_Time = "Soak Time";
        private const string Peak_Temperature = "Peak Temperature";
        private const string Peak_Temperature_SW = "Peak Temperature SW";
        private const string Maximum_exit_temperature = "Maximum exit temperature";
        private const string Cooling_Time = "Cooling Time";

        private const string All_Reflow_Time = "All Reflow Time";
        private const string Time_within_X_CELCIUS_of_peak = "Time within X_CELCIUS of peak";
        private const string Time_within = "Time within";

        private const string Ramp_Up_Rate ="Ramp-up (X_CELCIUS-peak)";
        private const string Ramp_Down_Rate = "Ramp-down (peak-X_CELCIUS)";
        private const string Time_X_CELCIUS_to_peak = "Time X_CELCIUS to peak";
        private const string Time_X_CELCIUS_to_peak_SW = "Time X_CELCIUS to peak SW";
        private const string Time_to_peak = "Time to peak";

        private const string Total_Time_Between_1 = "Total Time Between 1";
        private const string Total_Time_Between_2 = "Total Time Between 2";
        private const string Total_Time_Between_SW = "Total Time Between SW";
        private const string Total_Time_Between_PS = "Total_Time_Between_PS";

        private const string Time_Within_X_CELCIUS = "Time Within X_CELCIUS";
        private const string Time_Within_X = "Time Within X";

        private const string Preheat_Time = "Preheat Time";
        
        private const string Time_Above_Reflow = "Time Above Reflow";

        private const string Total_Time_Above_X_CELCIUS = "Total Time Above - X_CELCIUS";
        private const string Fat_Temperature = "Fat Temperature";
        private const string Area_Under_The_Curve = "Area Under The Curve";

        private const string TvsT_Time = "TvsT_Time";
        private const string TvsT_Time_1 = "TvsT_Time_1";
        private const string TvsT_Time_2 = "TvsT_Time_2";
        private const string TvsT_Time_3 = "TvsT_Time_3";
        private const string TvsT_Time_4 = "TvsT_Time_4";

        private const string Ramp_X_CELCIUS_to_peak = "Ramp-X_CELCIUS to peak";
        private const string Ramp_Start_to_peak = "Ramp start to peak";

        private const string Exit_Temp_X_INCH_after_Peak = "Exit Temp X_INCH after Peak";

        /// <summary>
        /// Indexed by the integer part of the MeasurementType statistic (0, 1 or 2); the chosen
        /// text is then a key into MEASUREMENT_TYPE_DICTIONARY.
        /// </summary>
        private static readonly string[] MeasurementTypeText = { "Rise", "Tot", "Fall" };

        private const string Delta_Between_Preheat_And_Wave = "Delta_Between_Preheat_And_Wave";


        /// <summary>
        /// When the localized atom name equals the entry stored under a FULL_* key (or
        /// Maximum_exit_temperature) in SPEC_REDUCE_NAME_DICTIONARY, the entry stored under the
        /// matching REDUCE_* key replaces it in the short and entry names.
        /// </summary>
        private const string REDUCE_ExitTemp = "Reduce Maximum exit temperature";
        private const string REDUCE_MaxRisingSlope = "Reduce Maximum Rising Slope";
        private const string REDUCE_MaxFallingSlope = "Reduce Maximum Falling Slope";

        private const string FULL_ExitTemp = "Maximum exit temperature";
        private const string FULL_MaxRisingSlope = "Maximum Rising Slope";
        private const string FULL_MaxFallingSlope = "Maximum Falling Slope";

        private Dictionary<string, string> SPEC_FULL_NAME_DICTIONARY = null;
        private Dictionary<string, string> SPEC_NAME_DICTIONARY = null;
        private Dictionary<string, string> SPEC_SHORT_NAME_DICTIONARY = null;
        private Dictionary<string, string> SPEC_ATOM_NAME_DICTIONARY = null;
        private Dictionary<string, string> SPEC_REDUCE_NAME_DICTIONARY;
        private Dictionary<string, string> MEASUREMENT_TYPE_DICTIONARY;

        /// <summary>
        /// EXTRA_TEXT_DICTIONARY[Tooltip] is a composite format receiving the print name, low limit
        /// text, high limit text and statistic unit as {0} to {3}.
        /// EXTRA_TEXT_DICTIONARY[DecimalSeparator] replaces each "." in the generated name and
        /// limit texts.
        /// </summary>
        private const string Tooltip = "Tooltip";
        private const string DecimalSeparator = "DecimalSeparator";
        private Dictionary<string, string> EXTRA_TEXT_DICTIONARY;

        /// <summary>
        /// Controls how temperature[1] and temperature[2] become slots 1 and 2 of the entry-name
        /// arrays. DO_NOTHING leaves those slots null, NORMAL formats them as whole numbers, and
        /// FIXED_LENGTH left-pads them with spaces to three characters through ToFixedLengthString.
        /// </summary>
        private const int FORMAT_DO_NOTHING = 0;
        private const int FORMAT_NORMAL = 1;
        private const int FORMAT_FIXED_LENGTH = 2;

        public ConveyorSpeedUnits ConveyorSpeedUnit
        {
            get { return conveyorSpeedUnit; }
            set { conveyorSpeedUnit = value; }
        }
        public TemperatureUnits TemperatureUnit
        {
            get { return temperatureUnit; }
            set { temperatureUnit = value; }
        }

        public void GetUnitSettingByString(string unitSetting)
        {
            GetUnitSetting();
        }

        /// <summary>
        /// Copies all four unit choices from the shared MyStatic.GlobalMeasureUnits, casting its
        /// integers straight to the enums with no range check, so an out-of-range number surfaces
        /// later as an array-index exception in CreateSpecEntryNameWithUnit. When
        /// GlobalMeasureUnits is null the current units are kept: Celsius and inches per minute
        /// after construction, with weight and distance at their enum defaults.
        /// </summary>
        public void GetUnitSetting(){
            if(MyStatic.GlobalMeasureUnits != null){
                conveyorSpeedUnit = (ConveyorSpeedUnits)MyStatic.GlobalMeasureUnits.ConveyorSpeed;
                temperatureUnit = (TemperatureUnits)MyStatic.GlobalMeasureUnits.Temperature;
                weightUnit = (WeightUnits)MyStatic.GlobalMeasureUnits.Weight;
                distanceUnit = (DistanceUnits)MyStatic.GlobalMeasureUnits.Distance;
            }
        }

        public void GetLanguageSetting(JToken languageSetting){
        }

        /// <summary>
        /// Turns a speed in the selected unit into inches per minute. For example, 100 cm/min gives
        /// 100 / 2.54 ≈ 39.37 in/min, and 5 ft/min gives 60 in/min. Any unit the switch does not
        /// list is returned unchanged.
        /// </summary>
        private float ConvertToStandardConveyorSpeed(float f)
        {
            switch (conveyorSpeedUnit)
            {
                case ConveyorSpeedUnits.SPEED_FEET_PER_MINUTE:
                    return f*12;
                case ConveyorSpeedUnits.SPEED_CM_PER_MINUTE:
                    return f/2.54f;
                case ConveyorSpeedUnits.SPEED_METERS_PER_MINUTE:
                    return f / 0.0254f;
                case ConveyorSpeedUnits.SPEED_MM_PER_MINUTE:
                    return f / 25.4f;
                case ConveyorSpeedUnits.SPEED_INCHES_PER_MINUTE:
                default:
                    return f;
            }
        }
        /// <summary>
        /// Inverse of ConvertToStandardConveyorSpeed. For example, 10 in/min gives 254 under
        /// millimetres and 10 × 0.0254 = 0.254 under metres per minute.
        /// </summary>
        private float ConvertFromStandardConveyorSpeed(float f)
        {
            switch (conveyorSpeedUnit)
            {
                case ConveyorSpeedUnits.SPEED_FEET_PER_MINUTE:
                    return f / 12;
                case ConveyorSpeedUnits.SPEED_CM_PER_MINUTE:
                    return f * 2.54f;
                case ConveyorSpeedUnits.SPEED_METERS_PER_MINUTE:
                    return f * 0.0254f;
                case ConveyorSpeedUnits.SPEED_MM_PER_MINUTE:
                    return f * 25.4f;
                case ConveyorSpeedUnits.SPEED_INCHES_PER_MINUTE:
                default:
                    return f;
            }
        }
        /// <summary>
        /// Public entry for conveyor speeds; ConvertRecipe uses it for the original and predicted
        /// speeds.
        /// </summary>
        public float ConvertStandardConveyorSpeed(float f)
        {
            if (this.IsConvertFrom)
            {
                return ConvertFromStandardConveyorSpeed(f);
            }
            else
            {
                return ConvertToStandardConveyorSpeed(f);
            }
        }

        private float ConvertToStandardWeight(float f)
        {
            switch (weightUnit)
            {
                case WeightUnits.WEIGHT_OUNCES:
                    return f*28.349524f;
                default:
                    return f;
            }
        }
        private float ConvertFromStandardWeight(float f)
        {
            switch (weightUnit)
            {
                case WeightUnits.WEIGHT_OUNCES:
                    return f/28.349524f;
                default:
                    return f;
            }
        }
        /// <summary>
        /// Turns inches into the selected distance unit, e.g. 2 inches gives 5.08 under centimetres
        /// and 50.8 under millimetres; unlisted units pass through unchanged.
        /// </summary>
        private float ConvertFromStandardDistance(float f)
        {
            switch (distanceUnit)
            {
                case DistanceUnits.DISTANCE_CM:
                    return f*2.54f;
                case DistanceUnits.DISTANCE_MM:
                    return f*25.4f;
                case DistanceUnits.DISTANCE_INCHES:
                default:
                    return f;
            }
        }
        /// <summary>
        /// Inverse of ConvertFromStandardDistance, e.g. 50.8 mm gives 2 inches.
        /// </summary>
        private float ConvertToStandardDistance(float f)
        {
            switch (distanceUnit)
            {
                case DistanceUnits.DISTANCE_CM:
                    return f/2.54f;
                case DistanceUnits.DISTANCE_MM:
                    return f/25.4f;
                case DistanceUnits.DISTANCE_INCHES:
                default:
                    return f;
            }
        }

        /// <summary>
        /// Used only for distanceToCalculateExitTemperature in the exit-temperature spec.
        /// </summary>
        private float ConvertStandardDistance(float f)
        {
            if (this.IsConvertFrom)
            {
                return ConvertFromStandardDistance(f);
            }
            else
            {
                return ConvertToStandardDistance(f);
            }
        }

        /// <summary>
        /// Absolute temperature conversion with the 32-degree offset, e.g. 25 °C gives 25 × 9 / 5 +
        /// 32 = 77 °F. Use the Relative variant for differences and rates, where the offset must
        /// not be added.
        /// </summary>
        private float ConvertFromStandardTemperature(float f)
        {
            switch (temperatureUnit)
            {
                case TemperatureUnits.TEMPERATURE_FAHRENHEIT:
                    return f*9/5 + 32;
                case TemperatureUnits.TEMPERATURE_CELSIUS:
                default:
                    return f;
            }
        }
        /// <summary>
        /// Inverse of ConvertFromStandardTemperature, e.g. 212 °F gives (212 − 32) / 9 × 5 = 100
        /// °C.
        /// </summary>
        private float ConvertToStandardTemperature(float f)
        {
            switch (temperatureUnit)
            {
                case TemperatureUnits.TEMPERATURE_FAHRENHEIT:
                    return (f - 32)/9*5;
                case TemperatureUnits.TEMPERATURE_CELSIUS:
                default:
                    return f;
            }
        }
        /// <summary>
        /// Public entry for absolute temperatures such as setpoints, peak values, limits and key
        /// temperatures.
        /// </summary>
        public float ConvertStandardTemperature(float f)
        {
            if (this.IsConvertFrom)
            {
                return ConvertFromStandardTemperature(f);
            }
            else
            {
                return ConvertToStandardTemperature(f);
            }
        }

        /// <summary>
        /// Scales without an offset, because it handles temperature differences and rates. For
        /// example, a slope of 2 °C/s gives 3.6 °F/s, and a band of 5 °C gives 9 °F rather than 41
        /// °F.
        /// </summary>
        private float ConvertFromStandardTemperatureRelative(float f, bool bDisplayMinutesInsteadOfSeconds=false)
        {
            switch (temperatureUnit)
            {
                case TemperatureUnits.TEMPERATURE_FAHRENHEIT:
                    return f*9/5;
                case TemperatureUnits.TEMPERATURE_CELSIUS:
                default:
                    if (bDisplayMinutesInsteadOfSeconds)
                    {
                        f = f * 60;
                    }
                    return f;
            }
        }

        private float ConvertFromStandardTemperatureRelative1(float f, bool bDisplayMinutesInsteadOfSeconds)
        {
            if (bDisplayMinutesInsteadOfSeconds)
            {
                f = f * 60;
            }
            return f;
        }
        /// <summary>
        /// Inverse of the relative conversion, e.g. 9 °F/s gives 5 °C/s.
        /// </summary>
        private float ConvertToStandardTemperatureRelative(float f)
        {
            switch (temperatureUnit)
            {
                case TemperatureUnits.TEMPERATURE_FAHRENHEIT:
                    return f/9*5;
                case TemperatureUnits.TEMPERATURE_CELSIUS:
                default:
                    return f;
            }
        }
        /// <summary>
        /// Used for slopes, ramp rates and the within-peak temperature band.
        /// </summary>
        private float ConvertStandardTemperatureRelative(float f, bool bDisplayMinutesInsteadOfSeconds = false)
        {
            if (this.IsConvertFrom)
            {
                return ConvertFromStandardTemperatureRelative(f, bDisplayMinutesInsteadOfSeconds);
            }
            else
            {
                return ConvertToStandardTemperatureRelative(f);
            }
        }

        private float ConvertFromSecondsToMinutes(float f){
            f = f/60;
            return f;
        }

        private float ConvertFromMinutesToSeconds(float f){
            f = f * 60;
            return f;
        }

        /// <summary>
        /// Time for eTimeToPreHeatTemp is stored in seconds and shown in minutes. In the From
        /// direction 90 s becomes 1.5; in the To direction 1.5 becomes 90.
        /// </summary>
        private float ConvertTimeUnit(float f){
            if (this.IsConvertFrom)
            {
                return ConvertFromSecondsToMinutes(f);
            }
            else
            {
                return ConvertFromMinutesToSeconds(f);
            }
        }

        /// <summary>
        /// Mutates the given profile in place and returns nothing. Spec entries are handled first
        /// because their names are built from the converted statistic values. A missing
        /// processWindowSpecs makes the indexing in ConvertProcessWindowUnit throw
        /// NullReferenceException; a missing prophetEnabled flag selects PS naming.
        /// </summary>
        public void ConvertProfileUnit(JObject profile){

            JToken processWindow = profile["processWindowSpecs"];
            bool bIsRPIProfile = ReadValue<bool>(profile["prophetEnabled"], false);

            this.ConvertProcessWindowUnit(processWindow, bIsRPIProfile);

            this.ConvertRecipe(profile);

            this.ConvertProductTemperatures(profile);
        }

        /// <summary>
        /// Walks exactly two outer sections of processSpecTCForSections, then numberOfProductTCs
        /// thermocouple entries, then numberOfSpecEntry specs each. The loops trust these stored
        /// counts rather than array lengths, so a count larger than its array makes the JArray
        /// indexer throw, and a missing count of 0 skips that level.
        /// </summary>
        public void ConvertProcessWindowUnit(JToken processWindow, bool bIsRPIProfile){
            JToken processSpecTCForSections = processWindow["processSpecTCForSections"];
            int numberOfProductTCs = ReadValue<int>(processWindow["numberOfProductTCs"], 0);
            bool bsameSpecForAllTCs = ReadValue<bool>(processWindow["sameSpecForAllTCs"], true);

            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < numberOfProductTCs; i++)
                {
                    JToken processSpecForCurrentTC = processSpecTCForSections[j][i];
                    JToken processSpecEntrys = processSpecForCurrentTC["processSpecEntrys"];
                    int numberOfSpecEntry = ReadValue<int>(processSpecForCurrentTC["numberOfSpecEntry"], 0);
                    for (int ii = 0; ii < numberOfSpecEntry; ii++)
                    {
                        JToken processSpecEntryWithUnit = processSpecEntrys[ii];
                        // Must run before the naming call: the names, tooltip and limit strings
                        // read the statistic table values this call has just converted.
                        ConvertUnitForStatisticValue(processSpecEntryWithUnit);
                        if (bIsRPIProfile)
                        {
                            this.CreateSpecEntryNameWithUnit_RPI(processSpecEntryWithUnit, bsameSpecForAllTCs);
                        }
                        else
                        {
                            this.CreateSpecEntryNameWithUnit_PS(processSpecEntryWithUnit, bsameSpecForAllTCs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the original and predicted conveyor speeds and six zone setpoint arrays with
        /// the absolute temperature conversion. A missing speed is read as 0 and written back,
        /// creating the property. The loop length comes from zoneSetpointsTop, so each of the other
        /// five arrays needs at least that many elements; a missing array is cast to null and the
        /// first index then throws NullReferenceException.
        /// </summary>
        private void ConvertRecipe(JToken profile)
        {
            var originalConveyorSpeed = 
                this.ReadValue<float>(profile["originalConveyorSpeed"], 0);
            var predictedConveyorSpeed =
                this.ReadValue<float>(profile["predictedConveyorSpeed"], 0);
            profile["originalConveyorSpeed"] = ConvertStandardConveyorSpeed(originalConveyorSpeed);
            profile["predictedConveyorSpeed"] = ConvertStandardConveyorSpeed(predictedConveyorSpeed);

            JArray originalZoneSetpointTop = (JArray)profile["zoneSetpointsTop"];
            JArray originalZoneSetpointBottom = (JArray)profile["zoneSetpointsBottom"];
            // zoneSetpoints is an array of arrays; its first and second inner arrays are converted
            // like the separate top and bottom setpoint arrays.
            JArray recipeZoneSetpointTop = (JArray)((JArray)profile["zoneSetpoints"])[0];
            JArray recipeZoneSetpointBottom = (JArray)((JArray)profile["zoneSetpoints"])[1];
            JArray predictedZoneSetpointTop = (JArray)profile["predictedZoneSetpointsTop"];
            JArray predictedZoneSetpointBottom = (JArray)profile["predictedZoneSetpointsBottom"];

            int iArrayLength = originalZoneSetpointTop.Count;
            for (int zoneIndex = 0; zoneIndex < iArrayLength; ++zoneIndex)
            {
                originalZoneSetpointTop[zoneIndex] =this.ConvertStandardTemperature(this.ReadValue<float>(originalZoneSetpointTop[zoneIndex], 0));
                originalZoneSetpointBottom[zoneIndex] =this.ConvertStandardTemperature(this.ReadValue<float>(originalZoneSetpointBottom[zoneIndex], 0));
                recipeZoneSetpointTop[zoneIndex] = this.ConvertStandardTemperature(this.ReadValue<float>(recipeZoneSetpointTop[zoneIndex], 0));
                recipeZoneSetpointBottom[zoneIndex] = this.ConvertStandardTemperature(this.ReadValue<float>(recipeZoneSetpointBottom[zoneIndex], 0));
                predictedZoneSetpointTop[zoneIndex] = this.ConvertStandardTemperature(this.ReadValue<float>(predictedZoneSetpointTop[zoneIndex], 0));
                predictedZoneSetpointBottom[zoneIndex] = this.ConvertStandardTemperature(this.ReadValue<float>(predictedZoneSetpointBottom[zoneIndex], 0));
            }
        }

        /// <summary>
        /// Each of the three temperature series is converted only when present and a JArray, so a
        /// profile lacking them is left as it is. Each is an array of per-thermocouple arrays whose
        /// values are all converted as absolute temperatures.
        /// </summary>
        private void ConvertProductTemperatures(JToken profile)
        {
            if (profile["predictedProductTemperature"] != null && profile["predictedProductTemperature"] is JArray)
            {
                JArray predictedProductTemperature = (JArray)profile["predictedProductTemperature"];
                for (int i = 0; i < predictedProductTemperature.Count; ++i)
                {
                    JArray tcPredictedTemperatures = (JArray)predictedProductTemperature[i];
                    for (int j = 0; j < tcPredictedTemperatures.Count; ++j)
                    {
                        tcPredictedTemperatures[j] = this.ConvertStandardTemperature(this.ReadValue<float>(tcPredictedTemperatures[j], 0));
                    }
                }
            }

            if (profile["resampledProductTemperature"] != null && profile["resampledProductTemperature"] is JArray)
            {
                JArray resampledProductTemperature = (JArray)profile["resampledProductTemperature"];
                for (int i = 0; i < resampledProductTemperature.Count; ++i)
                {
                    JArray tcResampledTemperatures = (JArray)resampledProductTemperature[i];
                    for (int j = 0; j < tcResampledTemperatures.Count; ++j)
                    {
                        tcResampledTemperatures[j] = this.ConvertStandardTemperature(this.ReadValue<float>(tcResampledTemperatures[j], 0));
                    }
                }
            }

            if (profile["extraTemperatureResampled"] != null && profile["extraTemperatureResampled"] is JArray)
            {
                JArray extraTemperatureResampled = (JArray)profile["extraTemperatureResampled"];
                // Converts exactly the first two inner arrays of extraTemperatureResampled; fewer
                // than two makes the indexer throw, and any beyond two are left unconverted.
                for (int i = 0; i < 2; ++i)
                {
                    JArray extraTemperatures = (JArray)extraTemperatureResampled[i];
                    for (int j = 0; j < extraTemperatures.Count; ++j)
                    {
                        extraTemperatures[j] = this.ConvertStandardTemperature(this.ReadValue<float>(extraTemperatures[j], 0));
                    }
                }
            }
        }

        /// <summary>
        /// Only a missing token (C# null) yields the default. A present token goes through
        /// Json.NET's ToObject, which throws when the JSON value cannot be turned into T, for
        /// example text that is not a number read as float.
        /// </summary>
        private T ReadValue<T>(JToken token, T defaultValue)
        {
            T value = defaultValue;
            if (token != null)
            {
                value = token.ToObject<T>();
            }
            return value;
        }

        /// <summary>
        /// Converts an entry's original and predicted statistic values and its table values
        /// according to the spec family. Absolute temperatures get the offset conversion, rates the
        /// relative one, and the time-to-preheat spec the seconds/minutes conversion. For the time
        /// specs only the key temperatures change and the times stay in seconds. Spec types not
        /// listed in the switch keep their statistic values; only the PWI steps apply to them.
        /// </summary>
        private void ConvertUnitForStatisticValue(JToken processSpecEntryWithUnit){
            int specType = ReadValue<int>(processSpecEntryWithUnit["specType"], 0);
            int specTypeIndex = ReadValue<int>(processSpecEntryWithUnit["specTypeIndex"], 0);
            eSpecType spec = (eSpecType) specType;

            float lowLimit = 0;
            float highLimit = 0;
            float targetLimits = 0;
            float temperature1 = 0;
            float temperature2 = 0;
            float dDistanceToCalculateExitTemperature = 0;


            // Runs for every spec type and in both directions. Only values whose magnitude is
            // under the threshold are passed through GARDANIXDataUtility.LimitTheMaxPWI and
            // written back; larger values keep their stored form.
            double originalPWIValue = ReadValue<double>(processSpecEntryWithUnit["originalPWIValue"], 0);
            if (Math.Abs(originalPWIValue) < 10000000)
            {
                processSpecEntryWithUnit["originalPWIValue"] = GARDANIXUtility.GARDANIXDataUtility.LimitTheMaxPWI(originalPWIValue);
            }

            double predictedPWIValue = ReadValue<double>(processSpecEntryWithUnit["predictedPWIValue"], 0);
            if (Math.Abs(predictedPWIValue) < 1000000)
            {
                processSpecEntryWithUnit["predictedPWIValue"] = GARDANIXUtility.GARDANIXDataUtility.LimitTheMaxPWI(predictedPWIValue);
            }
            switch (spec)
            {
                case eSpecType.ePeakTemperature:
                case eSpecType.eEntranceTemperature:
                case eSpecType.eMaxExitTempInGivenRange:
                case eSpecType.eSolderWaveTemperature:
                case eSpecType.eTargetTvsTTime:
                case eSpecType.eFatTemperature:
                    // A missing original or predicted statistic is read as 0, converted, and
                    // written back as a new property; under Fahrenheit that 0 becomes 32.
                    processSpecEntryWithUnit["originalStatisticValue"] =this.ConvertStandardTemperature(this.ReadValue<float>(processSpecEntryWithUnit["originalStatisticValue"], 0));
                    processSpecEntryWithUnit["predictedStatisticValue"] =this.ConvertStandardTemperature(this.ReadValue<float>(processSpecEntryWithUnit["predictedStatisticValue"], 0));
                    // A limit missing from the table comes back as −1 and is converted (−1 °C
                    // gives 30.2 °F). The JToken overload of SetStatisticInfoValue then finds no
                    // matching key and writes nothing, so a missing limit stays missing.
                    lowLimit = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputLowLimits");
                    highLimit = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],"ProcessSpecInputHighLimits");
                    targetLimits = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputTargetLimits");

                    lowLimit = this.ConvertStandardTemperature(lowLimit);
                    highLimit = this.ConvertStandardTemperature(highLimit);
                    targetLimits = this.ConvertStandardTemperature(targetLimits);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "ProcessSpecInputLowLimits", lowLimit);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "ProcessSpecInputHighLimits", highLimit);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "ProcessSpecInputTargetLimits", targetLimits);

                    if (spec == eSpecType.eMaxExitTempInGivenRange)
                    {
                        // The exit-temperature distance is a length, so it goes through the
                        // distance conversion rather than a temperature one.
                        dDistanceToCalculateExitTemperature = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "distanceToCalculateExitTemperature");
                        dDistanceToCalculateExitTemperature = this.ConvertStandardDistance(dDistanceToCalculateExitTemperature);
                        this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                                   "distanceToCalculateExitTemperature", dDistanceToCalculateExitTemperature);
                    }
                    else if (spec == eSpecType.eTargetTvsTTime)
                    {
                        temperature1 = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecKeyTemperature1");
                        temperature1 = this.ConvertStandardTemperature(temperature1);
                        this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                                   "ProcessSpecKeyTemperature1", temperature1);
                    }

                    break;
                case eSpecType.eSlopeBetweenTemperature1AndTemperature2:
                case eSpecType.eMaxRisingSlope:
                case eSpecType.eMaxFallingSlope:
                case eSpecType.eSlopeRampUp:
                case eSpecType.eSlopeRampDown:
                case eSpecType.eRampAnyTwoTimes:
                    // Rate values and limits are converted without the offset; the key
                    // temperatures that bound the slope are converted as absolute temperatures
                    // further down.
                    processSpecEntryWithUnit["originalStatisticValue"] =this.ConvertStandardTemperatureRelative(this.ReadValue<float>(processSpecEntryWithUnit["originalStatisticValue"], 0));
                    processSpecEntryWithUnit["predictedStatisticValue"] =this.ConvertStandardTemperatureRelative(this.ReadValue<float>(processSpecEntryWithUnit["predictedStatisticValue"], 0));

                    lowLimit = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputLowLimits");
                    highLimit = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputHighLimits");
                    targetLimits = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputTargetLimits");

                    lowLimit = this.ConvertStandardTemperatureRelative(lowLimit);
                    highLimit = this.ConvertStandardTemperatureRelative(highLimit);
                    targetLimits = this.ConvertStandardTemperatureRelative(targetLimits);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "ProcessSpecInputLowLimits", lowLimit);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "ProcessSpecInputHighLimits", highLimit);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "ProcessSpecInputTargetLimits", targetLimits);
                    if (spec == eSpecType.eSlopeBetweenTemperature1AndTemperature2)
                    {
                        temperature1 = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecKeyTemperature1");
                        temperature2 = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecKeyTemperature2");
                        temperature1 = this.ConvertStandardTemperature(temperature1);
                        temperature2 = this.ConvertStandardTemperature(temperature2);
                        this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                                   "ProcessSpecKeyTemperature1", temperature1);
                        this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                                   "ProcessSpecKeyTemperature2", temperature2);
                    }
                    else if (spec == eSpecType.eSlopeRampUp || spec == eSpecType.eSlopeRampDown)
                    {
                        temperature1 = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecKeyTemperature1");
                        temperature1 = this.ConvertStandardTemperature(temperature1);
                        this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                                   "ProcessSpecKeyTemperature1", temperature1);
                    }

                    break;
                case eSpecType.eTimeToPreHeatTemp:
                    // In the From direction the statistic values and all three limits become
                    // minutes, matching the minutes unit text set for this spec when its name is
                    // built.
                    processSpecEntryWithUnit["originalStatisticValue"] =this.ConvertTimeUnit(this.ReadValue<float>(processSpecEntryWithUnit["originalStatisticValue"], 0));
                    processSpecEntryWithUnit["predictedStatisticValue"] =this.ConvertTimeUnit(this.ReadValue<float>(processSpecEntryWithUnit["predictedStatisticValue"], 0));

                    lowLimit = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputLowLimits");
                    highLimit = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputHighLimits");
                    targetLimits = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputTargetLimits");

                    lowLimit = this.ConvertTimeUnit(lowLimit);
                    highLimit = this.ConvertTimeUnit(highLimit);
                    targetLimits = this.ConvertTimeUnit(targetLimits);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "ProcessSpecInputLowLimits", lowLimit);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "ProcessSpecInputHighLimits", highLimit);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "ProcessSpecInputTargetLimits", targetLimits);
                    break;
                case eSpecType.eSoakTime:
                case eSpecType.ePreheatTime:
                case eSpecType.eTimeBetweenFalling34:
                case eSpecType.eTimeTemperature1AndTemperature2:
                case eSpecType.eTotalReflowTime:
                    // For these time specs the measured durations and limits stay in seconds; only
                    // the two temperatures that bound the measured interval are converted.
                    temperature1 = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecKeyTemperature1");
                    temperature2 = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecKeyTemperature2");
                    temperature1 = this.ConvertStandardTemperature(temperature1);
                    temperature2 = this.ConvertStandardTemperature(temperature2);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "ProcessSpecKeyTemperature1", temperature1);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "ProcessSpecKeyTemperature2", temperature2);
                    break;
                case eSpecType.eTotalTimeAbove1PlusFallingTime23:
                    temperature1 = this.GetStatisticInfoValue((JArray) processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecKeyTemperature1");
                    temperature1 = this.ConvertStandardTemperature(temperature1);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                           "ProcessSpecKeyTemperature1", temperature1);
                    break;
                case eSpecType.eTimeWithinPeakTemperature:
                    // The theoretical peak is an absolute temperature, but withinTemp is a band
                    // width, so it uses the relative conversion: 5 °C becomes 9 °F, not 41 °F.
                    temperature1 = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "theoreticalMaxPeak");
                    temperature2 = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "withinTemp");
                    temperature1 = this.ConvertStandardTemperature(temperature1);
                    temperature2 = this.ConvertStandardTemperatureRelative(temperature2);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "theoreticalMaxPeak", temperature1);
                    this.SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                               "withinTemp", temperature2);
                    break;
            }
        }

        /// <summary>
        /// Linear search of a table of {Key, Value} objects; the first matching Key wins. Returns
        /// −1 when the table is null or the key is absent, which cannot be told apart from a stored
        /// −1. A matching entry without a Value yields 0. Every entry's Value is read before its
        /// key is compared, so a non-numeric Value anywhere before the match throws.
        /// </summary>
        public float GetStatisticInfoValue(JArray statisticInfoTable, string statisticInfoKey)   
        {
            float dRetVal = -1.0f;

            if (statisticInfoTable != null)
            {
                for (int i = 0; i < statisticInfoTable.Count; i++)
                {
                    JToken individualStatisticInfo = statisticInfoTable[i];
                    string key = ReadValue<string>(individualStatisticInfo["Key"], "");
                    float value = ReadValue<float>(individualStatisticInfo["Value"], 0f);

                    if (key == statisticInfoKey)
                    {
                        dRetVal = value;
                        break;
                    }
                }
            }

            return dRetVal;
        }

        /// <summary>
        /// Overwrites the Value of the first entry whose Key matches. When no entry matches, or the
        /// table is null, nothing is added and nothing is thrown.
        /// </summary>
        public void SetStatisticInfoValue(JArray statisticInfoTable, string statisticInfoKey, JToken newValue)
        {
            if (statisticInfoTable != null)
            {
                for (int i = 0; i < statisticInfoTable.Count; i++)
                {
                    JToken individualStatisticInfo = statisticInfoTable[i];
                    string key = ReadValue<string>(individualStatisticInfo["Key"], "");
                    if (key == statisticInfoKey)
                    {
                        individualStatisticInfo["Value"] = newValue;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Writes text instead of a number. Unlike the JToken overload, it appends a new {Key,
        /// Value} object when no entry matches, so the *Text keys are created on first use. A null
        /// table is ignored.
        /// </summary>
        private void SetStatisticInfoValue(JArray statisticInfoTable, string statisticInfoKey, string newData)
        {
            bool bFound = false;
            if (statisticInfoTable != null)
            {
                for (int i = 0; i < statisticInfoTable.Count; i++)
                {
                    JToken individualStatisticInfo = statisticInfoTable[i];
                    if ((string) individualStatisticInfo["Key"] == statisticInfoKey)
                    {
                        individualStatisticInfo["Value"] = newData;
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    JObject newStatisticInformation = new JObject();
                    newStatisticInformation["Key"] = statisticInfoKey;
                    newStatisticInformation["Value"] = newData;
                    statisticInfoTable.Add(newStatisticInformation);
                }
            }
        }
        private void CreateSpecEntryNameWithUnit_PS(JToken processSpecEntryWithUnit, bool bsameSpecForAllTCs){
            this.CreateSpecEntryNameWithUnit(processSpecEntryWithUnit, bsameSpecForAllTCs, PS_PROFILE);
        }

        private void CreateSpecEntryNameWithUnit_RPI(JToken processSpecEntryWithUnit, bool bsameSpecForAllTCs){
            this.CreateSpecEntryNameWithUnit(processSpecEntryWithUnit, bsameSpecForAllTCs, RPI_PROFILE);
        }

        /// <summary>
        /// Fills three argument arrays for one spec: the short name (five slots), the entry name
        /// (six slots) and the print name (nine slots). Slot 0 holds the name fragment, 1 and 2 the
        /// values, 3 the temperature unit text, 4 the one-based index, and higher slots extra
        /// details. The arrays are formatted through the language's templates and the results are
        /// written back with the limit texts, tooltip and unit. The switch and the two lookups
        /// below run outside the try, so an unknown unit index or a missing atom name throws out to
        /// the caller.
        /// </summary>
        private void CreateSpecEntryNameWithUnit(JToken processSpecEntryWithUnit, bool bsameSpecForAllTCs, int profileType){
            string sTempUnit = UNIT_TEXT_DICTIONARY[UNIT_DEGREE[(int)this.temperatureUnit]];
            string sLengthUnit = UNIT_TEXT_DICTIONARY[UNIT_DISTANCE[(int)this.distanceUnit]];

            string sPWIUnit = "";
            string sStatisticUnit = "";

            // Numeric scratch values: slots 1 and 2 feed name slots 1 and 2 through valueFormat,
            // and slots 5 and 6 are formatted directly into print-name slots 5 and 6.
            float[] temperature = new float[8];
            string[] sGlobalSpecEntryName = new string[6];
            string[] sSpecShortEntryName = new string[5];
            string[] sSpecEntryName = new string[9];

            string sSlope_N = string.Empty;

            int specType = ReadValue<int>(processSpecEntryWithUnit["specType"], 0);
            int specTypeIndex = ReadValue<int>(processSpecEntryWithUnit["specTypeIndex"], 0);
            // Keeps the original index for the print-name template key, because some cases below
            // replace specTypeIndex to select a different short and entry template (4 for preheat,
            // 2 or 3 for total reflow).
            int predictedSpecTypeIndex = specTypeIndex;
            eSpecType spec = (eSpecType)specType;

            int valueFormat = FORMAT_DO_NOTHING;
            bool isSlopeSpec = false;


            // Read after ConvertUnitForStatisticValue, so these are already in display units; a
            // missing key gives −1.
            temperature[1] = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecKeyTemperature1");
            temperature[2] = this.GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecKeyTemperature2");

            // Slot 4 is the one-based position of the spec, e.g. specTypeIndex 0 gives "1".
            sSpecShortEntryName[3] = sGlobalSpecEntryName[3] = sSpecEntryName[3] = sTempUnit;
            sSpecShortEntryName[4] = sGlobalSpecEntryName[4] = sSpecEntryName[4] =
                                     String.Format("{0}", specTypeIndex + 1);

            sSpecEntryName[7] = sLengthUnit;

            switch (spec)
            {
                case eSpecType.ePeakTemperature:
                    // With IsUseChangeSpecsName the short and entry names use the plain Peak
                    // Temperature atom, otherwise the SW variant; the print name uses the plain
                    // atom either way.
                    if (this.IsUseChangeSpecsName)
                    {
                        sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Peak_Temperature];
                    }
                    else
                    {
                        sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Peak_Temperature_SW];
                    }
                    sGlobalSpecEntryName[0] = sSpecShortEntryName[0];
                    sSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Peak_Temperature];
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG[(int) this.temperatureUnit]];
                    break;
                case eSpecType.eMaxExitTempInGivenRange:
                    sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Maximum_exit_temperature];
                    if (sSpecShortEntryName[0] == SPEC_REDUCE_NAME_DICTIONARY[Maximum_exit_temperature])
                    {
                        sSpecShortEntryName[0] = SPEC_REDUCE_NAME_DICTIONARY[REDUCE_ExitTemp];
                    }
                    sGlobalSpecEntryName[0] = sSpecShortEntryName[0];
                    sSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Exit_Temp_X_INCH_after_Peak];
                    temperature[5] = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], 
                                                           "distanceToCalculateExitTemperature");
                    // The converted distance is shown with one decimal, e.g. 1 inch under
                    // centimetres gives "2.5".
                    sSpecEntryName[5] = string.Format("{0:F1}", temperature[5]);
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG[(int)this.temperatureUnit]];
                    break;
                case eSpecType.eMaxRisingSlope:
                    sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Maximum_Rising_Slope];
                    // Drops a parenthesised suffix from the short name when "(" sits beyond index
                    // 1. For example, a localized "Maximum Rising Slope (Ramp Rate)" becomes
                    // "Maximum Rising Slope"; the trimmed text is then compared with the FULL
                    // entry so the reduced wording can replace it.
                    int iSlopeIndex = sSpecShortEntryName[0].IndexOf("(");
                    if (iSlopeIndex > 1)
                    {
                        sSpecShortEntryName[0] = sSpecShortEntryName[0].Substring(0, iSlopeIndex).Trim();
                    }
                    if (sSpecShortEntryName[0] == SPEC_REDUCE_NAME_DICTIONARY[FULL_MaxRisingSlope])
                    {
                        sSpecShortEntryName[0] = SPEC_REDUCE_NAME_DICTIONARY[REDUCE_MaxRisingSlope];
                    }
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0];
                    temperature[5] = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputTargetLimits");
                    temperature[6] = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                                           "MillisecondsMaximumSlopeIsCalculatedOver");
                    sSpecEntryName[5] = string.Format("{0:F1}", temperature[5]);
                    sSpecEntryName[6] = string.Format("{0:F0}", temperature[6]);
                    // The statistic unit follows the selected temperature unit, while the PWI unit
                    // is always the unit-neutral entry at UNIT_DEG_PER_SEC_INDEX.
                    sStatisticUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_PER_SECONDS[(int)this.temperatureUnit]];
                    sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_PER_SECONDS[UNIT_DEG_PER_SEC_INDEX]];
                    break;
                case eSpecType.eMaxFallingSlope:
                    sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Maximum_Falling_Slope];
                    int iSlopeIndex2 = sSpecShortEntryName[0].IndexOf("(");
                    if (iSlopeIndex2 > 1)
                    {
                        sSpecShortEntryName[0] = sSpecShortEntryName[0].Substring(0, iSlopeIndex2).Trim();
                    }
                    if ((sSpecShortEntryName[0] == SPEC_REDUCE_NAME_DICTIONARY[FULL_MaxFallingSlope]))
                    {
                        sSpecShortEntryName[0] = SPEC_REDUCE_NAME_DICTIONARY[REDUCE_MaxFallingSlope];
                    }
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0];
                   
                    temperature[6] = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"],
                                                           "MillisecondsMaximumSlopeIsCalculatedOver");
                   
                    sSpecEntryName[6] = string.Format("{0:F0}", temperature[6]);
                    sStatisticUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_PER_SECONDS[(int)this.temperatureUnit]];
                    sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_PER_SECONDS[UNIT_DEG_PER_SEC_INDEX]];
                    break;
                case eSpecType.eSlopeRampUp:
                case eSpecType.eSlopeRampDown:
                    if (spec == eSpecType.eSlopeRampUp)
                    {
                        sSpecEntryName[0] = sGlobalSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Ramp_Up_Rate];
                    }
                    else if (spec == eSpecType.eSlopeRampDown)
                    {
                        sSpecEntryName[0] = sGlobalSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Ramp_Down_Rate];
                    }
                   
                    // The full ramp name goes into the entry and print names; the short name is
                    // the text before "(" when it sits beyond index 1, or else the whole name.
                    int iRampIndex = sGlobalSpecEntryName[0].IndexOf("(");
                    if (iRampIndex > 1)
                    {
                        sSpecShortEntryName[0] = sGlobalSpecEntryName[0].Substring(0, iRampIndex).Trim();
                    }
                    else
                    {
                        sSpecShortEntryName[0] = sGlobalSpecEntryName[0];
                    }
                    
                    valueFormat = FORMAT_NORMAL;
                    sStatisticUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_PER_SECONDS[(int)this.temperatureUnit]];
                    sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_PER_SECONDS[UNIT_DEG_PER_SEC_INDEX]];
                    break;
                case eSpecType.eTimeToPreHeatTemp:
                    sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Time_to_peak];
                    if (IsUseChangeSpecsName)
                    {
                        sSpecEntryName[0] = sGlobalSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Time_X_CELCIUS_to_peak];
                    }
                    else
                    {
                        sSpecEntryName[0] = sGlobalSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Time_X_CELCIUS_to_peak_SW];
                    }
                    // A fixed 25 in standard units, converted as an absolute temperature into slot
                    // 1, e.g. 77 under Fahrenheit.
                    float preheatTemperature = 25;

                    temperature[1] = ConvertStandardTemperature(preheatTemperature);
                    // RPI profiles show slot values as plain whole numbers, PS profiles as
                    // three-character right-aligned text.
                    if (profileType == RPI_PROFILE)
                    {
                        valueFormat = FORMAT_NORMAL;
                    }
                    else if (profileType == PS_PROFILE)
                    {
                        valueFormat = FORMAT_FIXED_LENGTH;
                    }
                    // Minutes, matching the seconds-to-minutes conversion applied to this spec's
                    // values and limits in ConvertUnitForStatisticValue.
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_MINUTES]; 
                    break;
                case eSpecType.eTimeBetweenTemperature1AndTemperature2:
                    sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Time_within];
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Time_within_X_CELCIUS_of_peak];
                    // A fixed 5 converted as a temperature difference into slot 1, e.g. 9 under
                    // Fahrenheit.
                    float tempDiff = 5;
                    temperature[1] = ConvertStandardTemperatureRelative(tempDiff);
                    valueFormat = FORMAT_NORMAL;
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_SECONDS];
                    break;
                case eSpecType.eSlopeBetweenTemperature1AndTemperature2:
                    // For example, specTypeIndex 2 gives "Slope 3" for RPI and "Slope 3 PS" for
                    // PS; the same text names the short, entry and print forms.
                    sSlope_N = Slope + " " + (specTypeIndex + 1);
                    if (profileType == PS_PROFILE)
                    {
                        sSlope_N += " PS";
                    }
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] =
                                        SPEC_ATOM_NAME_DICTIONARY[sSlope_N];
                    // The print name keeps the key temperatures with one decimal, e.g. 183.4 stays
                    // "183.4". isSlopeSpec stops the whole-number entry-name values ("183") from
                    // overwriting these later.
                    sSpecEntryName[1] = string.Format("{0:F1}", temperature[1]);
                    sSpecEntryName[2] = string.Format("{0:F1}", temperature[2]);
                    isSlopeSpec = true;
                    // One decimal of either the stored target or the midpoint of the limits, as
                    // chosen by GetTargetValue.
                    temperature[5] = GetTargetValue(processSpecEntryWithUnit);
                    sSpecEntryName[5] = string.Format("{0:F1}", temperature[5]);
                    temperature[6] = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], 
                                                           "MillisecondsMaximumSlopeIsCalculatedOver");
                    sSpecEntryName[6] = string.Format("{0:F0}", temperature[6]);
                    valueFormat = FORMAT_NORMAL;
                    sStatisticUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_PER_SECONDS[(int) this.temperatureUnit]];
                    sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_PER_SECONDS[UNIT_DEG_PER_SEC_INDEX]];
                    break;
                case eSpecType.ePreheatTime:
                    if (this.IsUseChangeSpecsName)
                    {
                        // With IsUseChangeSpecsName the atom key carries the one-based index, e.g.
                        // "Preheat 2"; otherwise the single Preheat atom is used for every index.
                        sSlope_N = Preheat + " " + (specTypeIndex + 1);
                        sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[sSlope_N];
                    }
                    else
                    {
                        sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Preheat];
                    }
                    if (this.IsUseChangeSpecsName)
                    {
                        // Index 4 selects the "_index4" short and entry templates, while the print
                        // name still uses the original index through predictedSpecTypeIndex.
                        specTypeIndex = 4;
                    }
                    sSpecEntryName[0] =  SPEC_ATOM_NAME_DICTIONARY[Preheat_Time];
                    valueFormat = FORMAT_NORMAL;
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_SECONDS]; 
                    break;
                case eSpecType.eSoakTime:
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Soak_Time];
                    valueFormat = FORMAT_NORMAL;
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_SECONDS];
                    break;
                case eSpecType.eTotalReflowTime:
                    // RPI profiles use the SW atom; with IsUseChangeSpecsName, indexes 0 and 1 get
                    // their own atoms and the index becomes 2 for template selection. PS profiles
                    // always select the "_index3" templates and the PS atom.
                    if (profileType == RPI_PROFILE)
                    {
                        sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Total_Time_Between_SW];
                        if (this.IsUseChangeSpecsName)
                        {
                            if (specTypeIndex == 0)
                            {
                                sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Total_Time_Between_1];
                            }
                            else if (specTypeIndex == 1)
                            {
                                sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Total_Time_Between_2];
                            }
                            specTypeIndex = 2;
                        }
                    }
                    else if (profileType == PS_PROFILE)
                    {
                        specTypeIndex = 3;
                        sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Total_Time_Between_PS];
                    }
                     
                    valueFormat = FORMAT_NORMAL;
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_SECONDS]; 
                    break;
                case eSpecType.eTotalTimeAbove1PlusFallingTime23:
                    // Slot 4 of the entry and short names becomes specTypeIndex − 2, e.g. index 4
                    // gives "2". For indexes 0 and 1 the short slot goes back to index + 1, and
                    // slot 0 stays unset, so a {0} in those templates renders as empty text.
                    sGlobalSpecEntryName[4] = sSpecShortEntryName[4] = String.Format("{0}", specTypeIndex + 1 - 3);
                    if (specTypeIndex < 2)
                    {
                        sSpecShortEntryName[4] = String.Format("{0}", specTypeIndex + 1);
                    }
                    else if (specTypeIndex == 2)
                    {
                        sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Reflow_Time];
                        sSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Time_Above_Reflow];
                    }
                    else if (specTypeIndex == 3)
                    {
                        sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Total_Time_Above];
                        sGlobalSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Tot_Time];
                        sSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Total_Time_Above_X_CELCIUS];
                        
                        // Slot 8 is a suffix for the print name: empty for index 3, and "-( n )"
                        // for higher indexes using the short slot 4, e.g. index 5 gives "-( 3 )".
                        sSpecEntryName[8] = "";
                    }
                    else
                    {
                        sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Total_Time_Above];
                        sGlobalSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Tot_Time];
                        sSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Total_Time_Above_X_CELCIUS];
                        sSpecEntryName[8] = String.Format("-( {0} )", sSpecShortEntryName[4]);
                    }
                    valueFormat = FORMAT_FIXED_LENGTH;
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_SECONDS];
                    break;
                case eSpecType.eTimeTemperature1AndTemperature2:
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[All_Reflow_Time];
                    valueFormat = FORMAT_NORMAL;
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_SECONDS];
                    break;
                case eSpecType.eTimeBetweenFalling34:
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Cooling_Time];
                    valueFormat = FORMAT_NORMAL;
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_SECONDS];
                    break;
                case eSpecType.eTimeWithinPeakTemperature:
                    sSpecShortEntryName[0] =  SPEC_ATOM_NAME_DICTIONARY[Time_Within_X];
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Time_Within_X_CELCIUS];
                    // Slot 1 holds the already-converted band width and slot 2 the theoretical
                    // peak, both shown as whole numbers.
                    temperature[1] = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "withinTemp");
                    temperature[2] = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "theoreticalMaxPeak");
                    valueFormat = FORMAT_NORMAL;
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_SECONDS];
                    break;
                case eSpecType.eFatTemperature:
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Fat_Temperature];
                    // Slots 1 and 2 hold time bounds here, so slot 3 carries the short seconds
                    // text instead of a degree unit; the statistic itself is a temperature.
                    temperature[1] = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "lowTime");
                    temperature[2] = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "highTime");
                    sSpecEntryName[3] = sGlobalSpecEntryName[3] = sSpecShortEntryName[3] = UNIT_TEXT_DICTIONARY[UNIT_TYPE_SHORT_SECONDS];
                    valueFormat = FORMAT_FIXED_LENGTH;
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG[(int) this.temperatureUnit]]; 
                    break;
                case eSpecType.eTargetTvsTTime:
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Area_Under_The_Curve];
                    temperature[1] = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecKeyTemperature1");
                    sSpecEntryName[3] = sGlobalSpecEntryName[3] = sSpecShortEntryName[3] = UNIT_TEXT_DICTIONARY[UNIT_DEGREE[(int)temperatureUnit]];
                    valueFormat = FORMAT_FIXED_LENGTH;
                    // Composite unit such as the short Celsius text, "*", and the seconds text,
                    // for an area under a temperature-time curve.
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_SHORT[(int) this.temperatureUnit]] + "*" + UNIT_TEXT_DICTIONARY[UNIT_TYPE_SECONDS];
                    break;
                case eSpecType.eRampAnyTwoTimes:
                    sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Ramp_Start_to_peak];
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Ramp_X_CELCIUS_to_peak];

                    valueFormat = FORMAT_FIXED_LENGTH;
                    sStatisticUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_PER_SECONDS[(int) this.temperatureUnit]];
                    sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_PER_SECONDS[UNIT_DEG_PER_SEC_INDEX]];
                    break;
                case eSpecType.eTargetTvsTTime2:
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[TvsT_Time];

                    // The integer part of MeasurementType selects Rise, Tot or Fall, e.g. 1.7
                    // gives Tot. A missing value (−1) or one of 3 or more leaves slot 5 null.
                    temperature[5] = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "MeasurementType");
                    if (temperature[5] > -1 && temperature[5] < MeasurementTypeText.Length) {
                        sSpecEntryName[5] = sGlobalSpecEntryName[5] = MEASUREMENT_TYPE_DICTIONARY[MeasurementTypeText[(int)temperature[5]]];
                    }

                    valueFormat = FORMAT_NORMAL;
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_SECONDS];
                   
                    break;
                case eSpecType.eTargetDeltaPreheatAndWave:
                    sSpecEntryName[0] = sGlobalSpecEntryName[0] = sSpecShortEntryName[0] = SPEC_ATOM_NAME_DICTIONARY[Delta_Between_Preheat_And_Wave];
                    sStatisticUnit = sPWIUnit = UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG[(int)temperatureUnit]];
                    break;
                // These types use fixed literal names instead of dictionary text, set no unit and
                // keep FORMAT_DO_NOTHING, so slots 1 and 2 stay null and the unit texts stay
                // empty.
                case eSpecType.eEntranceTemperature:
                    sSpecShortEntryName[0] = sGlobalSpecEntryName[0] = "Entrance_Temperature";
                    break;
                case eSpecType.eSolderWaveTemperature:
                    sSpecShortEntryName[0] = sGlobalSpecEntryName[0] = "Solder_Wave_Temperature";
                    break;
                case eSpecType.eMaxTemperature:
                    sSpecShortEntryName[0] = sGlobalSpecEntryName[0] = "Total_Time_Above_4_Plus_Falling_Time_Between_34";
                    break;
                case eSpecType.eMTP:
                    sSpecShortEntryName[0] = sGlobalSpecEntryName[0] = "Time_Between";
                    break;
            }

            // Here the numeric slots 1 and 2 become text for the entry names, e.g. 217.6 gives
            // "218" under NORMAL and 7 gives "  7" under FIXED_LENGTH.
            if (valueFormat != FORMAT_DO_NOTHING)
            {
                if (valueFormat == FORMAT_NORMAL)
                {
                    sGlobalSpecEntryName[1] = string.Format("{0:F0}", temperature[1]);
                    sGlobalSpecEntryName[2] = string.Format("{0:F0}", temperature[2]);
                }
                else if (valueFormat == FORMAT_FIXED_LENGTH)
                {
                    sGlobalSpecEntryName[1] = ToFixedLengthString(temperature[1], 3);
                    sGlobalSpecEntryName[2] = ToFixedLengthString(temperature[2], 3);
                }
            }
            // Every spec except the slope one shows in its print name the same value text as its
            // entry name.
            if (!isSlopeSpec)
            {
                sSpecEntryName[1] = sGlobalSpecEntryName[1];
                sSpecEntryName[2] = sGlobalSpecEntryName[2];
            }
            try
            {
                string shortName;
                string entryName;
                string printName;

                try
                {
                    shortName =
                        string.Format(SPEC_SHORT_NAME_DICTIONARY[spec.ToString() + "_index" + specTypeIndex], sSpecShortEntryName);
                    entryName =
                        string.Format(SPEC_NAME_DICTIONARY[spec.ToString() + "_index" + specTypeIndex], sGlobalSpecEntryName);
                    printName = string.Format(SPEC_FULL_NAME_DICTIONARY[spec.ToString() + "_index" + predictedSpecTypeIndex],
                            sSpecEntryName);
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                }
                // Template keys combine the enum member name and an index, e.g.
                // "ePeakTemperature_index0". An int that is not a defined member formats as its
                // number and its key is normally missing; the KeyNotFoundException, or a
                // FormatException from a placeholder beyond the array length, goes to the outer
                // catch.
                shortName =
                        string.Format(SPEC_SHORT_NAME_DICTIONARY[spec.ToString() + "_index" + specTypeIndex], sSpecShortEntryName);
                entryName =
                    string.Format(SPEC_NAME_DICTIONARY[spec.ToString() + "_index" + specTypeIndex], sGlobalSpecEntryName);
                printName = string.Format(SPEC_FULL_NAME_DICTIONARY[spec.ToString() + "_index" + predictedSpecTypeIndex],
                        sSpecEntryName);

                // For these specs a second Format pass with the same arrays fills placeholders
                // that arrived through the first pass, such as ones inside an atom name
                // substituted into {0}. A literal brace left in the text would throw here and be
                // caught below.
                if (spec == eSpecType.eTimeBetweenTemperature1AndTemperature2 || spec == eSpecType.eSlopeRampUp || spec == eSpecType.eSlopeRampDown || spec == eSpecType.eTimeToPreHeatTemp || spec == eSpecType.eRampAnyTwoTimes || spec == eSpecType.eTimeWithinPeakTemperature)
                {
                    shortName = string.Format(shortName, sSpecShortEntryName);
                    entryName = string.Format(entryName, sGlobalSpecEntryName);
                    printName = string.Format(printName, sSpecEntryName);
                }
                else if (spec == eSpecType.eMaxExitTempInGivenRange || spec == eSpecType.eTotalTimeAbove1PlusFallingTime23)
                {
                    printName = string.Format(printName, sSpecEntryName);
                }

                // The limits were converted earlier by ConvertUnitForStatisticValue; a missing
                // limit reads as −1 and is written below as "-1".
                float processSpecInputLowLimits = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputLowLimits");
                float processSpecInputHighLimits = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputHighLimits");

                string strLowLimit;
                string strHighLimit;
                // Rate units are shown with one decimal and everything else as whole numbers, e.g.
                // 2.34 gives "2.3" for a slope but 183.6 gives "184" for a temperature. The test
                // compares unit text, not the spec type.
                if (sStatisticUnit == UNIT_TEXT_DICTIONARY[UNIT_TYPE_DEG_PER_SECONDS[(int)this.temperatureUnit]])
                {
                    strLowLimit = string.Format("{0:F1}", processSpecInputLowLimits);
                    strHighLimit = string.Format("{0:F1}", processSpecInputHighLimits);
                }
                else
                {
                    strLowLimit = string.Format("{0:F0}", processSpecInputLowLimits);
                    strHighLimit = string.Format("{0:F0}", processSpecInputHighLimits);
                }
                // These calls replace the numeric limit Values with their formatted strings
                // through the string overload, which also adds the keys when they are absent. A
                // failure further down leaves these changes in place.
                SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputLowLimits", strLowLimit);
                SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputHighLimits", strHighLimit);

                // Localized copies of the limit text, e.g. "2.3" becomes "2,3" when the language's
                // DecimalSeparator is ",".
                SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputLowLimitsText", strLowLimit.Replace(".", EXTRA_TEXT_DICTIONARY[DecimalSeparator]));
                SetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputHighLimitsText", strHighLimit.Replace(".", EXTRA_TEXT_DICTIONARY[DecimalSeparator]));


                string fullDescription = string.Format(EXTRA_TEXT_DICTIONARY[Tooltip],
                                                       printName, strLowLimit, strHighLimit, sStatisticUnit);

                // Every "." in these texts is replaced with the language's decimal separator,
                // including any period that is not part of a number.
                processSpecEntryWithUnit["specShortEntryName"] = shortName.Replace(".", EXTRA_TEXT_DICTIONARY[DecimalSeparator]);
                processSpecEntryWithUnit["specEntryName"] = entryName.Replace(".", EXTRA_TEXT_DICTIONARY[DecimalSeparator]);
                processSpecEntryWithUnit["specEntryNameForPrint"] = printName.Replace(".", EXTRA_TEXT_DICTIONARY[DecimalSeparator]);
                processSpecEntryWithUnit["specFullDetail"] = fullDescription.Replace(".", EXTRA_TEXT_DICTIONARY[DecimalSeparator]);
                // specUnit holds the PWI unit, which differs from the statistic unit for rate
                // specs, where it is the unit-neutral text.
                processSpecEntryWithUnit["specUnit"] = sPWIUnit;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }
        }

        /// <summary>
        /// Rounds to a whole number and prepends one space for each power of ten from 10^(length−1)
        /// down to 10 that the value is below. With length 3: 7 gives "  7", 45 gives " 45", 150
        /// gives "150", and 1234 gives "1234" with no truncation. A missing value of −1 gives "
        /// -1".
        /// </summary>
        private string ToFixedLengthString(float f, int length)
        {
            string str = String.Format("{0:F0}", f);
            for (int i = length - 1; i >= 1; i--)
            {
                int digits = (int)Math.Pow(10, i);
                if (f < digits)
                {
                    str = " " + str;
                }
                else
                {
                    break;
                }
            }
            return str;
        }

        /// <summary>
        /// Uses the stored target when ProcessSpecInputTargetValid equals 1 and the spec is not the
        /// within-peak type. Otherwise it returns the midpoint of the low and high limits, e.g. 1.0
        /// and 3.0 give 2.0; if both limits are missing, each reads −1 and the result is −1.
        /// </summary>
        private float GetTargetValue(JToken processSpecEntryWithUnit)
        {
            eSpecType spec = (eSpecType)ReadValue<int>(processSpecEntryWithUnit["specType"], 0);
            if (GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputTargetValid") == 1 && spec != eSpecType.eTimeWithinPeakTemperature)
            {
                return GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputTargetLimits");
            }
            else
            {
                float lowTemperature = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputLowLimits");
                float highTemperature = GetStatisticInfoValue((JArray)processSpecEntryWithUnit["statisticInformationTable"], "ProcessSpecInputHighLimits");
                return (lowTemperature + highTemperature) / 2;
            }
        }

        /// <summary>
        /// Converts one value by spec family in the current direction: absolute temperatures get
        /// the offset conversion, rates the relative one, and time-to-preheat the seconds/minutes
        /// conversion. The other time specs and any type not listed are returned unchanged, because
        /// their durations stay in seconds.
        /// </summary>
        public float SpecUnitConvert(eSpecType specType, float value){
            float retValue;
            switch(specType){
                case eSpecType.eEntranceTemperature:
                case eSpecType.ePeakTemperature:
                case eSpecType.eMaxExitTempInGivenRange:
                case eSpecType.eMTP:
                case eSpecType.eSolderWaveTemperature:
                case eSpecType.eTargetTvsTTime2:
                case eSpecType.eFatTemperature:
                case eSpecType.eTargetTvsTTime:
                  retValue =this.ConvertStandardTemperature(value);
                  break;
                case eSpecType.eTotalTimeAbove1PlusFallingTime23:
                case eSpecType.eMaxTemperature:
                case eSpecType.eSoakTime:
                case eSpecType.ePreheatTime:
                case eSpecType.eTimeBetweenFalling34:
                case eSpecType.eTimeTemperature1AndTemperature2:
                case eSpecType.eTimeBetweenTemperature1AndTemperature2:
                case eSpecType.eTotalReflowTime:
                case eSpecType.eTimeWithinPeakTemperature:
                  retValue = value;
                  break;

                case eSpecType.eMaxRisingSlope:
                case eSpecType.eMaxFallingSlope:
                case eSpecType.eSlopeBetweenTemperature1AndTemperature2:
                case eSpecType.eSlopeRampUp:
                case eSpecType.eSlopeRampDown:
                case eSpecType.eRampAnyTwoTimes:
                    retValue =this.ConvertStandardTemperatureRelative(value);
                    break;
                case eSpecType.eTimeToPreHeatTemp:
                    retValue = this.ConvertTimeUnit(value);
                    break;
                default:
                    retValue = value;
                    break;
            }

            return retValue;
        }

        /// <summary>
        /// Dispose                                                                                                           
        /// Releases all the resources used by the object
        /// </summary>        
        public void Dispose()
        {
            GC.Collect();
            GC.SuppressFinalize(this);
        }
    }
}
