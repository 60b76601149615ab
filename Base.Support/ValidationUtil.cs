/*
 * Input checks built on regular expressions for text scripts, emails and phone numbers, plus
 * length and date comparisons. It also has helpers that replace null arguments with defaults. Each
 * check returns a bool and leaves error reporting to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Base.Support
{
    public static class ValidationUtil
    {
        /// <summary>
        /// The pattern needs at least one character, so an empty string fails. ASCII digits,
        /// letters outside a-z and A-Z such as Arabic, and '&amp;' all fail, because \w covers them
        /// and the first class does not list them; for example, "abc 1" is rejected.
        /// </summary>
        public static bool ValidateEnglishText(this string text)
        {
            // Every character must match one of the two classes.
            return System.Text.RegularExpressions.Regex.IsMatch(text, @"^(([a-zA-Z !""§ $%/()=?*'<> #|;²³~@`´©«»¤¼×{}~`!@$%^*()+=}{|\”’:;،?><,._-])|([^\w#&]))+$");
        }
        public static bool ValidateArabicText(this string text)
        {
            // Accepts only spaces and characters in the Arabic block U+0600 to U+06FF, and needs
            // at least one of them. Latin letters and ASCII digits fail.
            return System.Text.RegularExpressions.Regex.IsMatch(text, @"^[\u0600-\u06FF ]+$");
        }

        public static bool ValidateEmail(this string theEmail)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(theEmail, "^(([^#&@]+(\\.[^#&@]+)*)|(\".+\"))@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}])|(([a-zA-Z\\-0-9-!<>,?|^_/\"'،$%:;~=+\\-\\[\\]\\(\\)\\{\\}\\\\*]+\\.)+[a-zA-Z]{2,}))$");
        }

        public static bool ValidatePhoneNumber(this string phoneNumber)
        {
            // The star allows zero digits, so an empty string passes, while "+20 1" fails on the
            // plus sign and the space.
            return System.Text.RegularExpressions.Regex.IsMatch(phoneNumber, @"^[0-9]*$");
        }


        /// <summary>
        /// These length checks throw NullReferenceException for a null string.
        /// </summary>
        public static bool ValidateTextLengthLessOrEquaCount(this string text, int length)
        {
            return text.Length <= length;
        }

        public static bool ValidateTextLengthEquaCount(this string text, int length)
        {
            return text.Length == length;
        }

        public static bool ValidateTextLengthGreaterOrEqualCount(this string text, int length)
        {
            return text.Length >= length;
        }

        public static bool ValidateDateLessThanNowDate(this DateTime theDate)
        {
            // Compares dates only, in local time, so today's date also returns true.
            return theDate.Date <= DateTime.Now.Date;
        }

        /// <summary>
        /// This is not an extension method. Null, empty and whitespace-only text all return false.
        /// </summary>
        public static bool ValidateMandatoryText(string Text)
        {
            bool IsValid = true;

            String Value = string.IsNullOrEmpty(Text) ? Text
                                                      : Text.Trim();

            if (string.IsNullOrEmpty(Value))
            {
                IsValid = false;
            }

            return IsValid;
        }

        /// <summary>
        /// Maps null to 0, so a missing value cannot be told apart from an explicit 0.
        /// </summary>
        public static long PrepareNullableLongParameters(long? param)
        {
            long value = 0;
            if (param.HasValue)
            {
                value = param.Value;
            }

            return value;
        }

        public static List<long> PrepareNullableLongListParameters(List<long> param)
        {
            List<long> value = new List<long>();
            if (param != null)
            {
                // A non-null list is returned as the same instance, not copied.
                value = param;
            }

            return value;
        }

        public static decimal RemoveTrailingZeros(decimal number)
        {
            // G29 formatting drops trailing fractional zeros, so 12.3400m becomes "12.34". Parsing
            // that back yields 12.34m, the same value with a smaller scale.
            string format = number.ToString("G29");
            return decimal.Parse(format);
        }
    }
}
