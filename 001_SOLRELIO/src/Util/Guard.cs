/*
 * Argument checks that throw ArgumentNullException for null, and ArgumentException for an empty
 * string, an empty collection or a dictionary that lacks a required key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SOLRELIO.Util
{
	/// <summary>
	/// Argument checks that throw when an argument is unusable.
	/// </summary>
	public static class Guard
	{
		public static void ArgumentNotNull(object argumentValue, string argumentName)
		{
			if (argumentValue == null)
			{
				throw new ArgumentNullException(argumentName);
			}
		}

		public static void StringNotNullOrEmpty(string argumentValue, string argumentName)
		{
			// A string of only spaces passes this check.
			if (string.IsNullOrEmpty(argumentValue))
			{
				throw new ArgumentException(argumentName + " is null or empty", argumentName);
			}
		}

		public static void CollectionNotNullOrEmpty(ICollection argumentValue, string argumentName)
		{
			// The null check runs first, so Count is never read on null, and a null collection
			// gives ArgumentNullException rather than ArgumentException.
			ArgumentNotNull(argumentValue, argumentName);
			if (argumentValue.Count == 0)
			{
				throw new ArgumentException(argumentName + " is empty", argumentName);
			}
		}

		/// <summary>
		/// Throws when one of the keys is not in the dictionary.
		/// </summary>
		public static void ExpectedKeysPresentInDictionary(IDictionary<string, string> dictionary, string argumentName, params string[] keys)
		{
			ArgumentNotNull(dictionary, argumentName);
			// The first missing key throws, so later missing keys go unreported; with no keys
			// given, only the null check applies.
			foreach (string key in keys)
			{
				if (!dictionary.ContainsKey(key))
				{
					throw new ArgumentException(argumentName + " has no " + key, argumentName);
				}
			}
		}
	}
}
