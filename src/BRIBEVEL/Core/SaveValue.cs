using System.IO;

namespace BRIBEVEL.Core
{
	/// <summary>
	/// Base of every value a SaveDocument holds. Plain values convert to it implicitly and back explicitly.
	/// </summary>
	public abstract class SaveValue
	{
		public abstract SaveValueType GetSaveValueType();

		/// <summary>
		/// Creates an empty value of the type tag read from a binary document; null for an unknown tag.
		/// </summary>
		public static SaveValue Instantiate(byte type)
		{
			switch ((SaveValueType)type) {
				case SaveValueType.Object: return new SaveObject();
				case SaveValueType.Array: return new SaveArray();
				case SaveValueType.String: return new SaveString();
				case SaveValueType.Number: return new SaveNumber();
				case SaveValueType.Bool: return new SaveBool();
				default: return null;
			}
		}

		public static implicit operator SaveValue(int val) { return new SaveNumber(val); }
		public static implicit operator SaveValue(long val) { return new SaveNumber(val); }
		public static implicit operator SaveValue(float val) { return new SaveNumber(val); }
		public static implicit operator SaveValue(double val) { return new SaveNumber(val); }
		public static implicit operator SaveValue(bool val) { return new SaveBool(val); }
		public static implicit operator SaveValue(string val) { return new SaveString(val); }

		public static explicit operator int(SaveValue val) { return (int)((SaveNumber)val).Long; }
		public static explicit operator long(SaveValue val) { return ((SaveNumber)val).Long; }
		public static explicit operator float(SaveValue val) { return (float)((SaveNumber)val).Double; }
		public static explicit operator double(SaveValue val) { return ((SaveNumber)val).Double; }
		public static explicit operator bool(SaveValue val) { return ((SaveBool)val).Value; }
		public static explicit operator string(SaveValue val) { return ((SaveString)val).Value; }
	}
}
