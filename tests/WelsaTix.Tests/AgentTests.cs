/*
 * Drives the tray menu, the autostart toggle and the settings dialog in-process and checks their
 * visible and saved effects. Parallel test runs are turned off for the whole assembly, since these
 * tests and the API client tests change process-wide environment variables and the per-user
 * registry. The constructor sets XDG_CONFIG_HOME to a temporary folder before each test.
 */
using Microsoft.Win32;
using WelsaTix.Agent;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AgentTests
{
    public AgentTests() => Environment.SetEnvironmentVariable(
        "XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "welsatix-tests"));

    [Theory]
    [InlineData("en", "Open ticket", "Branch: not set")]
    [InlineData("he", "פתיחת קריאה", "סניף: לא הוגדר")]
    public void StartBuildsTrayMenuInChosenLanguage(string language, string openTicket, string branch)
    {
        var tray = new TrayApplicationContext(new AppSettings { UiLanguage = language });
        var items = tray.TrayIcon.ContextMenuStrip.Items;
        Assert.Equal(openTicket, items[0].Text);
        Assert.Equal(new AgentStrings(language).ComputerLabel(Environment.MachineName), items[4].Text);
        Assert.Equal(branch, items[5].Text);
        Assert.False(items[4].Enabled || items[5].Enabled);
        var exited = false;
        tray.ThreadExit += (_, _) => exited = true;
        // Index 9 is Exit; clicking it must raise ThreadExit and hide the icon through
        // ExitThreadCore.
        items[9].PerformClick();
        Assert.True(exited && !tray.TrayIcon.Visible);
    }

    [Fact]
    public void StartWithWindowsWritesAndRemovesRunValue()
    {
        const string runKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";
        // The existing Run value is recorded so the finally block can put it back after the two
        // clicks remove it.
        var before = Registry.GetValue(runKey, "WelsaTix", null);
        var tray = new TrayApplicationContext(new AppSettings());
        var item = tray.TrayIcon.ContextMenuStrip.Items[7];
        try
        {
            // The first click is expected to check the item and write the quoted executable path;
            // the second unchecks it and removes the value.
            item.PerformClick();
            Assert.Equal($"\"{Application.ExecutablePath}\"", Registry.GetValue(runKey, "WelsaTix", null));
            Assert.True(AppSettings.Load().StartWithWindows);
            item.PerformClick();
            Assert.Null(Registry.GetValue(runKey, "WelsaTix", null));
        }
        finally
        {
            tray.ExitThread();
            if (before is not null)
            {
                Registry.SetValue(runKey, "WelsaTix", before);
            }
        }
    }

    [Fact]
    public void SettingsDialogSavesValidInputToFile()
    {
        // With the settings file deleted, the test expects Load to give an empty key and language
        // index 0.
        File.Delete(AppSettings.FilePath);
        using var form = new SettingsForm(AppSettings.Load(), new AgentApiClient(), setup: true);
        Assert.Equal(("", 0), (form.KeyBox.Text, form.LanguageBox.SelectedIndex));
        (form.KeyBox.Text, form.NameBox.Text, form.PhoneBox.Text, form.EmailBox.Text, form.LanguageBox.SelectedIndex) =
            (" key-1 ", "Al", " 123456 ", "a@b.c", 2);
        // Index 2 is expected to save as "he", and the padded key and phone must come back
        // trimmed.
        Assert.Null(form.TryApply());
        var saved = AppSettings.Load();
        Assert.Equal(("key-1", "Al", "123456", "a@b.c", "he"),
            (saved.AgentKey, saved.ClientName, saved.ClientPhone, saved.ClientEmail, saved.UiLanguage));
    }

    [Theory]
    [InlineData(" ", "Ann", "555123", "Agent key required")]
    [InlineData("key-1", " A ", "555123", "Name required")]
    [InlineData("key-1", "Ann", " 12345 ", "Phone required")]
    public void SettingsDialogRejectsBadInput(string key, string name, string phone, string title)
    {
        var settings = new AppSettings { UiLanguage = "en" };
        using var form = new SettingsForm(settings, new AgentApiClient(), setup: false);
        (form.KeyBox.Text, form.NameBox.Text, form.PhoneBox.Text) = (key, name, phone);
        Assert.Equal(title, form.TryApply()?.Title);
        // Concatenating null or empty values gives "", so this checks that a rejected dialog wrote
        // neither key nor name.
        Assert.Equal("", settings.AgentKey + settings.ClientName);
    }
}
