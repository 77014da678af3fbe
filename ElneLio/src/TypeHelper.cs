using System;
using System.Collections;

namespace ElneLio
{
    public static class TypeHelper
    {
        /// <summary>
        /// A type counts as a collection when its values can be used as ICollection (arrays,
        /// lists and the like); string is not one.
        /// </summary>
        public static bool IsCollection(Type type)
        {
            return type != null && typeof(ICollection).IsAssignableFrom(type);
        }

        public static bool CheckIfSystemTypeIsCollection(this Type type)
        {
            return IsCollection(type);
        }

        /// <summary>
        /// Runtime type of each item; throws ArgumentNullException for a null item.
        /// </summary>
        public static Type[] GetTypeArray(this object[] items)
        {
            return Type.GetTypeArray(items);
        }

        /// <summary>
        /// Returns a reversed copy, e.g. to turn little-endian BitConverter bytes into big-endian.
        /// </summary>
        public static byte[] RevertSequenceOfBytes(byte[] bytes)
        {
            byte[] reverted = (byte[])bytes.Clone();
            Array.Reverse(reverted);
            return reverted;
        }
    }
}
