/*
 * Reads and writes application settings: login timeout, default and available languages, measure
 * units, a refresh interval and an LDO flag. These live in INI files under the application's Log
 * folder, with a JSON global settings file beside them. The default language and the language list
 * are cached in static fields, so the first read fills them for every instance and later reads
 * skip the files. Several getters write a default back when a key is missing, so a read can also
 * create settings. GetUserSettingData merges those cached values into a user's stored JSON.
 */
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using GARDANIX.Web.Migrations;
using GARDANIX.Web.Utility;
using GARDANIXFileIO.INI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace GARDANIX.Web.Models.Business
{
    public class ConfigModel : UserSettingManager
    {
        /// <summary>
        /// Static cache shared by all instances; empty means not loaded yet.
        /// </summary>
        private static string System_Default_Language = string.Empty;

        /// <summary>
        /// Static cache of the language list; null until GetListLanguage first reads it, after
        /// which the file is not reread in this process.
        /// </summary>
        private static List<string> lstLanguage = null;

        protected static readonly string KICHUB_SETTING_PATH = @"\Log\KICHUB.setting";

        private static readonly string LANGUAGE_PATH = @"\Log\Language.kiccfg";

        /// <summary>
        /// Inclusive bounds, in minutes, for a timeout accepted by CheckAndSetLoginTimeoutConfig;
        /// values outside them keep the stored timeout.
        /// </summary>
        private const int MIN_MINUTES_TO_TIMEOUT = 5;
        private const int MAX_MINUTES_TO_TIMEOUT = 3000;

        private readonly IniFile gardanixHUBSetting = new IniFile(AppDomain.CurrentDomain.BaseDirectory + KICHUB_SETTING_PATH);
        private readonly IniFile languageSetting = new IniFile(AppDomain.CurrentDomain.BaseDirectory + LANGUAGE_PATH);

        private readonly string GlobalSettingFile = AppDomain.CurrentDomain.BaseDirectory + @"/Log/GlobalSetting.kiccfg";
        public ConfigModel()
        {
        }

        public ConfigModel(string conn)
            : base(conn)
        {

        }

        public ConfigModel(GardanixContext ctx)
            : base(ctx)
        {

        }

        /// <summary>
        /// Refresh tokens are removed and awaited one by one inside the repository scope before the
        /// app domain is unloaded, so no stored token survives the restart and existing logins
        /// cannot be renewed.
        /// </summary>
        public async Task RestartAndCleanServer()
        {
            // force close connection.
            using (var repo = new GardanixRepository())
            {
                var tokenList = repo.GetAllRefreshTokens();

                foreach (var item in tokenList)
                {
                    await repo.RemoveRefreshToken(item);
                }
            }
            // Unload current app domain
            HttpRuntime.UnloadAppDomain();
        }

        /// <summary>
        /// Returns the LoginTimeout key as stored. A missing, non-numeric or zero value falls back
        /// to Configuration.DEFAULT_LOGIN_TIMEOUT, and the result is always written back. Example:
        /// the key is absent, loginTimeout stays 0, and the default is used and saved.
        /// </summary>
        public int GetLoginTimeoutConfigFromIni()
        {

            int loginTimeout = 0;
            var valueInIni = gardanixHUBSetting.IniReadValue("Global", "LoginTimeout");

            if (!string.IsNullOrEmpty(valueInIni))
            {
                int.TryParse(valueInIni, out loginTimeout);
            }

            if (loginTimeout == 0)
            {
                loginTimeout = Configuration.DEFAULT_LOGIN_TIMEOUT;
            }

            gardanixHUBSetting.IniWriteValue("Global", "LoginTimeout", loginTimeout.ToString());

            return loginTimeout;
        }

        /// <summary>
        /// Derives minutes from the first client's refresh-token lifetime in seconds by integer
        /// division, then records it through CheckAndSetLoginTimeoutConfig, whose result is
        /// ignored. Example: 1800 seconds gives 30 minutes, which is in range, so 1800 is written
        /// back. 90 seconds gives 1 minute, which is below the minimum, so the stored 90 is written
        /// unchanged.
        /// </summary>
        public int GetLoginTimeoutConfigFromSystem()
        {
            var timeoutInMinutes = _ctx.Clients.FirstOrDefault().RefreshTokenLifeTime / 60;
            CheckAndSetLoginTimeoutConfig(timeoutInMinutes);
            return timeoutInMinutes;
        }

        /// <summary>
        /// Converts an in-range minute value to seconds and reports whether it differs from the
        /// first client's stored lifetime. The database is only read; the INI LoginTimeout key is
        /// written in seconds in every case. Example: 12.5 minutes becomes 750 seconds, which
        /// against a stored 600 returns true.
        /// </summary>
        public bool CheckAndSetLoginTimeoutConfig(float timeoutInMinutes)
        {
            bool loginTimeoutChanged = false;
            int timeoutInSeconds = 0;
            using (GardanixContext ctx = new GardanixContext())
            {
                var oldTimeoutConfigInSecond = ctx.Clients.FirstOrDefault().RefreshTokenLifeTime;

                if (timeoutInMinutes >= MIN_MINUTES_TO_TIMEOUT && timeoutInMinutes <= MAX_MINUTES_TO_TIMEOUT)
                {
                    timeoutInSeconds = (int)(timeoutInMinutes * 60);
                }
                else
                {
                    timeoutInSeconds = oldTimeoutConfigInSecond;
                }

                if (timeoutInSeconds != oldTimeoutConfigInSecond)
                {
                    loginTimeoutChanged = true;
                }
            }

            gardanixHUBSetting.IniWriteValue("Global", "LoginTimeout", timeoutInSeconds.ToString());

            return loginTimeoutChanged;
        }

        /// <summary>
        /// An empty cache triggers one INI read, a missing key becomes en-US, and the value is
        /// written back before being cached for all instances.
        /// </summary>
        public string GetSystemDefaultLanguage()
        {
            if (string.IsNullOrEmpty(System_Default_Language))
            {
                var value = gardanixHUBSetting.IniReadValue("Language", "SystemDefaultLanguage");
                if (string.IsNullOrEmpty(value))
                {
                    value = "en-US";
                }
                gardanixHUBSetting.IniWriteValue("Language", "SystemDefaultLanguage", value);
                System_Default_Language = value;
            }

            return System_Default_Language;
        }

        /// <summary>
        /// Static entry point; it creates a short-lived ConfigModel only to fill the shared cache,
        /// then returns that cache.
        /// </summary>
        public static string GetSystemLanguage()
        {
            if (string.IsNullOrEmpty(System_Default_Language))
            {
                using (var model = new ConfigModel())
                {
                    model.GetSystemDefaultLanguage();
                }
            }
            return System_Default_Language;
        }

        /// <summary>
        /// Reads NumberLanguages, then Language1 through LanguageN, so NumberLanguages=2 reads
        /// Language1 and Language2. int.Parse throws if the count is missing or not a number. A
        /// count of zero or less gives an empty list.
        /// </summary>
        public List<string> GetListLanguage()
        {
            if (lstLanguage == null)
            {
                var languages = new List<string>();
                int numberOfLanguage = int.Parse(this.languageSetting.IniReadValue("Language", "NumberLanguages"));
                for (int i = 1; i <= numberOfLanguage; i++)
                {
                    string language = this.languageSetting.IniReadValue("Language", "Language" + i);
                    languages.Add(language);
                }
                lstLanguage = languages;
            }

            return lstLanguage;
        }

        /// <summary>
        /// Updates the shared cache and the INI together, so GetSystemDefaultLanguage returns the
        /// new value without rereading the file.
        /// </summary>
        public void SetSystemDefaultLanguage(string language)
        {
            System_Default_Language = language;
            gardanixHUBSetting.IniWriteValue("Language", "SystemDefaultLanguage", language);
        }

        /// <summary>
        /// Parses the stored JSON, starting a new object when the text is empty, and ensures a
        /// system section. It adds language and listLanguage only where absent, so a stored
        /// {"system":{"language":"de-DE"}} keeps de-DE. The defaults come from the static caches,
        /// so GetSystemDefaultLanguage and GetListLanguage are expected to have run first.
        /// </summary>
        public string GetUserSettingData(string userName)
        {
            var settingData = GetUserSetting(userName).settingData;
            JObject jSettingData;
            if (string.IsNullOrEmpty(settingData))
            {
                jSettingData = new JObject();
            }
            else
            {
                jSettingData = JObject.Parse(settingData);
            }

            if (jSettingData["system"] == null)
            {
                jSettingData["system"] = new JObject();
            }
            if (jSettingData["system"]["language"] == null)
            {
                jSettingData["system"]["language"] = System_Default_Language;
            }
            if (jSettingData["system"]["listLanguage"] == null)
            {
                jSettingData["system"]["listLanguage"] = JArray.FromObject(lstLanguage);
            }

            settingData = jSettingData.ToString();
            return settingData;
        }

        /// <summary>
        /// Each unit defaults to 0 when its key is missing or not an integer; nothing is written
        /// back.
        /// </summary>
        public void GetMeasureUnits(out int distanceUnit, out int temperatureUnit, out int conveyorSpeedUnit, out int weightUnit)
        {
            distanceUnit = 0;
            int value;
            var unitInIni = gardanixHUBSetting.IniReadValue("Unit", "Distance");
            if (!string.IsNullOrEmpty(unitInIni) && int.TryParse(unitInIni, out value))
            {
                distanceUnit = value;
            }
            temperatureUnit = 0;
            unitInIni = gardanixHUBSetting.IniReadValue("Unit", "Temperature");
            if (!string.IsNullOrEmpty(unitInIni) && int.TryParse(unitInIni, out value))
            {
                temperatureUnit = value;
            }
            conveyorSpeedUnit = 0;
            unitInIni = gardanixHUBSetting.IniReadValue("Unit", "ConveyorSpeed");
            if (!string.IsNullOrEmpty(unitInIni) && int.TryParse(unitInIni, out value))
            {
                conveyorSpeedUnit = value;
            }
            weightUnit = 0;
            unitInIni = gardanixHUBSetting.IniReadValue("Unit", "Weight");
            if (!string.IsNullOrEmpty(unitInIni) && int.TryParse(unitInIni, out value))
            {
                weightUnit = value;
            }
        }

        public void SetMeasureUnits(int distanceUnit, int temperatureUnit, int conveyorSpeedUnit, int weightUnit)
        {
            gardanixHUBSetting.IniWriteValue("Unit", "Distance", distanceUnit.ToString());
            gardanixHUBSetting.IniWriteValue("Unit", "Temperature", temperatureUnit.ToString());
            gardanixHUBSetting.IniWriteValue("Unit", "ConveyorSpeed", conveyorSpeedUnit.ToString());
            gardanixHUBSetting.IniWriteValue("Unit", "Weight", weightUnit.ToString());
        }

        /// <summary>
        /// Publishes the INI units in the process-wide MyStatic.GlobalMeasureUnits, so a
        /// SetMeasureUnits call reaches other code only after this runs.
        /// </summary>
        public void ApplyMeasureUnits()
        {
            int distanceUnit;
            int temperatureUnit;
            int conveyorSpeedUnit;
            int weightUnit;
            GetMeasureUnits(out distanceUnit, out temperatureUnit, out conveyorSpeedUnit, out weightUnit);
            MyStatic.GlobalMeasureUnits = new MeasureUnit
            {
                ConveyorSpeed = conveyorSpeedUnit,
                Distance = distanceUnit,
                Temperature = temperatureUnit,
                Weight = weightUnit
            };
        }

        /// <summary>
        /// Reads the language file, not the main settings file, and falls back to 5000 when the key
        /// is missing or not an integer.
        /// </summary>
        public int GetDeltaTimeToRefresh()
        {
            int value;
            return int.TryParse(languageSetting.IniReadValue("Global", "DeltaTimeToRefresh"), out value) ? value : 5000;
        }

        public void SetDeltaTimeToRefresh(int deltaTimeToRefresh)
        {
            this.languageSetting.IniWriteValue("Global", "DeltaTimeToRefresh", deltaTimeToRefresh.ToString());
        }

        /// <summary>
        /// Defaults to 1, but saves that default only when the key is missing or empty. A present
        /// but non-numeric value such as abc returns 1 and stays in the file.
        /// </summary>
        public int GetUsingLDO()
        {
            var ldoInIni = gardanixHUBSetting.IniReadValue("Global", "UsingLDO");

            var noLDO = string.IsNullOrEmpty(ldoInIni);

            int usingLDOValue;

            int usingLDO = int.TryParse(ldoInIni, out usingLDOValue) ? usingLDOValue : 1;

            if (noLDO)
            {
                SetUsingLDO(usingLDO);
            }

            return usingLDO;
        }

        public void SetUsingLDO(int usingLDO)
        {
            gardanixHUBSetting.IniWriteValue("Global", "UsingLDO", usingLDO.ToString());
        }

        /// <summary>
        /// Returns a new empty object when the file is absent or empty, or when it deserializes to
        /// null; malformed JSON throws.
        /// </summary>
        public GlobalSettingData GetGlobalSettingData()
        {
            GlobalSettingData returnGlobalData = null;

            if (System.IO.File.Exists(GlobalSettingFile))
            {
                var objData = System.IO.File.ReadAllText(GlobalSettingFile);
                if (!string.IsNullOrEmpty(objData))
                {
                    returnGlobalData = JsonConvert.DeserializeObject<GlobalSettingData>(objData);
                }
            }

            if (returnGlobalData == null)
            {
                returnGlobalData = new GlobalSettingData();
            }

            return returnGlobalData;
        }

        public void SetGlobalSettingData(GlobalSettingData globalSettingData)
        {
            var objData = JsonConvert.SerializeObject(globalSettingData);
            System.IO.File.WriteAllText(GlobalSettingFile, objData);
        }

        /// <summary>
        /// Serialized with its property named singleDashboard.
        /// </summary>
        public class GlobalSettingData
        {

            [JsonProperty("singleDashboard")]
            public string SingleDashboard { get; set; }

            public GlobalSettingData()
            {

            }

            public GlobalSettingData(GlobalSettingData setting)
            {
                this.SingleDashboard = setting.SingleDashboard;
            }
        }
    }
}
