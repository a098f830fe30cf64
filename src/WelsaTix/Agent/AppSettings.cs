/*
 * Holds the agent's persisted settings and stores them as JSON in settings.json under the user's
 * roaming AppData folder. Load returns defaults when the file is absent or contains null, and Save
 * creates the folder before writing. ServerUrl is get-only, so it is written to the file but never
 * read back from it.
 */
using System.Text.Json;

namespace WelsaTix.Agent;

internal sealed class AppSettings
{
    private const int NonPlaceholderMinLength = 6;

    public bool StartWithWindows { get; set; }

    // Public HTTPS address of the WelsaTix server.
    public string ServerUrl => Environment.GetEnvironmentVariable("WELSATIX_SERVER_URL") ?? "https://help.example";

    public string AgentKey { get; set; } = string.Empty;

    public bool IsConfigured => !string.IsNullOrWhiteSpace(AgentKey);

    public string ClientName { get; set; } = string.Empty;
    public string ClientPhone { get; set; } = string.Empty;
    public string ClientEmail { get; set; } = string.Empty;

    /// <summary>Язык интерфейса агента: ru | en | he.</summary>
    public string UiLanguage { get; set; } = AgentUiLanguage.Russian;

    /// <summary>
    /// Requires a non-blank name and a trimmed phone of at least six characters, so "12345" does
    /// not count as contact details.
    /// </summary>
    public bool HasClientContact =>
        !string.IsNullOrWhiteSpace(ClientName) && ClientPhone.Trim().Length >= NonPlaceholderMinLength;

    internal static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WelsaTix", "settings.json");

    public static AppSettings Load() => File.Exists(FilePath)
        ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new AppSettings()
        : new AppSettings();

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this));
    }
}
