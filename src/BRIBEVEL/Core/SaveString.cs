/*
 * Wraps a string as a save value that is written and read as one length-prefixed BinaryWriter
 * string.
 */
using System;
using System.IO;

namespace BRIBEVEL.Core
{
	/// <summary>
	/// Wraps a string, so it can be stored in a SaveDocument.
	/// </summary>
	public class SaveString : SaveValue, IBinarizable
	{
		public SaveString()
		{
			Value = string.Empty;
		}

		public SaveString(string val)
		{
			Value = val;
		}
		
		public string Value{ get; set;}

		public override SaveValueType GetSaveValueType()
		{
			return SaveValueType.String;
		}

		public static implicit operator SaveString(string val)
		{
			return new SaveString(val);
		}
		
		public static implicit operator string(SaveString val)
		{
			return val.Value;
		}

		public void WriteBinary(BinaryWriter writer, KeyStore keyStore)
		{
			// Null is written as an empty string, so a null Value reads back as "" rather than
			// null.
			writer.Write(Value != null ? Value : string.Empty);
		}

		public void ReadBinary(BinaryReader reader, KeyStore keyStore)
		{
			Value = reader.ReadString();
		}
	}
}
