namespace BanknoteDesk.Core.Settings;

/// <summary>
/// The user's settings, saved whole by ISettingsStore.
/// </summary>
public class AppSettings
{
    /// <summary>"fr" or "en".</summary>
    public string Language { get; set; } = "fr";
    public VisionProvider VisionProvider { get; set; } = VisionProvider.None;
    public string? VisionApiKey { get; set; }
}
