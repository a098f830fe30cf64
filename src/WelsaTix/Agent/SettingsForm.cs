namespace WelsaTix.Agent;

/// <summary>Настройки агента; при первом запуске — мастер настройки.</summary>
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
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        MaximizeBox = MinimizeBox = false;
        ClientSize = new Size(460, 250);

        KeyBox.Text = settings.AgentKey;
        NameBox.Text = settings.ClientName;
        PhoneBox.Text = settings.ClientPhone;
        EmailBox.Text = settings.ClientEmail;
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
        for (var i = 0; i < rows.Length; i++)
        {
            Controls.Add(new Label { Text = rows[i].Label, Bounds = new Rectangle(12, 15 + i * 32, 170, 28) });
            rows[i].Field.Bounds = new Rectangle(185, 12 + i * 32, 260, 23);
            Controls.Add(rows[i].Field);
        }

        var save = new Button { Text = _strings.Save, Bounds = new Rectangle(270, 212, 85, 27) };
        var cancel = new Button { Text = _strings.Cancel, Bounds = new Rectangle(360, 212, 85, 27), DialogResult = DialogResult.Cancel };
        save.Click += (_, _) =>
        {
            var error = TryApply();
            if (error is null)
            {
                DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show(this, error.Value.Body, error.Value.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        };
        Controls.AddRange([save, cancel]);
        AcceptButton = save;
        CancelButton = cancel;
    }

    internal TextBox KeyBox { get; } = new();
    internal TextBox NameBox { get; } = new();
    internal TextBox PhoneBox { get; } = new();
    internal TextBox EmailBox { get; } = new();
    internal ComboBox LanguageBox { get; } = new() { DropDownStyle = ComboBoxStyle.DropDownList };
    internal TextBox UrlBox { get; } = new() { ReadOnly = true };

    /// <summary>Проверяет ввод и сохраняет настройки; возвращает сообщение об ошибке или null.</summary>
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
