/*
 * Keeps a saved number as both a long and a double. IsWhole marks the long as exact, and the
 * binary form writes that flag and then only the exact value, so ReadBinary rebuilds the other
 * from it.
 */
using System.IO;

namespace BRIBEVEL.Core
{
	/// <summary>
	/// Wraps a number in a SaveValue. Whole numbers keep all 64 bits; others are kept as a double.
	/// </summary>
	public class SaveNumber : SaveValue, IBinarizable
	{
		public SaveNumber(){}

		public SaveNumber(long val)
		{
			Long = val;
			Double = val;
			IsWhole = true;
		}

		public SaveNumber(double val)
		{
			// The cast truncates: 2.7 gives Long 2, and IsWhole stays false.
			Long = (long)val;
			Double = val;
		}

		public long Long{ get; private set;}
		public double Double{ get; private set;}
		public bool IsWhole{ get; private set;}

		public override SaveValueType GetSaveValueType()
		{
			return SaveValueType.Number;
		}

		public void WriteBinary(BinaryWriter writer, KeyStore keyStore)
		{
			writer.Write(IsWhole);
			if(IsWhole) {
				writer.Write(Long);
			} else {
				writer.Write(Double);
			}
		}

		public void ReadBinary(BinaryReader reader, KeyStore keyStore)
		{
			// The flag must be read first, because it decides how the next eight bytes are read.
			IsWhole = reader.ReadBoolean();
			Long = IsWhole ? reader.ReadInt64() : 0;
			Double = IsWhole ? Long : reader.ReadDouble();
			if(!IsWhole) {
				Long = (long)Double;
			}
		}
	}
}
