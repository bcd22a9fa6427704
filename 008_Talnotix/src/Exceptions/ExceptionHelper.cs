/*
 * Pulls the first number and the word after it out of an exception message, returning the number
 * unchanged when that word is "seconds" and multiplied by 1000 otherwise.
 */
using System;
using System.Text.RegularExpressions;

namespace Talnotix.Exceptions
{
    internal class ExceptionHelper
    {
        internal static int GetTime(string exceptionMessage)
        {
            if (string.IsNullOrEmpty(exceptionMessage))
            {
                throw new ArgumentException("Exception message is empty or null.", nameof(exceptionMessage));
            }

            // The unit must be followed by a space: "retry in 2 minutes now" gives 2000 and "retry
            // in 30 seconds now" gives 30, but "retry in 30 seconds" with nothing after it does
            // not match.
            var regex = new Regex(@".*?(?<time>\d+) (?<unit>.*?) ", RegexOptions.IgnoreCase);
            var match = regex.Match(exceptionMessage);

            if (!match.Success)
            {
                throw new ArgumentException("Exception message has no expected pattern: " + exceptionMessage + ".",
                    nameof(exceptionMessage));
            }

            var time = Convert.ToInt32(match.Groups["time"].Value);

            if (match.Groups["unit"].Value.Equals("seconds", StringComparison.OrdinalIgnoreCase))
            {
                return time;
            }

            return time * 1000;
        }
    }
}
