namespace BanknoteDesk.Core.Licensing;

/// <summary>
/// Verifies a compact license token locally, offline, and returns what it proves.
/// </summary>
public interface ILicenseTokenVerifier
{
    /// <summary>
    /// Checks the token offline; use this for any licensing decision.
    /// </summary>
    LicenseToken Verify(string rawToken);

    /// <summary>
    /// Decodes the payload of a token without checking it.
    /// For diagnostic/UI display only.
    /// </summary>
    LicenseToken Peek(string rawToken);
}
