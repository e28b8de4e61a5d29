using System.Runtime.InteropServices;
namespace Sound_Loader
{
    /// <summary>
    /// P/Invoke declarations for W55UHidDriver.dll, the USB bridge to the SPI flash. It must be
    /// found on the DLL search path at first call or a DllNotFoundException is thrown.
    /// </summary>
    unsafe class W55U
    {
        /// <summary>
        /// Returns a handle of 0 or more, or a negative value when no device can be opened.
        /// </summary>
        [DllImport("W55UHidDriver.dll")]
        public static extern int W55UOpen(int intDevice);

        [DllImport("W55UHidDriver.dll")]
        public static extern void W55UClose(int intCommID);

        /// <summary>
        /// Read and write the bridge's port register, intLen bytes.
        /// </summary>
        [DllImport("W55UHidDriver.dll")]
        public static extern bool W55UGetBP0(int intCommID, byte* bytData, int intLen);

        [DllImport("W55UHidDriver.dll")]
        public static extern bool W55USetBP0(int intCommID, byte* bytData, int intLen);

        /// <summary>
        /// Reads the flash's JEDEC ID: manufacturer, memory type and capacity code.
        /// </summary>
        [DllImport("W55UHidDriver.dll")]
        public static extern bool W55UReadFlashID(int intCommID, byte* bytID, int intLen);

        [DllImport("W55UHidDriver.dll")]
        public static extern bool W55USetFlashInfo(int intCommID, int intFlashType, uint u32FlashSize);

        /// <summary>
        /// Erases 64 KiB blocks, counted from u32StartBlock.
        /// </summary>
        [DllImport("W55UHidDriver.dll")]
        public static extern bool W55UEraseBlock(int intCommID, uint u32StartBlock, uint u32BlockCount);

        [DllImport("W55UHidDriver.dll")]
        public static extern bool W55UProgram(int intCommID, byte* bytData, uint u32Len, uint u32Offset, uint* u32RealLen);
    }
}
