/*
 * Each property returns a one-character string built from a fixed code point, recomputed on every
 * read.
 */
using System;
namespace FSMobileApp.ViewModels.Base
{
    public static class FontAwesome
    {
        public static string FABars => Convert.ToChar(0xF0C9).ToString();
        public static string FATimes => Convert.ToChar(0xF00D).ToString();
        public static string FASyncAll => Convert.ToChar(0xF2F1).ToString();
        public static string FADirections => Convert.ToChar(0xF5EB).ToString();
    }
}
