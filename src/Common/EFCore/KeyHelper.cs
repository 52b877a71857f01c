/*
 * Turns key text into a Guid, a number or a string, chosen by testing the requested type against a
 * fixed list.
 */
namespace Talrenia.Common.EFCore;

public static class KeyHelper
{
    /// <summary>
    /// Example: ParseKeyValue&lt;int&gt;("42") returns 42. Malformed text throws from the matching
    /// Parse method, and a type not in the list throws InvalidOperationException. Casting through
    /// object lets the parsed value be returned as TKey.
    /// </summary>
    public static TKey ParseKeyValue<TKey>(string value) where TKey : IEquatable<TKey>
    {
        var type = typeof(TKey);
        if (type == typeof(Guid))
        {
            return (TKey)(object)Guid.Parse(value);
        }
        else if (type == typeof(int))
        {
            return (TKey)(object)int.Parse(value);
        }
        else if (type == typeof(long))
        {
            return (TKey)(object)long.Parse(value);
        }
        else if (type == typeof(short))
        {
            return (TKey)(object)short.Parse(value);
        }
        else if (type == typeof(byte))
        {
            return (TKey)(object)byte.Parse(value);
        }
        else if (type == typeof(decimal))
        {
            // decimal, float and double are parsed with the current culture's number format.
            return (TKey)(object)decimal.Parse(value);
        }
        else if (type == typeof(float))
        {
            return (TKey)(object)float.Parse(value);
        }
        else if (type == typeof(double))
        {
            return (TKey)(object)double.Parse(value);
        }
        else if (type == typeof(string))
        {
            return (TKey)(object)value;
        }
        else
        {
            throw new InvalidOperationException($"Key type {type.FullName} not supported");
        }
    }
}
