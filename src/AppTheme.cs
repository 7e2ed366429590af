using System.Windows;
using System.Windows.Markup;

namespace FM26Studio
{
    /// <summary>
    /// All selectable app themes.
    /// </summary>
    public enum AppTheme
    {
        /// <summary>
        /// Member order fixes the underlying values, 0 through 3.
        /// </summary>
        Dark,
        Light,
        Medium,
        StudioCompact
    }
}
