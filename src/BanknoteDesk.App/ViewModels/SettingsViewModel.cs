/*
 * Edits the saved settings and the licence. The language is saved and applied as soon as its index
 * changes. The vision provider and key are saved only by SaveVision, which reloads the store first
 * so other settings keep their values. Every licence action goes through RunAsync, which sets the
 * busy flag, shows the engine's message and refreshes the shared status line.
 */
using BanknoteDesk.App.Services;
using BanknoteDesk.Core.Licensing;
using BanknoteDesk.Core.Settings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BanknoteDesk.App.ViewModels;

/// <summary>Language, vision provider and key, and the licence with the engine's actions.</summary>
public partial class SettingsViewModel : ViewModelBase
{
    private readonly ISettingsStore _settings;
    private readonly LanguageService _language;
    private readonly ILicenseEngine _engine;

    public LicenseGate License { get; }

    /// <summary>Index in LanguageService.Languages (0 French, 1 English).</summary>
    [ObservableProperty] private int _languageIndex;
    /// <summary>The VisionProvider as a number (0 none, 1 Claude, 2 OpenAI).</summary>
    [ObservableProperty] private int _providerIndex;
    [ObservableProperty] private string? _apiKey;
    [ObservableProperty] private string _visionStatus = "";

    [ObservableProperty] private string _email = "";
    [ObservableProperty] private string _licenseKey = "";
    [ObservableProperty] private string _licenseMessage = "";
    [ObservableProperty] private bool _licenseBusy;

    public SettingsViewModel(ISettingsStore settings, LanguageService language, ILicenseEngine engine, LicenseGate license)
    {
        (_settings, _language, _engine, License) = (settings, language, engine, license);
        var s = settings.Load();
        // A saved language not in the list gives IndexOf -1, shown as French (0). The fields are
        // set directly, so the change handler does not save during construction.
        _languageIndex = Math.Max(0, Array.IndexOf(LanguageService.Languages, s.Language));
        (_providerIndex, _apiKey, _email) = ((int)s.VisionProvider, s.VisionApiKey, engine.State.Email ?? "");
        License.Refresh();
    }

    // Applied at once; the screens opened afterwards are built in the new language.
    partial void OnLanguageIndexChanged(int value)
    {
        // Negative values are ignored; other indexes must lie within Languages.
        if (value >= 0) _language.SetLanguage(LanguageService.Languages[value]);
    }

    [RelayCommand]
    private void SaveVision()
    {
        // Whitespace around the key is trimmed; a null key stays null.
        var s = _settings.Load();
        (s.VisionProvider, s.VisionApiKey) = ((VisionProvider)ProviderIndex, ApiKey?.Trim());
        _settings.Save(s);
        VisionStatus = L.T("SetVisionSaved");
    }

    [RelayCommand] private Task Activate() => RunAsync(() => _engine.ActivateAsync(Email.Trim(), LicenseKey.Trim()));
    [RelayCommand] private Task RequestTrial() => RunAsync(() => _engine.RequestTrialAsync(Email.Trim()));
    [RelayCommand] private Task Validate() => RunAsync(() => _engine.ValidateAsync());
    [RelayCommand] private Task Deactivate() => RunAsync(() => _engine.DeactivateDeviceAsync());

    private async Task RunAsync(Func<Task<LicenseResult>> call)
    {
        LicenseBusy = true;
        // The busy flag is cleared and the status refreshed even when the call throws; the
        // exception still propagates.
        try { LicenseMessage = (await call()).Message; }
        finally { LicenseBusy = false; License.Refresh(); }
    }
}
