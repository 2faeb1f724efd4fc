/*
 * Encrypts text with DES into Base64 and decrypts such Base64 back; both methods build the same
 * key and IV, so Decrypt only reverses Encrypt output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Microsoft.VisualBasic;
namespace LicensingDLLForSetupFactory
{

	public class EncryptAndDecrypt
	{
		internal string key = "REPLACE_WITH_ENCRYPTION_KEY";


		internal static string Encrypt(string strText)
		{
			byte[] byKey = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
			try
			{

				String strEncrKey = "REPLACE_WITH_ENCRYPTION_KEY";
				//get the key string  
				byte[] IV = Encoding.UTF8.GetBytes(Strings.Left(strEncrKey, 8));
				// to convert the user input string to a byte array  
				byte[] InputByteArray = Encoding.UTF8.GetBytes(strText);
				SymmetricAlgorithm objDES = new DESCryptoServiceProvider();
				//Initialize the encryption object  
				MemoryStream objMemStrm = new MemoryStream();
				// CreateEncryptor takes the key first, so the UTF-8 bytes of the 8-character
				// prefix are the key and byKey is the IV; DES needs 8 bytes of each.
				CryptoStream objCryptStrm = new CryptoStream(objMemStrm, objDES.CreateEncryptor(IV, byKey), CryptoStreamMode.Write);
				//write it  
				objCryptStrm.Write(InputByteArray, 0, InputByteArray.Length);
				// Writes the final padded block, without which the last ciphertext bytes would be
				// missing.
				objCryptStrm.FlushFinalBlock();
				//return the encrypted string  
				return Convert.ToBase64String(objMemStrm.ToArray());
			}
			catch (Exception e)
			{
				// On failure the exception message is returned in place of ciphertext.
				return e.Message;
			}
		}

		internal static string Decrypt(string strText)
		{
			byte[] byKey = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
			byte[] inputByteArray = new byte[strText.Length + 1];
			try
			{

				String strEncrKey = "REPLACE_WITH_ENCRYPTION_KEY";
				byte[] IV = Encoding.UTF8.GetBytes(Strings.Left(strEncrKey, 8));
				SymmetricAlgorithm objDESCrypto = new DESCryptoServiceProvider();
				// Input that is not valid Base64 throws here and reaches the catch.
				inputByteArray = Convert.FromBase64String(strText);
				MemoryStream objMemStrm = new MemoryStream();
				CryptoStream objCryptStrm = new CryptoStream(objMemStrm, objDESCrypto.CreateDecryptor(IV, byKey), CryptoStreamMode.Write);
				objCryptStrm.Write(inputByteArray, 0, inputByteArray.Length);
				// Checks and strips the padding, so mismatched or corrupted input usually throws
				// here.
				objCryptStrm.FlushFinalBlock();
				return Encoding.UTF8.GetString(objMemStrm.ToArray());
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}

	}
}
