using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRIBEVEL.Core
{
	/// <summary>
	/// Ordered list of values. Binary form: an int32 count, then for each item a type byte followed
	/// by the item's own payload.
	/// </summary>
	public class SaveArray : SaveValue, IEnumerable<SaveValue>, IBinarizable
	{
		// Private fields
		private List<SaveValue> _items;

		// Constructor
		public SaveArray ()
		{
			_items = new List<SaveValue> ();
		}


		/// <summary>
		/// Gets the SaveValueType type
		/// </summary>
		public override SaveValueType GetSaveValueType ()
		{
			return SaveValueType.Array;
		}

		/// <summary>
		/// Adds an item to the list
		/// </summary>
		public void Add (SaveValue val)
		{
			_items.Add (val);
		}

		/// <summary>
		/// Adds an item with comment to the list
		/// </summary>
		public void Add (SaveValue val, string comment)
		{
			// The comment is not stored. This overload exists so collection initializers can use {
			// value, "label" }, as SaveUtils does.
			_items.Add (val);
		}

		/// <summary>
		/// SaveArray[index] property
		/// </summary>
		public SaveValue this [int index] { get { return _items [index]; } }

		/// <summary>
		/// Gets total number of items in the array
		/// </summary>
		public int Count { get { return _items.Count; } }


		/// <summary>
		/// Custom enumerator
		/// </summary>
		public IEnumerator<SaveValue> GetEnumerator ()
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
			// Only IBinarizable items are counted, so the header matches the entries actually
			// written. Other items are left out of the output.
			writer.Write (_items.Count (item => item is IBinarizable));
			foreach (var item in _items) {
				var binaryItem = item as IBinarizable;
				if (binaryItem != null) {
					writer.Write ((byte)item.GetSaveValueType ());
					binaryItem.WriteBinary (writer, keyStore);
				}
			}
		}

		/// <summary>
		/// Reads binary data from reader
		/// </summary>
		public void ReadBinary (BinaryReader reader, KeyStore keyStore)
		{
			// The read order must mirror WriteBinary: count first, then a type byte and a payload
			// for each item.
			var totalItems = reader.ReadInt32 ();
			for (var i = 0; i < totalItems; i++) {
				var valueType = reader.ReadByte ();
				var newValue = SaveValue.Instantiate (valueType);
				var iBinarizable = newValue as IBinarizable;
				if (iBinarizable != null) {
					iBinarizable.ReadBinary (reader, keyStore);
					_items.Add (newValue);
				}
			}
		}
	}
}
