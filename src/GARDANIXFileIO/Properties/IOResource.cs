/*
 * Names used to look up settings: an INI section with its Cpk keys, and XML tags matching
 * XMLConfig's root, section and key levels.
 */
namespace GARDANIXFileIO.Properties
{
    public static class IOResource
    {
        // gardanix.ini: section and keys of the Cpk settings
        public const string GARDANIX_RPI2 = "RPI2";
        public const string GARDANIX_CPK_CALC_WHOLE = "CpkCalcWhole";
        public const string USE_RPI_CPK_CALCULATION_METHOD = "UseRPICpkCalculationMethod";
        public const string MIN_NUMBER_OF_BOARD_TO_INCLUDE_IN_CPK = "MinNumberOfBoardToIncludeInCpk";
        public const string MAX_NUMBER_OF_BOARD_TO_INCLUDE_IN_CPK = "MaxNumberOfBoardToIncludeInCpk";

        // GARDANIXConfig.kiccfg: XML tags of the database names
        public const string TAG_KICCONFIG = "KICConfig";
        /// <summary>
        /// XML element names match with case, unlike the INI section and key names, which IniFile
        /// compares without case.
        /// </summary>
        public const string TAG_DBCONFIG = "DBConfig";
        public const string TAG_SUMNAME = "SummaryDBName";
        public const string TAG_DETAILNAME = "DetailDBName";
    }
}
