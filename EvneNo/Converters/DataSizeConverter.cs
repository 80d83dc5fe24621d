/*
 * WPF value converter that turns a byte count into a short size string using the Windows shell
 * formatter. A value of long.MaxValue is shown as a settable placeholder instead, and negative
 * values are formatted by magnitude with a leading minus.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace EvneNo.Converters
{
    public class DataSizeConverter : BaseConverter
    {
        public DataSizeConverter()
        {
            MaxValueString = "???";
        }

        public string MaxValueString { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            StringBuilder sb = new StringBuilder(256);
            long size = (long)System.Convert.ChangeType(value, typeof(long));

            if (size == long.MaxValue)
            {
                return MaxValueString;
            }

            // Shlwapi formats only the magnitude, so the sign is removed here and added back
            // afterwards as "- ".
            bool isNegative = size < 0;

            SafeNativeMethods.StrFormatByteSize(isNegative ? -size : size, sb, 256);

            if (isNegative)
            {
                sb.Insert(0, "- ");
            }

            return sb.ToString();
        }

        private static class SafeNativeMethods
        {
            /// <summary>
            /// Writes into the caller's buffer of the stated size, which matches the 256-char
            /// capacity passed by Convert.
            /// </summary>
            [DllImport("Shlwapi.dll", EntryPoint = "StrFormatByteSize", CharSet = CharSet.Unicode)]
            public static extern long StrFormatByteSize(long fileSize,
                [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buffer, int bufferSize);
        }
    }
}
