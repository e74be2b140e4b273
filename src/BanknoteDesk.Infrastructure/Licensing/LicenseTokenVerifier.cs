/*
 * Turns a raw token into a LicenseToken. Verify checks, in order, that a public key is configured,
 * that the token has two base64url parts, that the Ed25519 signature over the payload bytes holds,
 * and that the product code matches. Each refusal is a SecurityException. Peek decodes the payload
 * with none of these checks.
 */
using System.Buffers.Text;
using System.Security;
using System.Text.Json;
using BanknoteDesk.Core.Licensing;
using BanknoteDesk.Core.Product;

namespace BanknoteDesk.Infrastructure.Licensing;

/// <summary>
/// Compact token: base64url JSON payload of <see cref="LicenseToken"/>, a dot, base64url Ed25519
/// signature of the payload bytes. Verify throws <see cref="SecurityException"/> on any refusal.
/// </summary>
public sealed class LicenseTokenVerifier(IProductConfigProvider config, ISignatureVerifier signatures) : ILicenseTokenVerifier
{
    public LicenseToken Verify(string rawToken)
    {
        var product = config.Get();
        if (string.IsNullOrWhiteSpace(product.SignaturePublicKey))
            throw new SecurityException("No signature key is configured: no licence token can be verified.");
        var (payload, signature) = Split(rawToken);
        // The signature covers the raw payload bytes, so the JSON is parsed only after it
        // verifies.
        if (!signatures.Verify(payload, signature, Convert.FromBase64String(product.SignaturePublicKey)))
            throw new SecurityException("The licence token's signature does not verify.");
        var token = Decode(payload);
        if (token.ProductCode != product.ProductCode)
            throw new SecurityException($"The licence token is for another product ({token.ProductCode}).");
        return token;
    }

    public LicenseToken Peek(string rawToken) => Decode(Split(rawToken).Payload);

    private static (byte[] Payload, byte[] Signature) Split(string rawToken)
    {
        // Exactly one dot is accepted; a token with no dot or with three parts is refused.
        var parts = rawToken.Trim().Split('.');
        if (parts.Length != 2) throw new SecurityException("Not a licence token.");
        try { return (Base64Url.DecodeFromChars(parts[0]), Base64Url.DecodeFromChars(parts[1])); }
        catch (FormatException e) { throw new SecurityException("Not a licence token: " + e.Message); }
    }

    private static LicenseToken Decode(byte[] payload)
    {
        // A payload of JSON null also becomes an error, so callers never receive a null token.
        try { return JsonSerializer.Deserialize<LicenseToken>(payload, JsonSerializerOptions.Web) ?? throw new JsonException("empty payload"); }
        catch (JsonException e) { throw new SecurityException("Unreadable licence token: " + e.Message); }
    }
}
