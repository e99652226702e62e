/*
 * Loads an X.509 certificate from a PFX file in the app's base directory, generating one there
 * when the file is absent. An AES key and IV are taken from the certificate's RSA public key.
 * CreateData encrypts a string with them. GetData decrypts a data file once, deleting it on read.
 * Data only round-trips with the same certificate file, because regenerating the certificate
 * changes the key. File names and the PFX password are Base64 constants decoded by GetValue.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PelroLor.Downloader.Service.Utilities;

public static class Security
{
    /// <summary>
    /// Stored as Base64 and passed through GetValue, which appends one '=' before decoding.
    /// </summary>
    private const string CERTFILE = "U2VydmljZUNlcnRpZmljYXRlLnBmeA=";
    private const string CERTSIG = "ZnVzZWl0LmRvd25sb2FkZXI";
    private const string DATAFILE = "aW5pdC5kYXQ";

    public static X509Certificate2 LoadCertificate()
    {
        var path = Path.Combine(AppContext.BaseDirectory, GetValue(CERTFILE));
        if (!File.Exists(path))
        {
            CreateCertificate(path);
        }
        var cert = new X509Certificate2(path,
        GetValue(CERTSIG), 
        X509KeyStorageFlags.MachineKeySet |
        X509KeyStorageFlags.Exportable);
        return cert;
    }

    /// <summary>
    /// Writes a development certificate to the path, protected with the same password: a leaf for
    /// localhost with the subject, issuer and serial number that the App accepts, signed by a
    /// generated CA of that issuer name.
    /// </summary>
    private static void CreateCertificate(string path)
    {
        var now = DateTimeOffset.UtcNow;
        using var caKey = RSA.Create(2048);
        var caRequest = new CertificateRequest("CN=PelroLorDevCA, O=PelroLor, OU=pelrolor.com", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Marks the certificate as a CA without a path length limit, as a critical extension, so
        // it can sign the leaf below.
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        // Validity starts a day back, so the certificate is already valid on hosts whose clock
        // runs slightly behind.
        using var ca = caRequest.CreateSelfSigned(now.AddDays(-1), now.AddYears(10));
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=pelrolor.downloader", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddDnsName("localhost");
        san.AddIpAddress(System.Net.IPAddress.Loopback);
        request.CertificateExtensions.Add(san.Build());
        // This OID is the TLS server authentication usage, limiting the leaf to serving HTTPS.
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        // The fixed serial number is given as hex, so every generated leaf carries the same
        // serial.
        using var leaf = request.Create(ca, now.AddDays(-1), now.AddYears(5), Convert.FromHexString("24B4E05DA88C6F90422B20C744FF0199"));
        // Create with an issuer returns a certificate without the private key; this attaches it,
        // so the exported PFX contains it.
        using var cert = leaf.CopyWithPrivateKey(key);
        File.WriteAllBytes(path, cert.Export(X509ContentType.Pfx, GetValue(CERTSIG)));
    }

    public static string GetData()
    {
        // Stays null when no data file exists.
        var data = (string)null;
        var path = Path.Combine(AppContext.BaseDirectory, GetValue(DATAFILE));
        if (File.Exists(path))
        {
            var cipher = File.ReadAllBytes(path);
            // The file is removed before decryption, so the data can be read only once, even if
            // decryption then fails.
            File.Delete(path);
            var cert = LoadCertificate();
            using (var rsa = cert.GetRSAPublicKey())
            {
                var key = rsa!.ExportRSAPublicKey();
                using (var aes = new AesManaged())
                {
                    // AesManaged defaults to a 256-bit key and 128-bit block, so the first 32
                    // bytes of the encoded public key become the key and the next 16 the IV.
                    var keyData = new byte[aes.KeySize / 8];
                    Array.Copy(key, keyData, keyData.Length);
                    var ivData = new byte[aes.BlockSize / 8];
                    Array.Copy(key, keyData.Length, ivData, 0, ivData.Length);
                    var cryptor = aes.CreateDecryptor(keyData, ivData);
                    using (var mem = new MemoryStream(cipher))
                    {
                        using (var crypto = new CryptoStream(mem, cryptor, CryptoStreamMode.Read))
                        {
                            using (var reader = new StreamReader(crypto))
                            {
                                data = reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }
        return data;
    }

    public static byte[] CreateData(string rawData)
    {
        var cert = LoadCertificate();
        using (var rsa = cert.GetRSAPublicKey())
        {
            var key = rsa!.ExportRSAPublicKey();
            using (var aes = new AesManaged())
            {
                var keyData = new byte[aes.KeySize / 8];
                Array.Copy(key, keyData, keyData.Length);
                var ivData = new byte[aes.BlockSize / 8];
                Array.Copy(key, keyData.Length, ivData, 0, ivData.Length);
                var cryptor = aes.CreateEncryptor(keyData, ivData);
                using (var mem = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(mem, cryptor, CryptoStreamMode.Write))
                    {
                        using (var writer = new StreamWriter(crypto))
                        {
                            writer.Write(rawData);
                        }
                        // Runs after the writer's disposal has closed the CryptoStream, which
                        // writes the final padded block; MemoryStream.ToArray still works on a
                        // closed stream.
                        return mem.ToArray();
                    }
                }
            }
        }
    }

    private static string GetValue(string rawValue)
    {
        var value = Encoding.UTF8.GetString(Convert.FromBase64String(rawValue + '='));
        return value;
    }
}
