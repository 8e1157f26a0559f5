// Stand-in for the game's utility library (namespace HG): small working helpers; not the game's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace HG
{
    public static class StringBuilderPool
    {
        static readonly Stack<StringBuilder> pool = new Stack<StringBuilder>();

        public static StringBuilder RentStringBuilder() => pool.Count > 0 ? pool.Pop().Clear() : new StringBuilder();
        public static void ReturnStringBuilder(StringBuilder stringBuilder) => pool.Push(stringBuilder);
    }

    public static class StringBuilderExtensions
    {
        /// <summary>Appends the value with at least minDigits digits (zero padded) and at most maxDigits (the lowest ones).</summary>
        public static StringBuilder AppendInt(this StringBuilder stringBuilder, int value, uint minDigits = 1, uint maxDigits = uint.MaxValue)
        {
            string digits = Math.Abs((long)value).ToString(CultureInfo.InvariantCulture).PadLeft((int)Math.Min(minDigits, 20u), '0');
            if (digits.Length > maxDigits) digits = digits.Substring(digits.Length - (int)maxDigits);
            return stringBuilder.Append(value < 0 ? "-" : "").Append(digits);
        }
    }

    public static class ArrayUtils
    {
        public static void ArrayAppend<T>(ref T[] array, ref T value)
        {
            Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = value;
        }

        public static void ArrayRemoveAtAndResize<T>(ref T[] array, int position, int count = 1)
        {
            Array.Copy(array, position + count, array, position, array.Length - position - count);
            Array.Resize(ref array, array.Length - count);
        }
    }
}

namespace HG.Reflection
{
    /// <summary>
    /// Empty in this stub; the game's SearchableAttribute also records its target, so instances can
    /// be looked up by attribute type.
    /// </summary>
    public class SearchableAttribute : Attribute { }
}
