/*
 * String utilities: random strings and hex tokens from a cryptographic generator, timestamps, enum
 * parsing, regex stripping, custom-separator number formatting, email shape checks, word wrapping,
 * MD5 hex digests and a few extension methods. The methods are independent except that
 * TryExtractInt uses GetRegexMatch, and GetFormattedString overwrites the shared static
 * numberFormat field on each call before using it.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Globalization;
using System.Text;
using System.Linq;

namespace Brinevex.Common.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// These patterns match the characters to remove, so passing them to GetRegexMatch keeps
        /// only letters, or only letters and digits.
        /// </summary>
        public const string REGEX_PATTERN_CHARS_ONLY = "[^a-zA-Z]";
        public const string REGEX_PATTERN_CHARS_AND_NUMBERS = "[^a-zA-Z0-9]";

        private static NumberFormatInfo numberFormat;

        public const string ALPHA = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public const string NUMERIC = "0123456789";
        public const string ALPHA_NUMERIC = ALPHA + NUMERIC;

        /// <summary>
        /// Each output character comes from one random byte taken modulo the set length, so with
        /// ALPHA a byte of 30 gives 30 % 26 = 4, the letter E; an empty characterSet with a
        /// positive length throws on the modulo.
        /// </summary>
        public static string GetRandomString(int length, string characterSet)
        {
            string result = "";
            int pos = 0;

            byte[] randomNumbers = new byte[length];

            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            rng.GetBytes(randomNumbers);

            int strlen = characterSet.Length;

            for (int i = 0; i < length; i++)
            {
                pos = (int)randomNumbers[i];
                pos %= strlen;

                result += characterSet.Substring(pos, 1);
            }

            return result;
		}

        public static string GetTimestamp()
        {
            return GetTimestamp(string.Empty);
        }

        /// <summary>
        /// The separator goes between every pair of fields, so "-" gives the local-time pattern
        /// yyyy-MM-dd-HH-mm-ss, and the parameterless overload gives fourteen digits run together.
        /// </summary>
        public static string GetTimestamp(string separator)
        {
            return DateTime.Now.ToString(string.Format("yyyy{0}MM{1}dd{2}HH{3}mm{4}ss", separator, separator, separator, separator, separator));
        }

        /// <summary>
        /// Surrounding whitespace is trimmed and matching is case-sensitive; an unknown name
        /// throws.
        /// </summary>
        public static T ToEnum<T>(string name)
        {
            return (T) Enum.Parse(typeof(T), name.Trim());
        }

        public static string GetRegexMatch(string value, string regexPattern)
        {
            return System.Text.RegularExpressions.Regex.Replace(value, regexPattern, string.Empty);
        }

        /// <summary>
        /// All non-digits are dropped before parsing, so "a1b2" yields 12; no digits, or more than
        /// an int holds, returns false.
        /// </summary>
        public static bool TryExtractInt(string value, out int number)
        {
            var result = StringHelper.GetRegexMatch(value, "[^0-9]");

            return int.TryParse(result, out number);
        }

        //Note, this will round decimals
        public static string GetFormattedString(decimal value, int numberOfDecimals, string decimalSeparator = ".")
        {

            numberFormat = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
            numberFormat.NumberDecimalSeparator = decimalSeparator;
            numberFormat.NumberDecimalDigits = numberOfDecimals;

            // For 2 decimals the pattern becomes {0:0.00}, so 3.456 formats as 3.46 using the
            // given separator.
            StringBuilder pattern = new StringBuilder("{0:0.");

            for(int i = 0; i < numberOfDecimals; i++)
            {
                pattern.Append("0");
            }

            pattern.Append("}");

            return string.Format(numberFormat, pattern.ToString(), value);
        }

        public static string GetRandomHash()
        {
			var random = RandomNumberGenerator.Create();
			byte[] buffer = new byte[8];
			random.GetBytes(buffer);
			// Eight random bytes read as one unsigned 64-bit number always give sixteen upper-case
			// hex digits, zero-padded.
			return BitConverter.ToUInt64(buffer, 0).ToString("X16");
		}

        /// <summary>
        /// Splits string by uppercase
        /// Example: wordToSplit -> word To Split
        /// </summary>
        public static string SplitUppercase(string value)
        {
            return Regex.Replace(value, "([a-z])([A-Z])", "$1 $2");
        }

        public static bool IsValidEmail(string email)
        {
			if (string.IsNullOrEmpty(email))
			{
				return false;
			}

			// Spaces are rejected first; the regex then requires a single @ with text before it
			// and a dot with text on both sides after it.
			if (email.IndexOf(" ") != -1)
            {
                return false;
            }

            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);
        }

		public static string Wrap(this string text, int max)
		{
			int charCount = 0;

			// A running character counter assigns each word a line: when the word plus a space
			// would reach max, the counter jumps to the next multiple of max, and the counter
			// divided by max becomes the group key.
			string[] lines = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
								 .GroupBy(w => (charCount += (((charCount % max) + w.Length + 1 >= max)
															  ? max - (charCount % max) : 0) + w.Length + 1) / max)
								 .Select(g => string.Join(" ", g.ToArray()))
								 .ToArray();

			return string.Join(Environment.NewLine, lines);
		}

		public static string CalculateMD5Hash(string input)
		{
			MD5 md5 = MD5.Create();
			byte[] inputBytes = Encoding.UTF8.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);

			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < hash.Length; i++)
			{
				// Each byte becomes two upper-case hex digits, giving 32 characters for MD5's 16
				// bytes.
				sb.Append(hash[i].ToString("X2"));
			}
			return sb.ToString();
		}

		public static string TrimToNull(this string input)
		{
			if (input == null)
			{
				return null;
			}

			if (string.IsNullOrWhiteSpace(input))
			{
				return null;
			}

			return input;
		}

		public static string Replace(this string input, string[] source, string[] destination)
		{
			// Pairs are applied in array order, so text produced by an earlier replacement can be
			// replaced again by a later pair; extra destination entries are ignored.
			if (source.Length > destination.Length)
			{
				throw new ArgumentOutOfRangeException("Source array can not contain more characters then destination array.");
			}

			for (int i = 0; i < source.Length; i++)
			{
				input = input.Replace(source[i], destination[i]);
			}

			return input;
		}
    }
}
