/*
 * Keeps a SaveDocument as serialized bytes. Each read of Document parses a new copy, so edits must
 * be assigned back.
 */
using UnityEngine;

namespace BRIBEVEL.Core
{
	public class SaveDocumentAsset : ScriptableObject
	{
		[HideInInspector]
		public byte[] _data;
		
		public SaveDocument Document
		{
			get
			{
				return SaveDocument.FromRawBytes(_data);
			}
			set
			{
				_data = value.ToRawBytes();
			}
		}
	}
}
