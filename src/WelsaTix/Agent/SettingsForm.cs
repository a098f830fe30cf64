/*
 * Edits the shared AppSettings in a modal dialog. The constructor lays out one labelled field per
 * row. OK runs TryApply, which validates the fields and writes them into the same settings object
 * it was given. OnLoad fills the read-only URL box from the server after the form appears. Other
 * dialogs reuse AddButtons to get OK and Cancel buttons that close only when a check returns no
 * error.
 */
namespace WelsaTix.Agent;

internal sealed class SettingsForm : Form
{
    private readonly AppSettings _settings;
    private readonly AgentApiClient _apiClient;
    private readonly AgentStrings _strings;

    public SettingsForm(AppSettings settings, AgentApiClient apiClient, bool setup)
    {
        _settings = settings;
        _apiClient = apiClient;
        _strings = new AgentStrings(settings.UiLanguage);
        Text = setup ? _strings.SetupTitle : _strings.SettingsTitle;
        StartPosition = FormStartPosition.CenterScreen;
        // ClientSize must be set before AddButtons, which places the buttons from it: with 460×250
        // they sit at y 212, below the last field, which ends at y 195.
        ClientSize = new Size(460, 250);

        KeyBox.Text = settings.AgentKey;
        NameBox.Text = settings.ClientName;
        PhoneBox.Text = settings.ClientPhone;
        EmailBox.Text = settings.ClientEmail;
        // Labels are added in the order of AgentUiLanguage.Options, so a list index equals an
        // option index; TryApply maps the selection back to a code through that index.
        LanguageBox.Items.AddRange(AgentUiLanguage.Options.Select(option => option.Label).ToArray());
        LanguageBox.SelectedIndex = Array.FindIndex(
            AgentUiLanguage.Options, option => option.Code == AgentUiLanguage.Normalize(settings.UiLanguage));
        var rows = new (string Label, Control Field)[]
        {
            (_strings.AgentKeyLabel, KeyBox),
            (_strings.YourNameLabel, NameBox),
            (_strings.PhoneLabel, PhoneBox),
            (_strings.EmailLabel, EmailBox),
            (_strings.LanguageLabel, LanguageBox),
            (_strings.TikTakUrlLabel, UrlBox)
        };
        // Rows are 32 pixels apart and labels sit 3 pixels below their fields; for example, row 2
        // has its label at y 79 and its field at y 76.
        for (var i = 0; i < rows.Length; i++)
        {
            Controls.Add(new Label { Text = rows[i].Label, Bounds = new Rectangle(12, 15 + i * 32, 170, 28) });
            rows[i].Field.Bounds = new Rectangle(185, 12 + i * 32, 260, 23);
            Controls.Add(rows[i].Field);
        }

        AddButtons(this, _strings.Save, _strings.Cancel, TryApply);
    }

    internal TextBox KeyBox { get; } = new();
    internal TextBox NameBox { get; } = new();
    internal TextBox PhoneBox { get; } = new();
    internal TextBox EmailBox { get; } = new();
    internal ComboBox LanguageBox { get; } = new() { DropDownStyle = ComboBoxStyle.DropDownList };
    internal TextBox UrlBox { get; } = new() { ReadOnly = true };

    /// <summary>
    /// Returns null after saving, or the title and body of the first failed check: key, then name,
    /// then phone. Nothing is written to _settings until all checks pass, so a rejected dialog
    /// leaves the settings unchanged.
    /// </summary>
    internal (string Title, string Body)? TryApply()
    {
        var name = NameBox.Text.Trim();
        if (string.IsNullOrWhiteSpace(KeyBox.Text))
        {
            return (_strings.AgentKeyRequiredTitle, _strings.AgentKeyRequiredBody);
        }

        if (name.Length < 2)
        {
            return (_strings.NameRequiredTitle, _strings.NameRequiredBody);
        }

        // Reuses HasClientContact on a throwaway AppSettings, so the dialog applies the same
        // contact rule as the startup check; the phone is passed untrimmed.
        if (!new AppSettings { ClientName = name, ClientPhone = PhoneBox.Text }.HasClientContact)
        {
            return (_strings.PhoneRequiredTitle, _strings.PhoneRequiredBody);
        }

        _settings.AgentKey = KeyBox.Text.Trim();
        _settings.ClientName = name;
        _settings.ClientPhone = PhoneBox.Text.Trim();
        _settings.ClientEmail = EmailBox.Text.Trim();
        _settings.UiLanguage = AgentUiLanguage.Options[LanguageBox.SelectedIndex].Code;
        _settings.Save();
        return null;
    }

    // OK closes the dialog only when check finds no error.
    internal static void AddButtons(Form form, string ok, string cancel, Func<(string Title, string Body)?> check)
    {
        var size = form.ClientSize;
        var okButton = new Button { Text = ok, Bounds = new Rectangle(size.Width - 190, size.Height - 38, 85, 27) };
        var cancelButton = new Button
        {
            Text = cancel, Bounds = new Rectangle(size.Width - 100, size.Height - 38, 85, 27), DialogResult = DialogResult.Cancel
        };
        // OK has no DialogResult of its own, and setting form.DialogResult is what ends
        // ShowDialog, so a warning leaves the form open.
        okButton.Click += (_, _) =>
        {
            if (check() is { } error)
            {
                MessageBox.Show(form, error.Body, error.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                form.DialogResult = DialogResult.OK;
            }
        };
        form.Controls.AddRange([okButton, cancelButton]);
        form.AcceptButton = okButton;
        form.CancelButton = cancelButton;
    }

    /// <summary>
    /// This is async void, so failures must be caught here; any error, and unconfigured settings,
    /// show the unavailable text instead of a URL.
    /// </summary>
    protected override async void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        UrlBox.Text = _strings.TikTakUrlLoading;
        try
        {
            UrlBox.Text = _settings.IsConfigured
                ? (await _apiClient.GetRemoteClientDownloadUrlAsync(_settings, CancellationToken.None)).AbsoluteUri
                : _strings.TikTakUrlUnavailable;
        }
        catch (Exception)
        {
            UrlBox.Text = _strings.TikTakUrlUnavailable;
        }
    }
}
