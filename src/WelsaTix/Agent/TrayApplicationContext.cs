/*
 * Runs the agent as a notification-area icon whose context menu drives every action: opening a
 * ticket portal, listing tickets by phone, fetching and launching a remote client, toggling
 * autostart, settings and exit. It shares one AppSettings instance with SettingsForm, which edits
 * and saves it, and one AgentApiClient for all server calls. The menu is rebuilt after settings
 * are saved, so the language updates, and after a ticket session returns a branch name.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace WelsaTix.Agent;

internal sealed class TrayApplicationContext : ApplicationContext
{
    private readonly AppSettings _settings;
    private readonly AgentApiClient _apiClient = new();
    private string? _branchName;

    public TrayApplicationContext(AppSettings settings)
    {
        _settings = settings;
        BuildMenu();
    }

    internal NotifyIcon TrayIcon { get; } = new() { Icon = SystemIcons.Application, Visible = true };

    /// <summary>
    /// A new instance is built on each access from the current UiLanguage; methods copy it to a
    /// local once, so one action's messages stay in one language.
    /// </summary>
    private AgentStrings Strings => new(_settings.UiLanguage);

    /// <summary>
    /// Only OK means TryApply saved new values, so only then is the menu rebuilt; the using
    /// disposes the dialog either way.
    /// </summary>
    public void ShowSettings(bool setup)
    {
        using var form = new SettingsForm(_settings, _apiClient, setup);
        if (form.ShowDialog() == DialogResult.OK)
        {
            BuildMenu();
        }
    }

    /// <summary>
    /// CreateSubKey opens the per-user Run key or creates it. The executable path is quoted so a
    /// path with spaces stays one command, and DeleteValue with false ignores a missing value. The
    /// flag is saved after the registry write.
    /// </summary>
    private void SetStartWithWindows(bool enabled)
    {
        using (var runKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
        {
            if (enabled)
            {
                runKey.SetValue("WelsaTix", $"\"{Application.ExecutablePath}\"");
            }
            else
            {
                runKey.DeleteValue("WelsaTix", false);
            }
        }

        _settings.StartWithWindows = enabled;
        _settings.Save();
    }

    private static void Open(string target)
    {
        if (Environment.OSVersion.Platform == PlatformID.Unix)
        {
            Process.Start("xdg-open", $"\"{target}\"");
        }
        else
        {
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }
    }

    protected override void ExitThreadCore()
    {
        TrayIcon.Visible = false;
        TrayIcon.Dispose();
        base.ExitThreadCore();
    }

    /// <summary>
    /// Item order is fixed, and tests index into it: 0 open ticket, 4 computer, 5 branch, 7
    /// autostart, 9 exit. The old menu is disposed only after the new one is attached.
    /// </summary>
    private void BuildMenu()
    {
        var strings = Strings;
        var menu = new ContextMenuStrip();
        menu.Items.Add(strings.OpenTicket, null, async (_, _) => await OpenTicketAsync());
        menu.Items.Add(strings.MyTickets, null, async (_, _) => await OpenMyTicketsAsync());
        menu.Items.Add(strings.TikTakRemote, null, async (_, _) => await StartRemoteAsync());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(new ToolStripMenuItem(strings.ComputerLabel(Environment.MachineName)) { Enabled = false });
        menu.Items.Add(new ToolStripMenuItem(strings.BranchLabel(_branchName ?? strings.BranchNotSet)) { Enabled = false });
        menu.Items.Add(new ToolStripSeparator());
        // CheckOnClick flips Checked before Click fires, so the handler receives the new state.
        menu.Items.Add(new ToolStripMenuItem(strings.StartWithWindows, null, (sender, _) =>
            SetStartWithWindows(((ToolStripMenuItem)sender!).Checked))
        {
            CheckOnClick = true,
            Checked = _settings.StartWithWindows
        });
        menu.Items.Add(strings.Settings, null, (_, _) => ShowSettings(setup: false));
        menu.Items.Add(strings.Exit, null, (_, _) => ExitThread());

        var oldMenu = TrayIcon.ContextMenuStrip;
        TrayIcon.ContextMenuStrip = menu;
        TrayIcon.Text = strings.AppTitle;
        oldMenu?.Dispose();
    }

    private async Task OpenTicketAsync()
    {
        var strings = Strings;
        TrayIcon.ShowBalloonTip(3000, strings.AppTitle, strings.OpeningTicket, ToolTipIcon.Info);
        var systemInfo = $"{Environment.OSVersion}, {(Environment.Is64BitOperatingSystem ? 64 : 32)}-bit, {Environment.UserName}";
        // Only a successful session carries a branch name; it is kept and the menu rebuilt so the
        // disabled branch item shows it.
        if (await OpenPortalAsync(() => _apiClient.CreateSessionAsync(_settings, Environment.MachineName, systemInfo, CancellationToken.None)) is { } session)
        {
            _branchName = session.BranchName;
            BuildMenu();
        }
    }

    private async Task OpenMyTicketsAsync()
    {
        if (PromptPhone(Strings) is { } phone)
        {
            await OpenPortalAsync(() => _apiClient.CreateClientTicketsSessionAsync(_settings, phone, CancellationToken.None));
        }
    }

    /// <summary>
    /// Turns any failure, whether from the request or from launching the portal URL, into an error
    /// box and null, so callers need no handler of their own.
    /// </summary>
    private async Task<AgentSession?> OpenPortalAsync(Func<Task<AgentSession>> createSession)
    {
        try
        {
            var session = await createSession();
            Open(session.PortalUrl.AbsoluteUri);
            return session;
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message, Strings.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return null;
        }
    }

    /// <summary>
    /// The box is prefilled with the saved phone, and OK is refused while it is blank. The trimmed
    /// number is returned but not stored in settings; Cancel returns null, and OpenMyTicketsAsync
    /// then sends nothing.
    /// </summary>
    private string? PromptPhone(AgentStrings strings)
    {
        using var form = new Form
        {
            Text = strings.PhonePromptTitle,
            StartPosition = FormStartPosition.CenterScreen,
            ClientSize = new Size(300, 90)
        };
        var phoneBox = new TextBox { Text = _settings.ClientPhone, Bounds = new Rectangle(90, 12, 195, 23) };
        form.Controls.AddRange([new Label { Text = strings.PhonePromptLabel, Bounds = new Rectangle(12, 15, 75, 20) }, phoneBox]);
        SettingsForm.AddButtons(form, strings.PhonePromptOpen, strings.Cancel, () =>
            string.IsNullOrWhiteSpace(phoneBox.Text) ? (strings.PhonePromptTitle, strings.PhonePromptRequiredBody) : null);
        return form.ShowDialog() == DialogResult.OK ? phoneBox.Text.Trim() : null;
    }

    private async Task StartRemoteAsync()
    {
        var strings = Strings;
        try
        {
            var downloadUrl = await _apiClient.GetRemoteClientDownloadUrlAsync(_settings, CancellationToken.None);
            // CreateDirectory returns the folder whether or not it exists. The file keeps the
            // URL's last path segment, so a URL ending in /tool.exe is saved there as tool.exe,
            // replacing an earlier download.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "WelsaTix")).FullName;
            var file = Path.Combine(folder, Path.GetFileName(downloadUrl.LocalPath));
            using (var httpClient = new HttpClient())
            {
                File.WriteAllBytes(file, await httpClient.GetByteArrayAsync(downloadUrl));
            }

            Open(file);
            TrayIcon.ShowBalloonTip(3000, strings.RemoteReadyTitle, strings.RemoteReadyBody, ToolTipIcon.Info);
        }
        catch (Exception exception)
        {
            TrayIcon.ShowBalloonTip(5000, strings.RemoteFailedTitle, strings.RemoteFailedBody(exception.Message), ToolTipIcon.Error);
        }
    }
}
