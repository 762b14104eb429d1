/*
 * Formats a TimeSpan as minutes, seconds and hundredths, and wraps text into lines of a given
 * width by words.
 */
using System;


namespace Calvovio.EvHelpers
{
    /// <summary>
    /// Helpers to format values for display.
    /// </summary>
    public class EvDisplayHelper
    {
        public static string DisplayTimeSpan(ref TimeSpan a_Time)
        {
            string l_Text;

            // Only the Minutes part is shown, so hours are dropped. Hundredths come from
            // Milliseconds / 10f, which the 00 format rounds, so 237 ms shows as 24.
            l_Text = string.Format("{0:00} : {1:00} : {2:00}", a_Time.Minutes, a_Time.Seconds, a_Time.Milliseconds / 10f);


            return l_Text;
        }


        //
        // Break the string into a paragraph
        //
        public static string DisplayStringFormatted(string a_string, int a_max_char_line)
        {
            string l_text = "";
            string[] split_words = a_string.Split(' ');
            int current_num_of_char = 0;

            // Greedy wrapping: with a width of 5, "aa bbb cc" puts aa, bbb and cc on three lines,
            // each followed by a space. The count after aa is 3, including its space, and 3 + 3
            // exceeds 5. A word longer than the width gets a line of its own.
            for (int i = 0; i < split_words.Length; i++)
            {
                if (split_words[i].Length > a_max_char_line)
                {
                    l_text += "\r\n" + split_words[i] + "\r\n";
                    current_num_of_char = 0;
                }
                else if ((current_num_of_char + split_words[i].Length) > a_max_char_line)
                {
                    l_text += "\r\n" + split_words[i] + " ";
                    current_num_of_char = split_words[i].Length + 1;
                }
                else
                {
                    l_text += split_words[i] + " ";
                    current_num_of_char += split_words[i].Length + 1;
                }
            }

            return (l_text);

        }
    }
}
