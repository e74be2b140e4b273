/*
 * Checks the Ed25519 verifier on known key, message and signature triples. It also checks
 * LicenseTokenVerifier on a token whose signature cannot match its payload, both with the
 * product's own configuration and with a configured key. Verify refuses that token with
 * SecurityException, while Peek still reads its payload.
 */
using Xunit;
using System.Buffers.Text;
using System.Security;
using System.Text.Json;
using BanknoteDesk.Core.Licensing;
using BanknoteDesk.Core.Product;
using BanknoteDesk.Infrastructure.Licensing;

namespace BanknoteDesk.Tests.Licensing;

public class SignatureTests
{
    // RFC 8032 §7.1, TEST 1 et TEST 2 : clé publique, message, signature.
    private const string Pub1 = "d75a980182b10ab7d54bfed3c964073a0ee172f3daa62325af021a68f707511a";
    private const string Sig1 = "e5564300c360ac729086e2cc806e828a84877f1eb8e5d974d873e065224901555fb8821590a33bacc61e39701cf9b46bd25bf5f0595bbe24655141438e7a100b";
    private const string Pub2 = "3d4017c3e843895a92b70aa74d1b7ebc9c982ccf2ec4968cc0cd55f12af4660c";
    private const string Sig2 = "92a009a9f0d4cab8720e820b5f642540a2b27b5416503f8fb3762223ebdb69da085ac1e43e15996e458f3613d0f11d8c387b2eaeb4302aeeb00d291612bb0c00";

    /// <summary>
    /// The true cases pair each key with its own message and signature. The false cases change the
    /// message byte or give the second signature to the first key, so a single differing byte must
    /// be enough to fail. The empty hex string decodes to an empty message.
    /// </summary>
    [Theory]
    [InlineData(Pub1, "", Sig1, true)]
    [InlineData(Pub2, "72", Sig2, true)]
    [InlineData(Pub1, "00", Sig1, false)]
    [InlineData(Pub2, "73", Sig2, false)]
    [InlineData(Pub1, "72", Sig2, false)]
    public void Ed25519ChecksTheRfc8032Vectors(string publicKey, string message, string signature, bool valid) =>
        Assert.Equal(valid, new Ed25519SignatureVerifier().Verify(
            Convert.FromHexString(message), Convert.FromHexString(signature), Convert.FromHexString(publicKey)));

    [Theory]
    [InlineData("")] // la configuration du produit : aucune clé
    [InlineData("11qYAYKxCrfVS/7TyWQHOg7hcvPapiMlrwIaaPcHURo=")] // clé publique du TEST 1, signature d'un autre message
    public void TokenVerifierRefusesATokenThatDoesNotVerify(string key)
    {
        // Web options write camelCase property names; the raw token is the base64url payload, a
        // dot, then the base64url signature.
        var payload = JsonSerializer.SerializeToUtf8Bytes(
            new LicenseToken { ProductCode = "BANKNOTEDESK", Email = "collector@example.org" }, JsonSerializerOptions.Web);
        var raw = Base64Url.EncodeToString(payload) + "." + Base64Url.EncodeToString(Convert.FromHexString(Sig1));
        IProductConfigProvider config = key == "" ? new ProductConfigProvider() : new KeyConfig(key);
        var verifier = new LicenseTokenVerifier(config, new Ed25519SignatureVerifier());

        // Verify must throw instead of returning a token, while Peek reads the same string without
        // the signature check, so the email is still readable.
        Assert.Throws<SecurityException>(() => verifier.Verify(raw));
        Assert.Equal("collector@example.org", verifier.Peek(raw).Email);
    }

    /// <summary>
    /// Product configuration holding only the given public key, with every other setting left at
    /// its default.
    /// </summary>
    private sealed class KeyConfig(string key) : IProductConfigProvider
    {
        public ProductConfig Get() => new() { SignaturePublicKey = key };
    }
}
