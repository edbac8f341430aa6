/*
 * Provides two string helpers. The first computes an MD5 digest and renders it as lowercase hex.
 * The second encrypts text with AES-256 in CBC mode with PKCS7 padding and returns Base64. Its key
 * and IV come from arbitrary strings: each is padded with NUL characters and then cut to exactly
 * 32 and 16 bytes.
 */
using System.Security.Cryptography;
using System.Text;


public static class CryptoUtil
{
    public static string GetMD5Hash(string input)
    {
        MD5 md5Hash = MD5.Create();
        // Convert the input string to a byte array and compute the hash. 
        byte[] data = md5Hash.ComputeHash(Encoding.ASCII.GetBytes(input));

        // Create a new Stringbuilder to collect the bytes 
        // and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data  
        // and format each one as a hexadecimal string. 
        for (int i = 0; i < data.Length; i++)
        {
            // "x2" writes two lowercase hex digits per byte, so the 16-byte MD5 digest always
            // yields a 32-character string.
            sBuilder.Append(data[i].ToString("x2"));
        }

        // Return the hexadecimal string. 
        return sBuilder.ToString();
    }

    public static string AES256(string clearText, string secretKey, string initVector)
    {
        try
        {
            using (System.Security.Cryptography.AesCryptoServiceProvider AES = new AesCryptoServiceProvider())
            {
                AES.KeySize = 256;
                AES.BlockSize = 128;

                AES.Mode = System.Security.Cryptography.CipherMode.CBC;
                AES.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

                var text = System.Text.Encoding.UTF8.GetBytes(clearText);
                // Padding counts characters, not bytes: "abc" becomes 3 bytes plus 29 NUL bytes,
                // while a key longer than 32 characters, or one with multi-byte UTF-8 characters,
                // yields more than 32 bytes and is trimmed below.
                var secret = System.Text.Encoding.UTF8.GetBytes(secretKey.PadRight(32, '\0'));

                if (secret.Length > 32)
                {
                    byte[] buffer2 = new byte[0x20];
                    System.Buffer.BlockCopy(secret, 0, buffer2, 0, 0x20);
                    secret = buffer2;
                }

                // The IV follows the same rule at 16 bytes, the AES block size set above.
                var initial = System.Text.Encoding.UTF8.GetBytes(initVector.PadRight(16, '\0'));
                if (initial.Length > 16)
                {
                    byte[] buffer2 = new byte[16];
                    System.Buffer.BlockCopy(initial, 0, buffer2, 0, 16);
                    initial = buffer2;
                }

                AES.Key = secret;

                AES.IV = initial;

                using (var encryptor = AES.CreateEncryptor())
                {
                    var encrypt = encryptor.TransformFinalBlock(text, 0, text.Length);
                    return System.Convert.ToBase64String(encrypt);
                }
            }
        }
        catch (System.Exception e)
        {
            // On any exception the caller receives the exception message string instead of Base64
            // ciphertext, with nothing else marking the failure.
            return e.Message;
        }
    }
}
