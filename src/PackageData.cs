/*
 * Adds nothing to ItemPackData; PackageStoreItem casts its Item to this type.
 */
using UnityEngine;

public class PackageData : ItemPackData
{

}
