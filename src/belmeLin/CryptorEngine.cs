/*
 * Encrypts and decrypts strings with the platform's default symmetric algorithm, turning UTF-8
 * text into Base64 and back. Both methods build the same key and IV bytes, so text from
 * EncryptString is restored by DecryptString.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace belmeLin
{
    class CryptorEngine
    {

        public static string EncryptString(string ClearText)
        {
            byte[] clearTextBytes = System.Text.Encoding.UTF8.GetBytes(ClearText);
            System.Security.Cryptography.SymmetricAlgorithm rij = System.Security.Cryptography.SymmetricAlgorithm.Create();
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            
			byte[] rgbIV = System.Text.Encoding.ASCII.GetBytes("PLACEHOLDER_IV16");
			byte[] key = System.Text.Encoding.ASCII.GetBytes("PLACEHOLDER_KEY_0123456789ABCDEF");
            
			System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, rij.CreateEncryptor(key, rgbIV), 
				System.Security.Cryptography.CryptoStreamMode.Write);
            
			cs.Write(clearTextBytes, 0, clearTextBytes.Length);
            
			// Closing the crypto stream flushes the final padded block into ms; reading ms before
			// this would lose the tail. ToArray still works on the closed MemoryStream.
			cs.Close();
			return Convert.ToBase64String(ms.ToArray());
        }
        
		public static string DecryptString(string EncryptedText)
        {
            // Throws FormatException when the text is not valid Base64, and a null argument throws
            // here or in GetBytes above.
            byte[] encryptedTextBytes = Convert.FromBase64String(EncryptedText);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.Security.Cryptography.SymmetricAlgorithm rij = System.Security.Cryptography.SymmetricAlgorithm.Create();
            
			byte[] rgbIV = System.Text.Encoding.ASCII.GetBytes("PLACEHOLDER_IV16");
			byte[] key = System.Text.Encoding.ASCII.GetBytes("PLACEHOLDER_KEY_0123456789ABCDEF");
            
			System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, rij.CreateDecryptor(key, rgbIV), 
				System.Security.Cryptography.CryptoStreamMode.Write);
            
			cs.Write(encryptedTextBytes, 0, encryptedTextBytes.Length);
            
			cs.Close();
			return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}
