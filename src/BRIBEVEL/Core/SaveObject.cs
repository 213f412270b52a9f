using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRIBEVEL.Core
{
	/// <summary>
	/// String-keyed map of values. Binary form: an int32 count, then for each entry a key string, a
	/// type byte and the value's payload. Entries are written in dictionary enumeration order.
	/// </summary>
	public class SaveObject : SaveValue, IEnumerable<KeyValuePair<string, SaveValue>>, IBinarizable
	{
		// Private fields
		private Dictionary<string, SaveValue> _items;

		// Constructor
		public SaveObject ()
		{
			_items = new Dictionary<string, SaveValue> ();
		}

		/// <summary>
		/// Creates an encoded string containing all the information in this SaveObject class
		/// </summary>
		public string ToBase64String ()
		{
			string result;
			MemoryStream memoryStream = new MemoryStream ();
			using (BinaryWriter binaryWriter = new BinaryWriter (memoryStream)) {
				// A fresh KeyStore is used here and in FromBase64String, so keys map back only
				// within this pair of methods.
				WriteBinary (binaryWriter, new KeyStore ());
				memoryStream.Flush ();
				// GetBuffer returns the whole internal buffer, which can be longer than the bytes
				// written. The extra bytes are encoded too, and ReadBinary stops at the stored
				// count before reaching them.
				result = System.Convert.ToBase64String (memoryStream.GetBuffer ());
			}
			return result;
		}

		/// <summary>
		/// Returns a SaveObject filled using the fingerprint passed as parameter, which should be a string created using the
		/// ToBase64String() method
		/// </summary>
		public static SaveObject FromBase64String (string base64String)
		{
			// Null or empty input returns null, not an empty object.
			if (string.IsNullOrEmpty (base64String)) {
				return null;
			}
			SaveObject saveObject = new SaveObject ();
			// Invalid Base64 throws FormatException.
			MemoryStream input = new MemoryStream (System.Convert.FromBase64String (base64String));
			using (BinaryReader binaryReader = new BinaryReader (input)) {
				saveObject.ReadBinary (binaryReader, new KeyStore ());
			}
			return saveObject;
		}

		/// <summary>
		/// Gets the SaveValueType type
		/// </summary>
		public override SaveValueType GetSaveValueType ()
		{
			return SaveValueType.Object;
		}

		/// @cond UNDOCUMENTED
		public SaveValue this [System.Enum e] {
			get { return this [e.ToString ()]; }
			set { this [e.ToString ()] = value; }
		}

		/// <summary>
		/// SaveObject[ Enum e, string comment ] property
		/// </summary>
		public SaveValue this [System.Enum e, string comment] {
			set { this [e.ToString (), comment] = value; }
		}
		/// @endcond

		/// <summary>
		/// SaveObject[ key ] property
		/// </summary>
		public SaveValue this [string key] {
			get { SaveValue val; return _items.TryGetValue (key, out val) ? val : null; }
			set { _items [key] = value; }
		}

		/// <summary>
		/// SaveObject[ key, comment ] property
		/// </summary>
		public SaveValue this [string key, string comment] {
			set { _items [key] = value; }
		}

		/// <summary>
		/// Gets the item with specified key, or defaultValue if not present
		/// </summary>
		public SaveValue Get (string key, SaveValue defaultValue)
		{
			// The default is returned only when the key is absent. A key stored with a null value
			// returns null.
			SaveValue val; return _items.TryGetValue (key, out val) ? val : defaultValue;
		}

		/// <summary>
		/// Gets the item with specified enum value, or defaultValue if not present
		/// </summary>
		public SaveValue Get (System.Enum e, SaveValue defaultValue)
		{
			// Enum keys use the member name, so renaming a member leaves saved data under the old
			// name.
			return Get (e.ToString (), defaultValue);
		}

		/// <summary>
		/// Returns whether the save object has an item with key e.ToString()
		/// </summary>
		public bool Has (System.Enum e)
		{
			return Has (e.ToString ());
		}

		/// <summary>
		/// Returns whether the save object has an item with specified key
		/// </summary>
		public bool Has (string key)
		{
			// A null key throws ArgumentNullException.
			return _items.ContainsKey (key);
		}

		/// <summary>
		/// Custom enumerator
		/// </summary>
		public IEnumerator<KeyValuePair<string, SaveValue>> GetEnumerator ()
		{
			return _items.GetEnumerator ();
		}

		/// <summary>
		/// Custom enumerator
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}

		/// <summary>
		/// Writes the binary data to writer
		/// </summary>
		public void WriteBinary (BinaryWriter writer, KeyStore keyStore)
		{
			// Only IBinarizable values are counted, so the header matches the entries written.
			writer.Write (_items.Count (pair => pair.Value is IBinarizable));
			foreach (var pair in _items) {
				var binaryVal = pair.Value as IBinarizable;
				if (binaryVal != null) {
					// With a KeyStore, the string written is whatever keyStore.Add returns.
					// ReadBinary maps it back with keyStore.Get, so writer and reader need
					// matching stores, or both null.
					writer.Write (keyStore != null ? keyStore.Add (pair.Key) : pair.Key);
					writer.Write ((byte)pair.Value.GetSaveValueType ());
					binaryVal.WriteBinary (writer, keyStore);
				}
			}
		}

		/// <summary>
		/// Reads binary data from reader
		/// </summary>
		public void ReadBinary (BinaryReader reader, KeyStore keyStore)
		{
			var totalKeys = reader.ReadInt32 ();
			for (var i = 0; i < totalKeys; i++) {
				string key = reader.ReadString ();
				key = keyStore == null ? key : keyStore.Get (key);
				var valueType = reader.ReadByte ();
				var newValue = SaveValue.Instantiate (valueType);
				var iBinarizable = newValue as IBinarizable;
				if (iBinarizable != null) {
					iBinarizable.ReadBinary (reader, keyStore);
					// Indexer assignment lets a repeated key overwrite the earlier value instead
					// of throwing.
					_items [key] = newValue;
				}
			}
		}
	}
}
