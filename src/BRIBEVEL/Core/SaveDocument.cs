/*
 * Holds a versioned tree of save values and moves it to and from disk or raw bytes. On disk the
 * layout is a four-byte tag, a four-byte CRC slot and a one-byte encryption flag, followed by the
 * version and root tree written through SaveStream. Saving goes through a temporary file and keeps
 * the previous file as one backup. Loading falls back to that backup when the main file is missing
 * or fails the tag, key or CRC checks. ToRawBytes and FromRawBytes skip both the header and
 * SaveStream.
 */
using System;
using System.IO;
using UnityEngine;
using System.Security.Cryptography;
using System.Linq;

namespace BRIBEVEL.Core
{
	/// <summary>
	/// We store here the values that can be saved to disk.
	/// </summary>
	public class SaveDocument
	{
		/// <summary>
		/// The undefined version. Used so we can distinguish documents created before versioning was introduced.
		/// </summary>
		public const int UndefinedVersion = 0;

		public SaveDocument()
		{
			Version = UndefinedVersion;
			Root = new SaveObject();
		}

		public SaveDocument(int version)
		{
			Version = version;
			Root = new SaveObject();
		}

		public SaveDocument(int version, SaveObject root)
		{
			Version = version;
			Root = root;
		}

		public SaveDocument(SaveObject root)
		{
			Version = UndefinedVersion;
			Root = root;
		}

		public SaveObject Root{ get; set;}
		public int Version{ get; set;}

		private static readonly byte[] BinaryTag = new byte[]{ (byte)'F', (byte)'S', (byte)'D', (byte)'1' };

		/// <summary>
		/// Each pass gets a fresh KeyStore, so the key table built while writing is rebuilt in the
		/// same order while reading and "$n" references resolve to the same keys.
		/// </summary>
		private void WriteBinary(BinaryWriter writer)
		{
			writer.Write(Version);
			Root.WriteBinary(writer, new KeyStore());
		}
		
		private void ReadBinary(BinaryReader reader)
		{
			Version = reader.ReadInt32();
			Root.ReadBinary(reader, new KeyStore());
		}

		public bool Save(string savePath, byte[] encryptionKey)
		{
			return SaveToBinary(savePath + ".bin", encryptionKey);
		}
		
		public bool Save(string savePath)
		{
			return Save(savePath, null);
		}

		private bool SaveToBinary(string savePath, byte[] encryptionKey)
		{
			// write to a temporary file and move it to destination only if process is successful
			string tempSavePath = savePath + ".tmp";
			
			try
			{
				using (FileStream fs = File.Create(tempSavePath))
				{
					if(!SaveToBinary(fs, encryptionKey)) {
						throw new IOException();
					}
				}

				// we allow 1 backup, and move current save to that backup before replacing it
				if(File.Exists(savePath)) {
					// File.Move throws when the destination exists, so any older backup is removed
					// first.
					if(File.Exists(savePath + BackupExtension)) {
						File.Delete(savePath + BackupExtension);
					}

					File.Move(savePath, savePath + BackupExtension);
				}

				// The old file has already become the backup, so the destination is free here. Any
				// failure along the way is logged and reported as false.
				File.Move(tempSavePath, savePath);

				return true;
			}
			catch(Exception e)
			{
				Debug.LogError("Error writing savegame: " + e.Message);
				return false;
			}

		}

		private bool SaveToBinary(Stream stream, byte[] encryptionKey)
		{
			stream.Write(SaveDocument.BinaryTag, 0, 4);
			
			byte[] crcbytes = new byte[4];
			stream.Write(crcbytes, 0, crcbytes.Length);			// placeholder
			
			stream.WriteByte((byte)(encryptionKey != null ? 1 : 0));
			
			using(SaveStream writer = new SaveStream(stream, encryptionKey))
			{
				using(BinaryWriter bw = new BinaryWriter(writer))
				{
					WriteBinary(bw);
				}

				// The key must hold at least four bytes. Its first four, read as a UInt32, mask
				// the CRC, and loading applies the same mask to recover it.
				uint keyxor = encryptionKey != null ? BitConverter.ToUInt32(encryptionKey, 0) : 0;
				crcbytes = BitConverter.GetBytes(writer.Crc ^ keyxor);
			}
			// write out the crc
			stream.Seek(4, SeekOrigin.Begin);
			stream.Write(crcbytes, 0, crcbytes.Length);
			
			return true;
		}
		
		public static SaveDocument Load(string savePath)
		{
			return Load(savePath, null);
		}
		
		public static DateTime GetCreationDateUtc(string savePath, DateTime defaultDate = default(DateTime))
		{
			// Checks only the main file and never consults the backup.
			return File.Exists(savePath + ".bin") ? File.GetCreationTimeUtc(savePath + ".bin") : defaultDate;
		}

		public static SaveDocument Load(string savePath, byte[] encryptionKey)
		{
			return LoadFromBinary(savePath + ".bin", encryptionKey);
		}

		private static readonly string BackupExtension = ".bkp";

		private static SaveDocument LoadFromBinary(string savePath, byte[] encryptionKey)
		{
			bool isBackupExtension = Path.GetExtension(savePath) == BackupExtension;

			// if current file didn't exist try loading backup
			if (!File.Exists(savePath) && !isBackupExtension) {
				// There is only one level of fallback: a path that already ends in the backup
				// extension never retries.
				return LoadFromBinary(savePath + BackupExtension, encryptionKey);
			}

			try
			{
				using (FileStream fs = File.OpenRead(savePath))
				{
					var saveDocument = LoadFromBinary(fs, encryptionKey);

					// if current save file was corrupted, try loading backup
					if(saveDocument == null && !isBackupExtension) {
						return LoadFromBinary(savePath + BackupExtension, encryptionKey);
					}

					return saveDocument;
				}
			}
			catch(Exception e)
			{
				// An exception while reading lands here and returns null without trying the
				// backup.
				Debug.LogError("Error reading savegame: " + e.Message);
				return null;
			}
		}

		private static SaveDocument LoadFromBinary(Stream stream, byte[] encryptionKey)
		{
			SaveDocument doc = new SaveDocument();
			
			// read the tag
			byte[] tag = new byte[4];
			stream.Read(tag, 0, 4);
			
			if(!tag.SequenceEqual(BinaryTag))
			{
				return null;
			}
			
			// read the crc
			byte[] crcbytes = new byte[4];
			stream.Read(crcbytes, 0, 4);
			
			// is this savegame encrypted ?
			bool encrypted = stream.ReadByte() == 1;
			// compare our key to that
			if(encrypted && encryptionKey == null) {
				return null;
			}
			// An unencrypted file ignores any key passed in, so its CRC is compared unmasked and
			// SaveStream receives a null key.
			if(!encrypted) {
				// wont be read, so clear
				encryptionKey = null;
			}

			// check crc
			uint keyxor = encryptionKey != null ? BitConverter.ToUInt32(encryptionKey, 0) : 0;
			uint crcFromSavedFile = BitConverter.ToUInt32(crcbytes, 0) ^ keyxor;

			if(crcFromSavedFile != SaveStream.GetCrc(stream))
			{
				return null;
			}
			
			// load the savegame
			using(SaveStream reader = new SaveStream(stream, encryptionKey))
			{
				using(BinaryReader r = new BinaryReader(reader))
				{
					doc.ReadBinary(r);
				}
			}
			
			return doc;
		}
		
		public byte[] ToRawBytes()
		{
			using(MemoryStream memstream = new MemoryStream())
			{
				using(BinaryWriter writer = new BinaryWriter(memstream))
				{
					WriteBinary(writer);
				}
				
				return memstream.ToArray();
			}
		}
		
		public static SaveDocument FromRawBytes(byte[] data)
		{
			// Null or empty input yields an empty document at UndefinedVersion instead of
			// throwing.
			if(data == null || data.Length == 0) {
				return new SaveDocument();
			}
			
			using(MemoryStream memstream = new MemoryStream(data))
			{
				using(BinaryReader reader = new BinaryReader(memstream))
				{
					SaveDocument sd = new SaveDocument();
					sd.ReadBinary(reader);
					return sd;
				}
			}
		}
	}

}
