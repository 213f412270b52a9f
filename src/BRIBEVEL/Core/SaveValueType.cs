/*
 * Value kinds for saved data, named like JSON's types; Invalid is first, so default(SaveValueType)
 * is Invalid.
 */
using System;

namespace BRIBEVEL.Core
{
    public enum SaveValueType
    {
        Invalid,
        Object,
        Array,
        String,
        Number,
        Bool,
    }
}
