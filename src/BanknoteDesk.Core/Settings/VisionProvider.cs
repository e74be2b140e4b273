namespace BanknoteDesk.Core.Settings;

/// <summary>
/// Which cloud vision API (if any) performs image-based identification.
/// </summary>
public enum VisionProvider
{
    /// <summary>No cloud vision service.</summary>
    None = 0,

    /// <summary>Anthropic Claude.</summary>
    Claude = 1,

    /// <summary>OpenAI.</summary>
    OpenAI = 2,
}
