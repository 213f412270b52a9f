/*
 * Item data type for coin packs; it adds nothing to ItemData.
 */
using UnityEngine;

public class CoinsPackData : ItemData
{
}
