using System.IO;

namespace BRIBEVEL.Core
{
	/// <summary>
	/// Wraps a boolean in a SaveValue, so it can be stored in a SaveObject.
	/// </summary>
	public class SaveBool : SaveValue, IBinarizable
	{
		public SaveBool(){}

		public SaveBool(bool val)
		{
			Value = val;
		}

		public bool Value{ get; set;}

	    public override SaveValueType GetSaveValueType()
		{
			return SaveValueType.Bool;
		}

		public static implicit operator SaveBool(bool val)
		{
			return new SaveBool(val);
		}
		
		/// <summary>
		/// Throws if val is null.
		/// </summary>
		public static implicit operator bool(SaveBool val)
		{
			return val.Value;
		}

		public void WriteBinary(BinaryWriter writer, KeyStore keyStore)
		{
			// Written as one byte by BinaryWriter.
			writer.Write(Value);
		}

		public void ReadBinary(BinaryReader reader, KeyStore keyStore)
		{
			Value = reader.ReadBoolean();
		}
	}
}
