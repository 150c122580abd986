namespace GARDANIX.Web.Models.Business
{
    /// <summary>
    /// Define constant value for Models
    /// </summary>
    public class ModelDefine
    {
        /// <summary>
        /// Verbatim string keeps backslashes literal; the leading separator is part of the value.
        /// </summary>
        public const string GardanixHubSettingIniPath = @"\Log\KICHUB.setting";


    }
}
