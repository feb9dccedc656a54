/*
 * Encrypts save text with AES under a fixed key, the SHA-256 hash of a constant string, which
 * makes the key 32 bytes. EncryptData returns a fresh random 16-byte IV followed by the
 * ciphertext. DecryptData splits that layout apart again and reports success through its return
 * value.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class EncryptionManager {
	static readonly byte[] _key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("TangoFiesta.SaveData"));

	public static byte[] EncryptData(string data) {
		using (Aes aes = Aes.Create()) {
			aes.Key = _key;
			aes.GenerateIV();
			byte[] plain = Encoding.UTF8.GetBytes(data);
			byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
			byte[] result = new byte[aes.IV.Length + cipher.Length];
			Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
			Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
			return result;
		}
	}

	public static bool DecryptData(byte[] data, out string result) {
		result = string.Empty;
		// Fewer than 32 bytes cannot hold the 16-byte IV plus one padded 16-byte block, so it
		// fails before decrypting.
		if (data == null || data.Length < 32) {
			return false;
		}
		try {
			using (Aes aes = Aes.Create()) {
				aes.Key = _key;
				byte[] iv = new byte[16];
				Buffer.BlockCopy(data, 0, iv, 0, 16);
				aes.IV = iv;
				result = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
				return true;
			}
		} catch (CryptographicException e) {
			Debug.LogWarning("Decryption failed: " + e.Message);
			return false;
		}
	}
}
