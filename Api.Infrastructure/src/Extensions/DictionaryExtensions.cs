/*
 * Dictionary lookup helpers built on TryGetValue. GetOrDefault returns default(TValue) on a miss,
 * so a missing key and a stored default look the same. GetOrAdd runs its factory only on a miss,
 * stores the result under the key and returns it.
 */
using System;
using System.Collections.Generic;

namespace Api.Infrastructure.Extensions;

public static class DictionaryExtensions
{
    public static TValue? GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
    {
        if (!dictionary.TryGetValue(key, out var result))
        {
            return default;
        }

        return result;
    }

    public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> factory)
    {
        if (dictionary.TryGetValue(key, out var result))
        {
            return result;
        }

        return dictionary[key] = factory(key);
    }

    public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
    {
        return dictionary.GetOrAdd(key, k => factory());
    }
}
