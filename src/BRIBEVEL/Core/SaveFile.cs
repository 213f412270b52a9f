/*
 * Reads and writes one text file under a folder, encrypted with Rijndael. Both the key and the IV
 * are derived from a caller-supplied secret by Rfc2898DeriveBytes. Write and Read repeat the same
 * derivation, so text only comes back with the same secret.
 */
using System.IO;
using System.Security.Cryptography;

namespace BRIBEVEL.Core
{
	public class SaveFile
	{
		private string _name;
		private string _path;

		public SaveFile (string name, string path)
		{
			_path = path;
			_name = name;
		}

		public string FullPath
		{
			get { return _path + "/" + _name; }
		}

		public bool Exists
		{
			// A null or empty name reports false without touching the disk.
			get { return !string.IsNullOrEmpty(_name) && File.Exists(FullPath); }
		}

		public void Delete()
		{
			File.Delete(FullPath);
		}

		public void Write(string secret, string content)
		{
			using (var rijndael = Rijndael.Create())
			{
				var salt = new byte[8];
				// The key takes the first 32 derived bytes and the IV the next 16, in the same
				// order in both methods; swapping the calls would change both values.
				var rfc = new Rfc2898DeriveBytes(secret, salt);
				rijndael.Key = rfc.GetBytes(32);
				rijndael.IV = rfc.GetBytes(16);
				ICryptoTransform encryptor = rijndael.CreateEncryptor(rijndael.Key, rijndael.IV);
				using (Stream stream = File.Create(FullPath))
				using (var crypto = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
				using (var writer = new StreamWriter(crypto))
				{
					writer.Write(content);
				}
			}
		}

		public string Read(string secret)
		{
			string result = string.Empty;
			using (var rijndael = Rijndael.Create())
			{
				var salt = new byte[8];
				var rfc = new Rfc2898DeriveBytes(secret, salt);
				rijndael.Key = rfc.GetBytes(32);
				rijndael.IV = rfc.GetBytes(16);

				ICryptoTransform decryptor = rijndael.CreateDecryptor(rijndael.Key, rijndael.IV);
				using (Stream stream = File.OpenRead(FullPath))
				using (var crypto = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
				using (var reader = new StreamReader(crypto))
				{
					result = reader.ReadToEnd();
				}
			}
			return result;
		}
	}

}
