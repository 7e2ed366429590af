/*
 * Copies the screen area covered by the game's main window, or the whole desktop across all
 * monitors, into a PNG in a Screenshots folder beside the program and returns the file's path. The
 * window is found from the process id and its rectangle picks what to copy. GDI's BitBlt copies
 * those pixels into an off-screen bitmap, which WPF converts and encodes as PNG. The GDI objects
 * are released in reverse order in a finally block, whether or not the copy succeeds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace FM26Studio.Services
{
    /// <summary>
    /// Saves a PNG of the game's window, or of the whole screen when the game has no window.
    /// </summary>
    public static class ScreenCaptureService
    {
        /// <summary>
        /// Sequential layout keeps the four ints in the order GetWindowRect fills them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        [DllImport("user32.dll")] private static extern bool GetWindowRect(nint hWnd, out RECT rect);
        [DllImport("user32.dll")] private static extern int GetSystemMetrics(int index);
        [DllImport("user32.dll")] private static extern nint GetDC(nint hWnd);
        [DllImport("user32.dll")] private static extern int ReleaseDC(nint hWnd, nint hdc);
        [DllImport("gdi32.dll")] private static extern nint CreateCompatibleDC(nint hdc);
        [DllImport("gdi32.dll")] private static extern nint CreateCompatibleBitmap(nint hdc, int width, int height);
        [DllImport("gdi32.dll")] private static extern nint SelectObject(nint hdc, nint obj);
        [DllImport("gdi32.dll")] private static extern bool BitBlt(nint dest, int x, int y, int width, int height, nint src, int srcX, int srcY, uint rop);
        [DllImport("gdi32.dll")] private static extern bool DeleteObject(nint obj);
        [DllImport("gdi32.dll")] private static extern bool DeleteDC(nint hdc);

        /// <summary>
        /// The origin and size of the virtual screen spanning every monitor; the origin is negative
        /// when a monitor sits left of or above the primary one.
        /// </summary>
        private const int SM_XVIRTUALSCREEN = 76, SM_YVIRTUALSCREEN = 77, SM_CXVIRTUALSCREEN = 78, SM_CYVIRTUALSCREEN = 79;
        private const uint SRCCOPY = 0x00CC0020;

        /// <summary>
        /// The path of the saved image, or null when nothing could be captured.
        /// </summary>
        public static string? CaptureGameOrScreen(int processId)
        {
            try
            {
                RECT r = default;
                nint window = IntPtr.Zero;
                if (processId > 0)
                {
                    // GetProcessById throws ArgumentException when no process has the id; the
                    // window then stays zero and the desktop is captured.
                    try { window = Process.GetProcessById(processId).MainWindowHandle; } catch (ArgumentException) { }
                }
                // Fallback example: a 1280x1024 monitor left of a 1920x1080 primary gives Left
                // -1280, Top 0, Right 1920, Bottom 1080.
                if (window == IntPtr.Zero || !GetWindowRect(window, out r) || r.Right <= r.Left || r.Bottom <= r.Top)
                {
                    r.Left = GetSystemMetrics(SM_XVIRTUALSCREEN);
                    r.Top = GetSystemMetrics(SM_YVIRTUALSCREEN);
                    r.Right = r.Left + GetSystemMetrics(SM_CXVIRTUALSCREEN);
                    r.Bottom = r.Top + GetSystemMetrics(SM_CYVIRTUALSCREEN);
                }
                int width = r.Right - r.Left, height = r.Bottom - r.Top;
                if (width <= 0 || height <= 0) return null;

                // The screen DC works in screen coordinates, so the window rectangle can be used
                // directly as the source.
                nint screen = GetDC(IntPtr.Zero);
                nint memory = CreateCompatibleDC(screen);
                nint bitmap = CreateCompatibleBitmap(screen, width, height);
                // The previous object is kept so it can be selected back before the bitmap is
                // deleted.
                nint old = SelectObject(memory, bitmap);
                try
                {
                    if (!BitBlt(memory, 0, 0, width, height, screen, r.Left, r.Top, SRCCOPY)) return null;
                    // The pixels are copied into the BitmapSource, so the HBITMAP can be deleted
                    // in the finally block afterwards.
                    var source = Imaging.CreateBitmapSourceFromHBitmap(bitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                    string folder = Path.Combine(AppContext.BaseDirectory, "Screenshots");
                    Directory.CreateDirectory(folder);
                    // Names go down to the second, so two captures in the same second write the
                    // same file and the second overwrites the first.
                    string path = Path.Combine(folder, $"capture_{DateTime.Now:yyyyMMdd_HHmmss}.png");
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(source));
                    using (var file = File.Create(path)) encoder.Save(file);
                    return path;
                }
                finally
                {
                    SelectObject(memory, old);
                    DeleteObject(bitmap);
                    DeleteDC(memory);
                    ReleaseDC(IntPtr.Zero, screen);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including creating the folder or writing the file, yields null.
                Debug.WriteLine($"[Capture] failed: {ex.Message}");
                return null;
            }
        }
    }
}
