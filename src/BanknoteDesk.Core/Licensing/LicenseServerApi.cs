namespace BanknoteDesk.Core.Licensing;

/// <summary>
/// Device counts come from the server reply and are kept apart from the limits inside the token.
/// </summary>
public record ServerActivation(string RawToken, int ActiveDevices, int MaxDevices);
public record ServerValidation(bool Valid, int ActiveDevices, int MaxDevices, string Notice);

/// <summary>The license server could not be reached.</summary>
public class LicenseServerUnavailableException : Exception
{
    /// <summary>
    /// Marks a failure to reach the server, as distinct from a rejection the server actually
    /// returned.
    /// </summary>
    public LicenseServerUnavailableException(string message) : base(message) { }
}

/// <summary>The license server rejected the request with an application-level error (e.g. invalid key).</summary>
public class LicenseRejectedException : Exception
{
    public string Code { get; }
    /// <summary>
    /// Code holds the server's error identifier, kept separate from the readable message.
    /// </summary>
    public LicenseRejectedException(string code, string message) : base(message) => Code = code;
}
