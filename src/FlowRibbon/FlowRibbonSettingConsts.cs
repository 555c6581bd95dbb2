namespace Autodesk.Ribbon.FlowRibbon
{
    /// <summary>
    /// Defines recognized pushbutton settings in FlowRibbon </summary>
    public sealed class FlowRibbonSettingConsts
    {
        #region Public API

        /// <summary>
        /// Large resizing pushbutton </summary>
        public const string SETTING_VALUE_LARGE = "Large";

        /// <summary>
        /// Standard resizing pushbutton </summary>
        public const string SETTING_VALUE_STANDARD = "Standard";

        #endregion
    }
}
