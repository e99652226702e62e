using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PelroLor.Downloader.Service.Utilities;

public static class Security
{
    private const string CERTFILE = "U2VydmljZUNlcnRpZmljYXRlLnBmeA=";
    private const string CERTSIG = "ZnVzZWl0LmRvd25sb2FkZXI";
    private const string DATAFILE = "aW5pdC5kYXQ";

    public static X509Certificate2 LoadCertificate()
    {
        var path = Path.Combine(AppContext.BaseDirectory, GetValue(CERTFILE));
        var cert = new X509Certificate2(path,
        GetValue(CERTSIG), 
        X509KeyStorageFlags.MachineKeySet |
        X509KeyStorageFlags.Exportable);
        return cert;
    }

    public static string GetData()
    {
        var data = (string)null;
        var path = Path.Combine(AppContext.BaseDirectory, GetValue(DATAFILE));
        if (File.Exists(path))
        {
            var cipher = File.ReadAllBytes(path);
            // The file is deleted before decryption, so it is consumed only once. Returns null
            // when the file is absent.
            File.Delete(path);
            var cert = LoadCertificate();
            using (var rsa = cert.GetRSAPublicKey())
            {
                var key = rsa!.ExportRSAPublicKey();
                using (var aes = new AesManaged())
                {
                    // Key and IV are cut from the exported public key bytes. With the default
                    // 256-bit key and 128-bit block, bytes 0–31 are the key and bytes 32–47 are
                    // the IV. CreateData must use the same split.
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
                        // Disposing the writer flushes it and the CryptoStream writes the final
                        // padded block. Only after that does the MemoryStream hold the complete
                        // ciphertext.
                        using (var writer = new StreamWriter(crypto))
                        {
                            writer.Write(rawData);
                        }
                        return mem.ToArray();
                    }
                }
            }
        }
    }

    private static string GetValue(string rawValue)
    {
        // The constants have one padding character removed, and this restores it before decoding.
        var value = Encoding.UTF8.GetString(Convert.FromBase64String(rawValue + '='));
        return value;
    }
}
