/*
 * Bit-flag helpers for enums: test whether bits are all set or the values are equal, and return a
 * value with bits added or cleared.
 */
using System;
namespace EnumExtensions{
	public static class EnumerationExtensions {

		public static bool Has<T>(this System.Enum type, T value) {
			// Unboxing to int only works for int-backed enums, and a zero value always passes this
			// test.
			return ((int)(object)type & (int)(object)value) == (int)(object)value;
		}

		public static bool Is<T>(this Enum type, T value) {
			return (int)(object)type == (int)(object)value;
		}


		public static T Add<T>(this System.Enum type, T value) {
			return (T)(object)((int)(object)type | (int)(object)value);
		}


		public static T Remove<T>(this System.Enum type, T value) {
			return (T)(object)((int)(object)type & ~(int)(object)value);
		}
			
	}
}
