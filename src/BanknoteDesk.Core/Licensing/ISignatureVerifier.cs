namespace BanknoteDesk.Core.Licensing;

/// <summary>
/// Verifies a signature over data with a public key.
/// </summary>
public interface ISignatureVerifier
{
    /// <summary>
    /// True only when the signature over the data matches the public key.
    /// </summary>
    bool Verify(byte[] data, byte[] signature, byte[] publicKey);
}
