using System.Text.Json;

namespace WelsaTix.Agent;

internal sealed class AppSettings
{
    private const int NonPlaceholderMinLength = 6;

    public bool StartWithWindows { get; set; }

    // Public HTTPS address of the WelsaTix server.
    public string ServerUrl => "https://help.example";

    public string AgentKey { get; set; } = string.Empty;

    public bool IsConfigured => !string.IsNullOrWhiteSpace(AgentKey);

    public string ClientName { get; set; } = string.Empty;
    public string ClientPhone { get; set; } = string.Empty;
    public string ClientEmail { get; set; } = string.Empty;

    /// <summary>Язык интерфейса агента: ru | en | he.</summary>
    public string UiLanguage { get; set; } = AgentUiLanguage.Russian;

    public bool HasClientContact =>
        !string.IsNullOrWhiteSpace(ClientName) && ClientPhone.Trim().Length >= NonPlaceholderMinLength;
}
