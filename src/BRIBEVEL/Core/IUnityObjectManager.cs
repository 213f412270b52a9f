/*
 * Abstraction over creating and destroying Unity objects, with signatures matching
 * UnityEngine.Object's Instantiate, Destroy and DestroyImmediate.
 */
using UnityEngine;

namespace BRIBEVEL.Core
{
    public interface IUnityObjectManager
    {
        Object Instantiate(Object original);
        Object Instantiate(Object original, Vector3 position, Quaternion rotation);
        void Destroy(Object obj, float t = 0.0F);
        void DestroyImmediate(Object obj, bool allowDestroyingAssets = false);
    }
}
