using System.Collections.Generic;

namespace BRIBEVEL.Core
{
	/// <summary>
	/// Stores a list of all keys that are saved in this document.
	/// Allows us write a reference as a shorthand for the key, using the the index number instead of the key.
	/// </summary>
	public class KeyStore
	{
		private List<string> _keys = new List<string>();

		public KeyStore()
		{
		}

		/// <summary>
		/// Add the specified key. If key is already existing, returns a reference to it. Use this when writing the document.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		public string Add(string key)
		{
			// The first occurrence is stored in full; later ones become "$" plus its index, e.g.
			// the second use of "hp" becomes "$0" if "hp" came first.
			int index = _keys.IndexOf(key);
			if(index != -1) {
				return "$" + index;
			} else {
				_keys.Add(key);
				return key;
			}
		}

		/// <summary>
		/// Get the specified key. Key can be either an actual key (and it will return same key) or a reference.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		public string Get(string key)
		{
			int index = -1;
			// Get has to see keys in the same order Add did, or references resolve to the wrong
			// index.
			if(key.StartsWith("$") && int.TryParse(key.Substring(1), out index) && index != -1) {
				return _keys[index];
			}
			
			// Plain keys are registered here so that later references line up with the writer's
			// indexes.
			index = _keys.IndexOf(key);
			if(index == -1) {
				_keys.Add(key);
			}
			return key;
		}
	}
}
