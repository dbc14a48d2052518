using System;

namespace MediaController.ViewUtils
{
    /// <summary>
    /// Splits a packed flick value into its 16-bit halves.
    /// </summary>
    public static class Flicks
    {
        public static Int16 GetLoWord(int value)
        {
            return unchecked((Int16)value);
        }

        public static Int16 GetHiWord(int value)
        {
            return unchecked((Int16)(value >> 16));
        }
    }
}
