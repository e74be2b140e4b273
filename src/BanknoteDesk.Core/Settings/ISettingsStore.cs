namespace BanknoteDesk.Core.Settings;

/// <summary>
/// Persistence for the application's settings.
/// </summary>
public interface ISettingsStore
{
    /// <summary>
    /// Returns the stored settings as an AppSettings instance.
    /// </summary>
    AppSettings Load();
    /// <summary>
    /// Persists the whole settings object.
    /// </summary>
    void Save(AppSettings settings);
}
