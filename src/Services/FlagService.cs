using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FM26Studio.Services;

/// <summary>
/// Nation flags for the editors. The program ships no flag art, so every nation gets the same
/// blank placeholder image (Assets/Flags/placeholder.png).
/// </summary>
public static class FlagService
{
    private static ImageSource? _placeholder;

    public static ImageSource GetFlag(string nationName, ulong nationId = 0)
    {
        if (_placeholder == null)
        {
            var bmp = new BitmapImage(new Uri("pack://application:,,,/Assets/Flags/placeholder.png", UriKind.Absolute));
            // Frozen so the one shared image can be used from any thread.
            bmp.Freeze();
            _placeholder = bmp;
        }
        return _placeholder;
    }
}
