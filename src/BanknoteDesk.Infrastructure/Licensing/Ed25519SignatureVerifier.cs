/*
 * Checks an Ed25519 signature over a byte array against a raw public key, and returns false rather
 * than throwing when a length is wrong or the key cannot be loaded.
 */
using BanknoteDesk.Core.Licensing;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace BanknoteDesk.Infrastructure.Licensing;

/// <summary>Ed25519 (RFC 8032) signature check with BouncyCastle.</summary>
public sealed class Ed25519SignatureVerifier : ISignatureVerifier
{
    public bool Verify(byte[] data, byte[] signature, byte[] publicKey)
    {
        // Ed25519 public keys are 32 bytes and signatures 64, so any other length is refused
        // before BouncyCastle sees it.
        if (publicKey.Length != Ed25519PublicKeyParameters.KeySize || signature.Length != Ed25519PrivateKeyParameters.SignatureSize)
            return false;
        var signer = new Ed25519Signer();
        try { signer.Init(false, new Ed25519PublicKeyParameters(publicKey)); }
        catch (ArgumentException) { return false; } // pas un point de la courbe
        signer.BlockUpdate(data, 0, data.Length);
        return signer.VerifySignature(signature);
    }
}
