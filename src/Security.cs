/*
 * Encrypts the account id sent to the auth server: DES (CBC, PKCS7) with the project's key and IV,
 * returned as Base64 text. The server keeps the result as the account's unique key.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public class Security : Singleton<Security>
{
    static readonly byte[] DESKey = Encoding.ASCII.GetBytes("fmInDiE7");
    static readonly byte[] DESIV = Encoding.ASCII.GetBytes("s3ld3r0!");

    public string EncryptDES(string plain)
    {
        using (DES des = DES.Create())
        using (ICryptoTransform encryptor = des.CreateEncryptor(DESKey, DESIV))
        {
            byte[] bytes = Encoding.UTF8.GetBytes(plain);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
        }
    }
}
