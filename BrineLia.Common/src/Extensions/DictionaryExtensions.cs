/*
 * Adds a key or overwrites its value in any IDictionary, so a repeated key never makes Add throw.
 */
using System.Collections.Generic;

namespace BrineLia.Common.Extensions
{
    public static class DictionaryExtensions
    {
        public static void AddOrUpdate<K, V>(this IDictionary<K, V> dictionary, K key, V value)
        {
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, value);
            }
            else
            {
                dictionary[key] = value;
            }
        }
    }
}
