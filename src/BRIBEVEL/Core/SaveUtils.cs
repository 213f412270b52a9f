using System;
using UnityEngine;


namespace BRIBEVEL.Core
{
	public static class SaveUtils
	{
		/// <summary>
		/// Saves a Vector3, can be loaded through LoadVector3.
		/// </summary>
		/// <param name="vector">vector</param>
		public static SaveArray SaveVector3 (Vector3 vector)
		{
			// Stored as [x, y, z]. Labels are dropped by Add, so only position matters.
			return new SaveArray  
{
				{ vector.x, "X" }, 
				{ vector.y, "Y" }, 
				{ vector.z, "Z" }
			};
		}

		/// <summary>
		/// Loads a Vector3 previously saved through SaveVector3.
		/// </summary>
		/// <param name="saveValue">SaveValue</param>
		public static Vector3 LoadVector3 (SaveValue saveValue)
		{
			// Anything other than a SaveArray yields Vector3.zero. An array with fewer than 3
			// items throws.
			var arr = saveValue as SaveArray;
			if (arr == null) {
				return Vector3.zero;
			}
			return new Vector3 ((float)arr [0], (float)arr [1], (float)arr [2]);
		}

		/// <summary>
		/// Saves an enum. It can be loaded through LoadEnum.
		/// </summary>
		/// <param name="enumValue">an enum value</param>
		public static SaveString SaveEnum<T> (T enumValue)
		{
			// Stored by member name, so renaming a member breaks loading, but reordering or
			// renumbering members does not.
			return new SaveString (enumValue.ToString ());
		}

		/// <summary>
		/// Loads an enum previously saved through SaveEnum. Needs appropriate type as T.
		/// </summary>
		/// <param name="saveValue">SaveValue</param>
		public static T LoadEnum<T> (SaveValue saveValue)
		{
			var str = saveValue as SaveString;
			if (str == null) {
				return default(T);
			}
			// Enum.Parse is case-sensitive and throws ArgumentException for an unknown name.
			return (T)Enum.Parse (typeof(T), (string)str);
		}


		/// <summary>
		/// Saves the exact values of a DateTime, can be rebuilt through LoadDateTime. Note that this function requires a UTC time zone DateTime.
		/// </summary>
		/// <param name="dateTime">Date time.</param>
		public static SaveArray SaveDateTime (DateTime dateTime)
		{
			// Only UTC is accepted because loading always produces a Utc-kind value, so the same
			// instant comes back.
			if (dateTime.Kind != DateTimeKind.Utc) {
				throw new InvalidTimeZoneException ("DateTime should be UTC");
			}

			// Seven ints down to milliseconds. Ticks below one millisecond are lost.
			return new SaveArray{
				{ dateTime.Year, "Year"},
				{ dateTime.Month, "Month"},
				{ dateTime.Day, "Day" },
				{ dateTime.Hour, "Hour" },
				{ dateTime.Minute, "Minute" },
				{ dateTime.Second, "Second" },
				{ dateTime.Millisecond, "Millisecond" }
			};
		}

		/// <summary>
		/// Loads a DateTime previously saved through SaveDateTime.
		/// </summary>
		/// <param name="saveValue">SaveValue</param>
		public static DateTime LoadDateTime (SaveValue saveValue, DateTime defaultDate = new DateTime ())
		{
			// A single number is taken as ticks, a second accepted form.
			if (saveValue is SaveNumber) {
				return new DateTime ((long)saveValue, System.DateTimeKind.Utc);
			}

			var arr = saveValue as SaveArray;
			if (arr != null) {
				// The fields are read by position in the order SaveDateTime writes them.
				return new DateTime ((int)arr [0], (int)arr [1], (int)arr [2], (int)arr [3], (int)arr [4], (int)arr [5], (int)arr [6], DateTimeKind.Utc);
			}
			return defaultDate;
		}

		/// <summary>
		/// Saves the TimeSpan, can be loaded through LoadTimeSpan.
		/// </summary>
		/// <param name="timeSpan">Time span.</param>
		public static SaveValue SaveTimeSpan (TimeSpan timeSpan)
		{
			// Each component carries the span's sign and the TimeSpan constructor adds them back.
			// For example, minus 1.5 hours is stored as [0, -1, -30, 0, 0]. Sub-millisecond ticks
			// are lost.
			return new SaveArray{
				{ timeSpan.Days, "Days" },
				{ timeSpan.Hours, "Hours" },
				{ timeSpan.Minutes, "Minutes" },
				{ timeSpan.Seconds, "Seconds" },
				{ timeSpan.Milliseconds, "Milliseconds" }
			};
		}

		/// <summary>
		/// Loads a TimeSpan previously saved through SaveTimeSpan.
		/// </summary>
		/// <param name="saveValue">SaveValue</param>
		public static TimeSpan LoadTimeSpan (SaveValue saveValue)
		{
			if (saveValue is SaveNumber) {
				// A single number is taken as ticks.
				return new TimeSpan ((long)saveValue);
			}

			var arr = saveValue as SaveArray;
			if (arr != null) {
				// Order is days, hours, minutes, seconds, milliseconds, matching SaveTimeSpan.
				return new TimeSpan ((int)arr [0], (int)arr [1], (int)arr [2], (int)arr [3], (int)arr [4]);
			}
			// Any other value loads as zero.
			return TimeSpan.Zero;
		}
	}
}
