/*
 * Turns a millisecond count into a short duration label whose format grows with the length.
 */
using System;

namespace MelroLix
{
    public static class SmartTimeFormat
    {
        public static string OptimizedFormat(double timeToConvertFromDouble)
        {
            return OptimizedFormat(TimeSpan.FromMilliseconds (timeToConvertFromDouble));
        }

        private static string OptimizedFormat(TimeSpan timeToConvert)
        {

            string output_string;


            // Under a minute only whole seconds show, truncated, so 59999 ms gives "59s".
            if (timeToConvert.TotalMinutes < 1)
            {
                output_string = timeToConvert.Seconds + "s";
            }
            else if (timeToConvert.TotalHours < 1)
            {
                // For example, 125000 ms is 2 minutes 5 seconds and gives "2:05".
                output_string = timeToConvert.ToString(@"m\:ss");
            }
            else
            {
                // For example, 3725000 ms is 1 hour 2 minutes 5 seconds and gives "1:02:05".
                output_string = timeToConvert.ToString(@"h\:mm\:ss");
            }
            return output_string;
        }
    }
}
