namespace Briveren.Client.Droid.Services
{
    /// <summary>
    /// Represents themes available to Android.
    /// </summary>
    public enum AndroidTheme
    {
        /// <summary>
        /// Specifies a theme that determines its value from its parent theme.
        /// </summary>
        Default,

        /// <summary>
        /// Values follow declaration order (0–3), so inserting a member renumbers those after it.
        /// </summary>
        HoloLight,

        HoloLightDarkActionBar,

        HoloDark
    }
}
