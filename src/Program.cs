/*
 * Loads saved settings, builds the tray context, opens setup first when settings are unconfigured
 * or lack client contact, then runs the message loop.
 */
using WelsaTix.Agent;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        var settings = AppSettings.Load();
        var tray = new TrayApplicationContext(settings);
        if (!settings.IsConfigured || !settings.HasClientContact)
        {
            tray.ShowSettings(setup: true);
        }

        Application.Run(tray);
    }
}
