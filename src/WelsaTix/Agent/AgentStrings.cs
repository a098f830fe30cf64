/*
 * Supplies every text of the agent's UI in Russian, English and Hebrew. The language is normalized
 * once in the constructor. Each member then passes its three variants to T, which returns the one
 * for that language. AgentUiLanguage holds the three codes, the normalizing rule and the list
 * offered in the language picker. Russian is the fallback everywhere, so any unrecognized setting
 * shows Russian text.
 */
namespace WelsaTix.Agent;

/// <summary>Локализованные строки панели Windows-агента.</summary>
internal sealed class AgentStrings
{
    /// <summary>
    /// Always one of the three codes, which lets T treat everything other than English and Hebrew
    /// as Russian.
    /// </summary>
    private readonly string _language;

    public AgentStrings(string language)
    {
        // For example, null, "fr" or "EN" all become "ru", because matching is exact and
        // case-sensitive.
        _language = AgentUiLanguage.Normalize(language);
    }

    public string AppTitle => T("WelsaTix", "WelsaTix", "WelsaTix");
    public string OpenTicket => T("Открыть заявку", "Open ticket", "פתיחת קריאה");
    public string MyTickets => T("Мои заявки", "My tickets", "הקריאות שלי");
    public string TikTakRemote => T("TikTak Remote", "TikTak Remote", "TikTak Remote");
    /// <summary>
    /// Members with parameters interpolate all three variants before T picks one; the name is
    /// inserted unchanged.
    /// </summary>
    public string ComputerLabel(string name) => T($"Компьютер: {name}", $"Computer: {name}", $"מחשב: {name}");
    public string BranchLabel(string name) => T($"Филиал: {name}", $"Branch: {name}", $"סניף: {name}");
    public string BranchNotSet => T("не задан", "not set", "לא הוגדר");
    public string StartWithWindows => T("Запуск с Windows", "Start with Windows", "הפעלה עם Windows");
    public string Settings => T("Настройки", "Settings", "הגדרות");
    public string Exit => T("Выход", "Exit", "יציאה");
    public string SettingsTitle => T("Настройки WelsaTix", "WelsaTix settings", "הגדרות WelsaTix");
    public string SetupTitle => T("Настройка WelsaTix", "WelsaTix setup", "הגדרת WelsaTix");
    public string AgentKeyLabel => T("Ключ агента", "Agent key", "מפתח סוכן");
    public string YourNameLabel => T("Ваше имя", "Your name", "שמך");
    public string PhoneLabel => T("Телефон", "Phone", "טלפון");
    public string EmailLabel => T("Email (необяз.)", "Email (optional)", "דוא״ל (אופציונלי)");
    public string LanguageLabel => T("Язык", "Language", "שפה");
    public string TikTakUrlLabel => T("TikTak Client (URL с платформы)", "TikTak Client (URL from platform)", "TikTak Client (כתובת מהפלטפורמה)");
    public string TikTakUrlLoading => T("Загрузка…", "Loading…", "טוען…");
    public string TikTakUrlUnavailable => T(
        "Укажите ключ агента — URL задаёт владелец в /owner",
        "Enter agent key — URL is set by the owner in /owner",
        "הזינו מפתח סוכן — ה-URL מוגדר ב-/owner");
    public string Save => T("Сохранить", "Save", "שמירה");
    public string Cancel => T("Отмена", "Cancel", "ביטול");
    public string OpeningTicket => T("Открываем форму…", "Opening ticket...", "פותחים טופס…");
    /// <summary>
    /// These titles alias AppTitle, so changing AppTitle changes the notification titles too.
    /// </summary>
    public string RemoteReadyTitle => AppTitle;
    public string RemoteReadyBody => T("TikTak Remote готов.", "TikTak Remote is ready.", "TikTak Remote מוכן.");
    public string RemoteFailedTitle => AppTitle;
    public string RemoteFailedBody(string message) => T(
        $"Не удалось загрузить TikTak: {message}",
        $"TikTak download failed: {message}",
        $"הורדת TikTak נכשלה: {message}");
    public string AgentKeyRequiredTitle => T("Нужен ключ", "Agent key required", "נדרש מפתח");
    public string AgentKeyRequiredBody => T(
        "Введите ключ агента от администратора.",
        "Enter the agent key supplied by your administrator.",
        "הזינו את מפתח הסוכן מהמנהל.");
    public string NameRequiredTitle => T("Нужно имя", "Name required", "נדרש שם");
    public string NameRequiredBody => T(
        "Имя (мин. 2 символа) подставляется в заявку автоматически.",
        "Enter your name (at least 2 characters). It will be filled in automatically when opening a ticket.",
        "הזינו שם (לפחות 2 תווים) — ימולא אוטומטית בקריאה.");
    public string PhoneRequiredTitle => T("Нужен телефон", "Phone required", "נדרש טלפון");
    public string PhoneRequiredBody => T(
        "Телефон подставляется в заявку автоматически.",
        "Enter your phone number. It will be filled in automatically when opening a ticket.",
        "הזינו מספר טלפון — ימולא אוטומטית בקריאה.");
    /// <summary>
    /// Reuses MyTickets and PhoneLabel, so the phone prompt always matches the menu item and
    /// settings label wording.
    /// </summary>
    public string PhonePromptTitle => MyTickets;
    public string PhonePromptLabel => PhoneLabel;
    public string PhonePromptOpen => T("Открыть", "Open", "פתיחה");
    public string PhonePromptRequiredBody => T(
        "Введите телефон, указанный при создании заявки.",
        "Enter the phone number used when the ticket was opened.",
        "הזינו את הטלפון שבו נפתחה הקריאה.");

    /// <summary>
    /// Arguments are always ordered ru, en, he; swapping two at a call site silently shows the
    /// wrong language.
    /// </summary>
    private string T(string ru, string en, string he) => _language switch
    {
        AgentUiLanguage.English => en,
        AgentUiLanguage.Hebrew => he,
        _ => ru
    };
}

/// <summary>
/// Language codes stored in settings and sent to the server, with the single rule that maps any
/// value onto one of them.
/// </summary>
internal static class AgentUiLanguage
{
    public const string Russian = "ru";
    public const string English = "en";
    public const string Hebrew = "he";

    /// <summary>
    /// Only the exact strings "en" and "he" survive; everything else, including null and empty,
    /// maps to "ru".
    /// </summary>
    public static string Normalize(string? value) => value switch
    {
        English => English,
        Hebrew => Hebrew,
        _ => Russian
    };

    /// <summary>
    /// Each label is written in its own language so it reads correctly whatever UI language is
    /// active; Russian comes first as the default.
    /// </summary>
    public static (string Code, string Label)[] Options { get; } =
    [
        (Russian, "Русский"),
        (English, "English"),
        (Hebrew, "עברית")
    ];
}
