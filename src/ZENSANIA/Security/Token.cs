using System;
using System.Security.Cryptography;
using System.Text;

namespace ZENSANIA.Security
{
    /// <summary>
    /// Issued by the server to a session: the security code encrypted under the key in PublicKey.
    /// </summary>
    [Serializable]
    public class Token
    {
        public string SecurityCode { get; set; }

        public string PublicKey { get; set; }
    }
}

namespace ZENSANIA.Security.Cryptography
{
    /// <summary>
    /// RSA with the key given as its XML; the cipher text is base64.
    /// </summary>
    public static class RSA
    {
        public static string Encrypt(string text, string key)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(key);
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), false));
            }
        }

        public static string Decrypt(string text, string key)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(key);
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(text), false));
            }
        }
    }
}
