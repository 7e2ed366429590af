using System.Windows;
using System.Windows.Threading;
using System.IO;

namespace FM26Studio;
/// <summary>
/// Primary application kernel containing the centralized, cross-thread exception handler and startup lifecycle managers.
/// Ensures that any unhandled exceptions or dispatcher crashes are logged to a runtime crashreport file (crash.log).
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Registered in the constructor so failures before OnStartup are still logged. This handler
    /// writes the file only and shows no dialog.
    /// </summary>
    public App()
    {
        // Intercept background worker thread exceptions
        AppDomain.CurrentDomain.UnhandledException += (s, args) =>
        {
            if (args.ExceptionObject is Exception ex)
            {
                try {
                    // crash.log is relative to the working directory and rewritten each time.
                    // Write errors are swallowed so logging cannot raise a second exception.
                    File.WriteAllText("crash.log", $"App Crash:\n{ex}\n\nInner:\n{ex.InnerException}");
                } catch { }
            }
        };
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Intercept dispatcher UI thread exceptions safely without immediate window closure
        DispatcherUnhandledException += (s, args) =>
        {
            try {
                File.WriteAllText("crash.log", $"Dispatcher Error:\n{args.Exception}\n\nInner:\n{args.Exception.InnerException}");
            } catch { }
            MessageBox.Show($"Dispatcher Error:\n{args.Exception}", "FM26Studio Runtime Crash", MessageBoxButton.OK, MessageBoxImage.Error);
            // Prevent app from completely crashing/closing instantly
            args.Handled = true;
        };

        // Both AppDomain handlers run in the order they were added, so this one's text overwrites
        // the constructor's in crash.log.
        AppDomain.CurrentDomain.UnhandledException += (s, args) =>
        {
            if (args.ExceptionObject is Exception ex)
            {
                try {
                    File.WriteAllText("crash.log", $"AppDomain Error:\n{ex}\n\nInner:\n{ex.InnerException}");
                } catch { }
                MessageBox.Show($"AppDomain Error:\n{ex}", "FM26Studio Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        };
    }
}
