/*
 * Throws SecurityException unless the identifiers' signature verifies under the device's public
 * key, over their serialized bytes plus the caller's nonce.
 */
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using Keysight.Ccl.Licensing.Api.Device;

/// <summary>
/// Checks the device's signed identifiers against its public key and the nonce it was given.
/// </summary>
internal static class DeviceIdentifierVerifier
{
    internal static void Verify(DeviceIdentifiers identifiers, byte[] publicKey, int nonceLength, byte[] nonce)
    {
        // A missing signature or a wrong-length nonce fails before any key is loaded; for example,
        // 8 bytes fails where 16 are expected.
        if (identifiers.Signature == null || nonce == null || nonce.Length != nonceLength)
        {
            throw new SecurityException("The device did not sign its identifiers with the nonce.");
        }

        using (RSA key = RSA.Create())
        {
            int read;
            key.ImportSubjectPublicKeyInfo(publicKey, out read);
            // The signed bytes are Serialize() followed by the nonce, hashed with SHA-256 with
            // PKCS#1 padding, so the device must sign them in that order.
            if (!key.VerifyData(identifiers.Serialize().Concat(nonce).ToArray(), identifiers.Signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                throw new SecurityException("The signature of the device identifiers does not verify against the device's public key.");
            }
        }
    }
}
