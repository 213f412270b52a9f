/*
 * Callback type that fills a member-map dictionary for a given type.
 */
using System;

namespace SimpleJson.Reflection
{
    public delegate void MemberMapLoader(Type type, SafeDictionary<string, CacheResolver.MemberMap> memberMaps);
}
