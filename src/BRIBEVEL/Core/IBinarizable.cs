/*
 * Contract for objects written to and read from binary streams with a KeyStore.
 */
using System.IO;
using UnityEngine;

namespace BRIBEVEL.Core
{
    public interface IBinarizable
    {
        void WriteBinary(BinaryWriter writer, KeyStore keyStore);
        void ReadBinary(BinaryReader reader, KeyStore keyStore);
    }
}
