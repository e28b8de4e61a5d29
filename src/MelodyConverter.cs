/*
 * Declares static entry points into the native MelodyConverter.dll, each passing file paths as
 * ANSI strings and returning a bool. The four conversion functions share one signature: source
 * path, MDM output path, RBF path and a target sample rate.
 */
using System.Runtime.InteropServices;
namespace Sound_Loader
{
    class MelodyConverter
    {

        /// <summary>
        /// The path is marshalled as an ANSI LPStr, so characters outside the system code page may
        /// not reach the native side intact.
        /// </summary>
        [DllImport("MelodyConverter.dll", CharSet = CharSet.Ansi)]
        public static extern bool CheckSupportWavFile(
             [MarshalAs(UnmanagedType.LPStr)]string lpszWAVFile);

        /// <summary>
        /// The bool result is marshalled by default as a 4-byte Win32 BOOL, and dwSampleRate is an
        /// unsigned 32-bit value.
        /// </summary>
        [DllImport("MelodyConverter.dll", CharSet = CharSet.Ansi)]
        public static extern bool ConvertMP3ToMDMWithResample(
             [MarshalAs(UnmanagedType.LPStr)]string lpszMP3File,
             [MarshalAs(UnmanagedType.LPStr)]string lpszMDMFile,
             [MarshalAs(UnmanagedType.LPStr)]string lpszRBFFile,
             uint dwSampleRate);


        [DllImport("MelodyConverter.dll", CharSet = CharSet.Ansi)]
        public static extern bool ConvertWAVToMDMWithResample(
            [MarshalAs(UnmanagedType.LPStr)]string lpszWAVFile,
            [MarshalAs(UnmanagedType.LPStr)]string lpszMDMFile,
            [MarshalAs(UnmanagedType.LPStr)]string lpszRBFFile,
            uint dwSampleRate);

        [DllImport("MelodyConverter.dll", CharSet = CharSet.Ansi)]
        public static extern bool ConvertOGGToMDMWithResample(
            [MarshalAs(UnmanagedType.LPStr)]string lpszOGGFile,
            [MarshalAs(UnmanagedType.LPStr)]string lpszMDMFile,
            [MarshalAs(UnmanagedType.LPStr)]string lpszRBFFile,
            uint dwSampleRate);

        /// <summary>
        /// Follows the same pattern as the MP3, WAV and OGG variants, with only the source format
        /// differing.
        /// </summary>
        [DllImport("MelodyConverter.dll", CharSet = CharSet.Ansi)]
        public static extern bool ConvertWMAToMDMWithResample(
            [MarshalAs(UnmanagedType.LPStr)]string lpszWMAFile,
            [MarshalAs(UnmanagedType.LPStr)]string lpszMDMFile,
            [MarshalAs(UnmanagedType.LPStr)]string lpszRBFFile,
            uint dwSampleRate);
    }
}
