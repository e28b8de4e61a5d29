/*
 * Converts one chosen audio file with the MelodyConverter library, packs it into a binary image
 * with a header and lookup table, and programs that image into SPI flash through the W55U USB
 * device. On load and on the Flash Size button, Read_SPI_Size sets the capacity index m_intSPI and
 * DisplayLength turns it into a maximum length in seconds. The Write button opens the device and
 * converts and packs the file. It then checks the image against the capacity, changes the BP0
 * bytes and starts bgw_WriteSPI. The worker sets the flash info, erases and programs the image in
 * 4 KiB chunks from fields the UI thread filled before RunWorkerAsync, so those fields must be set
 * first. The completion handler reports the result, sets the BP0 bits again, closes the device
 * handle, deletes the image and re-enables the buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Sound_Loader
{
    public partial class SoundLoader : Form
    {
        /// <summary>
        /// btn_Write_Click caps the list count at this value; with 1, only one file is converted
        /// and strPackAudioFileList has exactly one slot.
        /// </summary>
        const int m_MaxAudioCount = 1;             
        const uint m_AudioStartAddr = 0x0;         
        /// <summary>
        /// 64 KiB, the unit for the erase count, the capacity counts below and the size passed to
        /// W55USetFlashInfo.
        /// </summary>
        const uint m_Flash_Block_Size = 0x10000;   
        /// <summary>
        /// Passed to CalculateClkSource; 6,144,000 falls in its 4,000,000 to 6,999,999 band.
        /// </summary>
        const uint m_SystemClock = 6144000;        
        /// <summary>
        /// The packed image starts with these 16 fixed bytes, followed by 13 table bytes per file
        /// (a 9-byte entry plus a 4-byte length).
        /// </summary>
        const uint m_u32HeaderLength = 16;         
        
        /// <summary>
        /// Flash capacity in 64 KiB blocks, chosen by m_intSPI 0 to 7 in btn_Write_Click; each
        /// value doubles the one before.
        /// </summary>
        const uint u32SPI_55x10s = 0x02;  // 64KB * 2
        const uint u32SPI_55x20s = 0x04;  // 64KB * 4
        const uint u32SPI_55x40s = 0x08;  // 64KB * 8
        const uint u32SPI_55x80s = 0x10;  // 64KB * 16
        const uint u32SPI_55x16s = 0x20;  // 64KB * 32
        const uint u32SPI_55x32s = 0x40;  // 64KB * 64
        const uint u32SPI_55x64s = 0x80;  // 64KB * 128
        const uint u32SPI_55x128 = 0x100; // 64KB * 256
        const int Flash_Type_SPI = 0x00;
        /// <summary>
        /// Bytes per W55UProgram call and the size of the worker's read buffer.
        /// </summary>
        const uint WriteBlock = 0x1000;   // 4096
        /// <summary>
        /// bytProduct goes to header offset 12 and bytversion to offset 14.
        /// </summary>
        const byte bytProduct = 0x0a;
        const byte bytversion = 0x10;
        /// <summary>
        /// Selects the divisor in DisplayLength; case 4 divides by 11300, the same figure as
        /// m_u32SampleRate. No shown code changes it.
        /// </summary>
        private int m_intSampling = 4;
        /// <summary>
        /// Capacity index read by both DisplayLength and btn_Write_Click. It stays 3 until
        /// Read_SPI_Size reads a flash ID.
        /// </summary>
        private int m_intSPI = 3;
        
        /// <summary>
        /// Sample rate given to the converter and to CalculateClkSource, so the converted data and
        /// the table's timer bytes agree.
        /// </summary>
        private uint m_u32SampleRate = 11300;
        
        private int m_intAudioCount;
        /// <summary>
        /// Device handle kept open from the Write click until the completion handler, the refusal
        /// path or FormClosing closes it; -1 marks no open handle.
        /// </summary>
        private int intCommID = -1;               
        private uint u32SPIsize;
        private uint u32SoundLength;
        /// <summary>
        /// Set on the worker thread (1 connect, 2 erase, 3 program) and reset to 0 on each Write
        /// click; the completion handler treats 0 as success.
        /// </summary>
        private int intSPIResult;
        /// <summary>
        /// Total size in bytes of the packed image; the worker uses it as its byte count and as the
        /// progress divisor, and it is at least 29 for one file.
        /// </summary>
        private uint u32FinalAddr;
        private string strBinFile;
        /// <summary>
        /// Capacity, first block to erase and blocks the image needs, all set on the UI thread
        /// before RunWorkerAsync and read by the worker.
        /// </summary>
        private uint u32SPITotalBlock, u32StartBlock, u32TotalWriteBlock;

        public SoundLoader()
        {            
            InitializeComponent();
        }
        /// <summary>
        /// With no device or driver, m_intSPI keeps 3, so the label shows 132 seconds.
        /// </summary>
        private void SoundLoader_Load(object sender, EventArgs e)
        {
            Read_SPI_Size();

            DisplayLength();

            
        }
        private void btn_AddFile_Click(object sender, EventArgs e)
        {
            String strFile;
            int intTotalFilesAdded;

            intTotalFilesAdded = lt_AudioFile.Items.Count;

            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "Wave file, OGG file, MP3 file, WMA file(*.wav;*.ogg;*.mp3;*.wma)|*.wav;*.ogg;*.mp3;*.wma";
            openFileDialog1.FilterIndex = 0;
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.Multiselect = false;
            openFileDialog1.Title = "Select Audio Files";

            if (openFileDialog1.ShowDialog() == DialogResult.OK && openFileDialog1.CheckFileExists == true)
            {                
                strFile = openFileDialog1.FileName;

                // The old path is removed before the new one is added, so the hidden list holds at
                // most one entry and btn_Write_Click sees a count of 0 or 1.
                if( intTotalFilesAdded > 0 )
                {
                    lt_AudioFile.Items.RemoveAt(0);
                }

                lt_AudioFile.Items.Add(strFile);
               
                lt_AudioFile.SelectedIndex = -1;
                intTotalFilesAdded = lt_AudioFile.Items.Count;
                
                // btn_Write_Click converts the path taken from this label, not the list item; both
                // get the same string here.
                lbl_filename.Text = strFile;
            }
        }
        private void btn_Write_Click(object sender, EventArgs e)
        {
            bool blnOperationStatus = true;
            u32FinalAddr = 0;
            string strCurrentDirectory;
            bool blnDLLload = true;
            intCommID = -1;
            intSPIResult = 0;

            // Up to five open attempts with a 500 ms pause after each failure, including the
            // fifth, so a missing device costs about 2.5 s. A missing library ends the loop at
            // once.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    intCommID = W55U.W55UOpen(0);
                    if (intCommID >= 0)
                        break;
                    System.Threading.Thread.Sleep(500);
                }
                catch (DllNotFoundException)
                {
                    MessageBox.Show("Cannot find Library file W55UHidDriver.dll.");
                    blnDLLload = false;
                    break;
                }
            }

            //Open USB communication port
            if (intCommID < 0)
            {
                // The missing-library case was already reported inside the loop, so only a plain
                // open failure gets this message.
                if (blnDLLload != false)
                    MessageBox.Show("USB device open failed", "Error");

                return;
            }

            byte[] bytData = new Byte[4];

            m_intAudioCount = lt_AudioFile.Items.Count;
            if (m_intAudioCount > m_MaxAudioCount)
            {
                m_intAudioCount = m_MaxAudioCount;
                MessageBox.Show("Only the first " + m_MaxAudioCount + " files will be download.", "Warning");
            }
            if (m_intAudioCount > 0)
            {
                int j = 0;                
                string strOutputFile,strAudioFile, strLabel;
                int intLastChar;
                string[] strPackAudioFileList = new string[m_intAudioCount];

                // The status text shows only what follows the last backslash of the full path.
                strAudioFile = lbl_filename.Text;

                intLastChar = strAudioFile.LastIndexOf('\\');
                strLabel = "Converting " + strAudioFile.Substring(intLastChar + 1) + " ...";
                
                lbl_status.Text = strLabel;
                stp_Status.Refresh();
                strOutputFile = strAudioFile;

                // The extension is replaced with ".rbf": "C:\snd\bell.mp3" gives "C:\snd\bell.rbf"
                // next to the source; PackAudioFile deletes that file after packing.
                intLastChar = strAudioFile.LastIndexOf('.');
                strOutputFile = strOutputFile.Remove(intLastChar);
                strOutputFile = strOutputFile.Insert(intLastChar, ".rbf");

                unsafe
                {                    
                    // blnDLLload is still true here because a missing W55U library returned
                    // earlier. ConvertAudio sets it false only when MelodyConverter cannot be
                    // loaded, and it then returns false, so both messages below appear.
                    blnOperationStatus = ConvertAudio(strAudioFile, strOutputFile, m_u32SampleRate, &blnDLLload);
                    if (blnDLLload == false)
                    {
                        MessageBox.Show("Cannot find Library file MelodyConverter.dll.");
                        lbl_status.Text = "";
                    }
                }

                // On failure the device is closed and j stays 0, so packing and writing are
                // skipped.
                if (blnOperationStatus == false)
                {
                    MessageBox.Show("Convert Audio File fail");
                    W55U.W55UClose(intCommID);
                    intCommID = -1;
                }
                else
                {
                    strPackAudioFileList[0] = strOutputFile;
                    ++j;                
                }

                if( j > 0 )
                {
                    // The image goes to PackedBin.bin in the working directory, not beside the
                    // audio file; the completion handler deletes it.
                    strCurrentDirectory = Directory.GetCurrentDirectory();
                    strBinFile = strCurrentDirectory + "\\PackedBin.bin";

                    lbl_status.Text = "Packing Audio files...";
                    stp_Status.Refresh();
                    // For one file this is 16 header bytes + 13 table bytes + the converted file's
                    // length.
                    u32FinalAddr = PackAudioFile(strPackAudioFileList, j, strBinFile);

                    u32StartBlock = 0;
                    u32SPITotalBlock = 0;

                    // Rounds up to whole 64 KiB blocks: 70,000 bytes gives 1 remainder 4,464, so 2
                    // blocks; 65,536 bytes gives exactly 1.
                    if( u32FinalAddr % m_Flash_Block_Size == 0 )
                    {
                        u32TotalWriteBlock = u32FinalAddr / m_Flash_Block_Size;
                    }
                    else
                    {
                        u32TotalWriteBlock = (u32FinalAddr / m_Flash_Block_Size ) + 1;
                    }
                    
                    // There is no default, so an index outside 0 to 7 leaves u32SPITotalBlock at 0
                    // and the check below refuses the write.
                    switch (m_intSPI)
                    {
                        case 0x00:
                            u32SPITotalBlock = u32SPI_55x10s;
                            break;
                        case 0x01:
                            u32SPITotalBlock = u32SPI_55x20s;
                            break;
                        case 0x02:
                            u32SPITotalBlock = u32SPI_55x40s;
                            break;
                        case 0x03:
                            u32SPITotalBlock = u32SPI_55x80s;
                            break;
                        case 0x04:
                            u32SPITotalBlock = u32SPI_55x16s;
                            break;
                        case 0x05:
                            u32SPITotalBlock = u32SPI_55x32s;
                            break;
                        case 0x06:
                            u32SPITotalBlock = u32SPI_55x64s;
                            break;
                        case 0x07:
                            u32SPITotalBlock = u32SPI_55x128;
                            break;
                    }

                    // Strictly greater: with index 3 (16 blocks), a 15-block image is written but
                    // a 16-block image is refused.
                    if( u32SPITotalBlock > u32TotalWriteBlock + u32StartBlock )
                    {
                        // These stay disabled until bgw_WriteSPI_RunWorkerCompleted re-enables
                        // them; the Flash Size button is not disabled.
                        btn_AddFile.Enabled = false;
                        btn_Exit.Enabled = false;
                        btn_Write.Enabled = false;

                        unsafe
                        {
                            fixed (Byte* bytCommData = bytData)
                            {
                                // Reads the four BP0 bytes, clears bit 0x40 in the first two, sets
                                // it in the third, zeroes the fourth and writes them back before
                                // programming starts.
                                W55U.W55UGetBP0(intCommID, bytCommData, 4);
                                bytData[0] = (byte)(bytData[0] & 0xbf);
                                bytData[1] = (byte)(bytData[1] & 0xbf);
                                bytData[2] = (byte)(bytData[2] | 0x40);
                                bytData[3] = 0x00;
                                W55U.W55USetBP0(intCommID, bytCommData, 4);

                            }
                        }
                        // The worker starts 50 ms after the BP0 write; it reads the block counts
                        // and address set above and uses the handle that is still open.
                        System.Threading.Thread.Sleep(50);
                        bgw_WriteSPI.RunWorkerAsync();                        
                    }
                    else
                    {
                        MessageBox.Show("SPI flash size not enough..");
                        unsafe
                        {
                            fixed (Byte* bytCommData = bytData)
                            {
                                // On refusal no worker runs, so bit 0x40 is set in the first three
                                // bytes here, as the completion handler does, and the device is
                                // closed here too.
                                W55U.W55UGetBP0(intCommID, bytCommData, 4);
                                bytData[0] = (byte)(bytData[0] | 0x40);
                                bytData[1] = (byte)(bytData[1] | 0x40);
                                bytData[2] = (byte)(bytData[2] | 0x40);
                                bytData[3] = 0x00;
                                W55U.W55USetBP0(intCommID, bytCommData, 4);
                                W55U.W55UClose(intCommID);
                                intCommID = -1;
                            }
                        }
                        return;
                    }

                }

            }
            else
            {
                // No file chosen: the handle opened above is closed without any flash access.
                W55U.W55UClose(intCommID);
                intCommID = -1;
            }

        }        
        private void btn_Exit_Click(object sender, EventArgs e)
        {
            Close();
        }
            
        /// <summary>
        /// Maps m_intSPI to a byte size, subtracts 8,192, divides by 5 and then by the rate chosen
        /// by m_intSampling, giving whole seconds that are shown in lbl_status.
        /// </summary>
        private void DisplayLength()
        {                        
            switch (m_intSPI)
            {
                case 0:
                    u32SPIsize = 1048576;
                    break;
                case 1:
                    u32SPIsize = 2097152;
                    break;
                case 2:
                    u32SPIsize = 4194304;
                    break;
                case 3:
                    u32SPIsize = 8388608;
                    break;
                case 4:
                    u32SPIsize = 16777216;
                    break;
                case 5:
                    u32SPIsize = 33554432;
                    break;
                case 6:
                    u32SPIsize = 67108864;
                    break;
                case 7:
                    u32SPIsize = 134217728;
                    break;
                // Covers a negative index (flash code below 0x11) and an index above 7; 8,192
                // makes the formula give 0, which is shown as unknown.
                default:
                    u32SPIsize = 8192;
                    break;

            }
            switch (m_intSampling)
            {
                case 0:
                    u32SoundLength = ((u32SPIsize - 8192) / 5) / 4800;
                    break;
                case 1:
                    u32SoundLength = ((u32SPIsize - 8192) / 5) / 6000;
                    break;
                case 2:
                    u32SoundLength = ((u32SPIsize - 8192) / 5) / 8000;
                    break;
                case 3:
                    u32SoundLength = ((u32SPIsize - 8192) / 5) / 10000;
                    break;
                case 4:
                    // Integer division throughout: index 0 gives (1,048,576 − 8,192) / 5 =
                    // 208,076, then / 11,300 = 18 seconds, and index 1 gives 36. Indexes 2 to 7
                    // replace the formula result; index 3 shows 132 instead of the formula's 148.
                    u32SoundLength = ((u32SPIsize - 8192) / 5) / 11300;
                    if (m_intSPI == 2)
                        u32SoundLength = 67;
                    else if (m_intSPI == 3)
                        u32SoundLength = 132;
                    else if (m_intSPI == 4)
                        u32SoundLength = 262;
                    else if (m_intSPI == 5)
                        u32SoundLength = 522;
                    else if (m_intSPI == 6)
                        u32SoundLength = 1044;
                    else if (m_intSPI == 7)
                        u32SoundLength = 2088;
                    break;
                case 5:
                    u32SoundLength = ((u32SPIsize - 8192) / 5) / 16000;
                    break;
                case 6:
                    u32SoundLength = ((u32SPIsize - 8192) / 5) / 20000;
                    break;
                case 7:
                    u32SoundLength = ((u32SPIsize - 8192) / 5) / 22000;
                    break;
            }
            // Zero comes from the 8,192-byte default size; every size from 0 to 7 gives at least 9
            // seconds.
            if (u32SoundLength != 0)
            {
                this.lbl_status.Text = u32SoundLength + " seconds maximum file length";
            }
            else
            {
                this.lbl_status.Text = "SPI flash size Unknown";
            }
        }
        /// <summary>
        /// Picks the MelodyConverter call by the upper-cased extension, writes the converted output
        /// to strOutputFile, and deletes the converter's side files. It returns the converter's
        /// status, or false for an unknown extension or a missing library.
        /// </summary>
        private unsafe bool ConvertAudio(string strAudioFile, string strOutputFile, uint u32SamplingRate, bool* blnDLLload)
        {
            bool status = true;
            int intLastChar;

            int intCompare;
            string strExtension;
            string strAudioTempFile;
            string strHFile;

            // Side paths share the source's base name: "C:\m\tone.wav" gives the temp file
            // "C:\m\tone.mdm", and later the header file "C:\m\tone.rbf.h".
            intLastChar = strAudioFile.LastIndexOf('.');
            strExtension = strAudioFile.Substring(intLastChar + 1).ToUpper();
            strAudioTempFile = strAudioFile;
            strHFile = strAudioFile;
            strAudioTempFile = strAudioTempFile.Remove(intLastChar);
            strAudioTempFile = strAudioTempFile.Insert(intLastChar, ".mdm");
            strHFile = strHFile.Remove(intLastChar);
            strHFile = strHFile.Insert(intLastChar, ".h");

            intCompare = String.Compare(strExtension, "WAV");
            if (intCompare == 0)
            {                
                try
                {
                    // An unsupported wave format returns false before any conversion, so no side
                    // files are created.
                    status = MelodyConverter.CheckSupportWavFile(strAudioFile);
                    if (status == false)
                    {
                        MessageBox.Show("Sorry, this Wave file format is not support");
                        return false;
                    }
                    status = MelodyConverter.ConvertWAVToMDMWithResample(strAudioFile, strAudioTempFile, strOutputFile, u32SamplingRate);                    
                    // Removing from the same index drops ".h" again before inserting ".rbf.h", so
                    // the deleted file is base + ".rbf.h".
                    strHFile = strHFile.Remove(intLastChar);
                    strHFile = strHFile.Insert(intLastChar, ".rbf.h");
                    if (File.Exists(strHFile) == true)
                        File.Delete(strHFile);
                    if (File.Exists(strAudioTempFile))
                        File.Delete(strAudioTempFile);

                    return status;
                }
                catch (DllNotFoundException)
                {
                    *blnDLLload = false;                    
                }
            }

            // After a missing library in an earlier branch, control falls through these later
            // comparisons; none match that extension, so the method ends at the final return
            // false.
            intCompare = String.Compare(strExtension, "MP3");
            if (intCompare == 0)
            {
                try
                {
                    status = MelodyConverter.ConvertMP3ToMDMWithResample(strAudioFile, strAudioTempFile, strOutputFile, u32SamplingRate);

                    strHFile = strHFile.Remove(intLastChar);
                    strHFile = strHFile.Insert(intLastChar, ".rbf.h");
                    if (File.Exists(strHFile) == true)
                        File.Delete(strHFile);
                    if (File.Exists(strAudioTempFile))
                        File.Delete(strAudioTempFile);
                    return status;
                }
                catch (DllNotFoundException)
                {
                    *blnDLLload = false;
                }
            }

            intCompare = String.Compare(strExtension, "WMA");
            if (intCompare == 0)
            {
                try
                {
                    status = MelodyConverter.ConvertWMAToMDMWithResample(strAudioFile, strAudioTempFile, strOutputFile, u32SamplingRate);
                    strHFile = strHFile.Remove(intLastChar);
                    strHFile = strHFile.Insert(intLastChar, ".rbf.h");
                    if (File.Exists(strHFile) == true)
                        File.Delete(strHFile);
                    if (File.Exists(strAudioTempFile))
                        File.Delete(strAudioTempFile);
                    return status;
                }
                catch (DllNotFoundException)
                {
                    *blnDLLload = false;
                }
            }
            intCompare = String.Compare(strExtension, "OGG");
            if (intCompare == 0)
            {
                try
                {
                    status = MelodyConverter.ConvertOGGToMDMWithResample(strAudioFile, strAudioTempFile, strOutputFile, u32SamplingRate);
                    strHFile = strHFile.Remove(intLastChar);
                    strHFile = strHFile.Insert(intLastChar, ".rbf.h");
                    if (File.Exists(strHFile) == true)
                        File.Delete(strHFile);
                    if (File.Exists(strAudioTempFile))
                        File.Delete(strAudioTempFile);
                    return status;
                }
                catch (DllNotFoundException)
                {
                    *blnDLLload = false;
                }
            }
            // Reached for any extension other than WAV, MP3, WMA or OGG, and after a missing
            // library.
            return false;


        }
        /// <summary>
        /// Picks a prescaler code (0, 1 or 2, with divider 2, 4 or 8) from the clock band and
        /// sample rate. It writes reload − 1 to bytTMV, where reload is clock / (divider × rate)
        /// rounded to the nearest integer. Only the low 8 bits of reload − 1 are kept.
        /// </summary>
        private unsafe bool CalculateClkSource(uint u32SystemClock, uint u32SampleRate, byte* bytTMC, byte* bytTMV)
        {
            uint u32Divider;
            uint u32TempValue;
            uint u32Reload;

            if (u32SystemClock < 4000000)
            {
                if (u32SampleRate < 7900)
                {
                    *bytTMC = 1;
                    u32Divider = 4;
                }
                else
                {
                    *bytTMC = 0;
                    u32Divider = 2;
                }
            }
            else if (u32SystemClock < 7000000)
            {
                if (u32SampleRate < 6900)
                {
                    *bytTMC = 2;
                    u32Divider = 8;
                }
                else if (u32SampleRate < 13700)
                {
                    *bytTMC = 1;
                    u32Divider = 4;
                }
                else
                {
                    *bytTMC = 0;
                    u32Divider = 2;
                }
            }
            else
            {
                if (u32SampleRate < 8900)
                {
                    *bytTMC = 2;
                    u32Divider = 8;
                }
                else if (u32SampleRate < 17700)
                {
                    *bytTMC = 1;
                    u32Divider = 4;
                }
                else
                {
                    *bytTMC = 0;
                    u32Divider = 2;
                }
            }

            // With 6,144,000 and 11,300: band two, rate below 13,700, so code 1 and divider 4.
            // That gives 45,200, and 6,144,000 / 45,200 = 135 remainder 42,000, which is at least
            // 22,600, so reload 136 and bytTMV 135.
            u32TempValue = u32Divider * u32SampleRate;
            if ((u32SystemClock % u32TempValue) < u32TempValue / 2)
                u32Reload = u32SystemClock / u32TempValue;
            else
                u32Reload = u32SystemClock / u32TempValue + 1;
            *bytTMV = (byte)(u32Reload - 1);
            // Every path returns true, and PackAudioFile ignores the result.
            return true;
        }        
        /// <summary>
        /// Splits the address into a 64 KiB page (U) and an offset (V). Each half of a page goes to
        /// the upper 32 KiB of one of two logical pages; an address of 2^24 or more returns
        /// 0xFFFFFFFF.
        /// </summary>
        private uint PhyAddrToLogicalAddr(uint u32phyAddr)
        {
            uint U, V;
            uint logicalAddr = 0xffffffff;

            U = ((u32phyAddr >> 16) & 0xFFF);
            V = (u32phyAddr & 0xffff);

            if (u32phyAddr >= (1 << 24)) ;
            else if (U != 0)
            {
                // For page U ≥ 1, the low half goes to offset 0x8000 + V of logical page 2U and
                // the high half to the same offset within logical page 2U + 1.
                if (V < (1 << 15))
                    logicalAddr = (U << (1 + 16)) + V + (1 << 15);
                else
                    logicalAddr = (((U << 1) + 1) << 16) + V;
            }
            else if (V < (1 << 15))
            {
                // Page 0 differs: its low half stays at logical 0 to 0x7FFF, and its high half
                // moves up by 0x10000.
                logicalAddr = V;
            }
            else
                logicalAddr = V + 0x10000;

            return logicalAddr;
        }
        /// <summary>
        /// Writes the 16-byte header and a 0xFF-filled table, then for each file fills its 9-byte
        /// entry and 4-byte length and appends its bytes. It deletes the input files and returns
        /// the total image size.
        /// </summary>
        private unsafe UInt32 PackAudioFile(string[] strAudioFileList, int intAudioCount, string strBinFile) 
        {
            byte bytData1;
            byte bytData2;
            byte bytData3;
            byte bytData4;
            FileStream fileWriter;
            FileStream fileReader;
            BinaryReader binReader;
            UInt32 u32DataAddr;
            UInt32 u32FilePhyAddr;
            UInt32 u32FileLogiAddr;
            UInt32 u32AudioLength;
            string strAudioFileName;

            uint u32PackFilehead = 0;
            uint i, j;

            // FileMode.Create truncates any existing PackedBin.bin, so each run starts from an
            // empty file.
            fileWriter = new FileStream(strBinFile, FileMode.Create, FileAccess.Write);
            fileWriter.Seek(0, SeekOrigin.Begin);
            // u32PackFilehead is 0, so no padding comes before the header.
            if (u32PackFilehead > 0)
            {
                for (i = 0; i < u32PackFilehead; i++)
                {
                    fileWriter.WriteByte(0xff);
                }
            }

            // File count, little-endian, at offsets 0 and 1; offsets 2 and 3 are 0xFF and offsets
            // 4 to 7 are zero.
            bytData1 = (byte)(intAudioCount & 0xff);
            bytData2 = (byte)((intAudioCount >> 8) & 0xff);

            fileWriter.WriteByte(bytData1);

            fileWriter.WriteByte(bytData2);

            fileWriter.WriteByte(0xff);
            fileWriter.WriteByte(0xff);
            bytData2 = 0;
            bytData4 = 0;
            bytData1 = 0;
            bytData3 = 0;
            fileWriter.WriteByte(bytData1);
            fileWriter.WriteByte(bytData2);
            fileWriter.WriteByte(bytData3);
            fileWriter.WriteByte(bytData4);

            bytData3 = 0x08;

            // Offsets 8 to 15 close out the 16-byte header.
            fileWriter.WriteByte(0xff);
            fileWriter.WriteByte(0xff);
            fileWriter.WriteByte(0x00);                     //Hardware Design ID
            fileWriter.WriteByte(0x01);                     //Hardware Firmware ID
            fileWriter.WriteByte(bytProduct);               //bank size
            fileWriter.WriteByte(0xFF);
            fileWriter.WriteByte(bytversion);               //Version

            fileWriter.WriteByte(0xFF);                     //Unused parameterbyte

            // Placeholder for the table, overwritten by the seeks in the loop below; for one file
            // this fills offsets 16 to 28.
            for (i = 0; i < (intAudioCount * 13); i++)
            {
                fileWriter.WriteByte(0xff);
            }

            // Address of the first file's data: 13 + 16 = 29 for one file.
            u32DataAddr = (UInt32)(intAudioCount * 13) + m_u32HeaderLength;  // 16 bytes header 13:1 table
            for (j = 0; j < intAudioCount; j++)
            {
                strAudioFileName = strAudioFileList[j];
                fileReader = new FileStream(strAudioFileName, FileMode.Open, FileAccess.Read);
                binReader = new BinaryReader(fileReader);
                u32AudioLength = Convert.ToUInt32(fileReader.Length);

                // The address is offset by 0x400000 before mapping. For 29: 0x40001D, U = 0x40, V
                // = 0x1D, so the logical address is 0x800000 + 0x8000 + 0x1D = 0x80801D.
                u32FilePhyAddr = u32DataAddr + 0x400000;
                u32FileLogiAddr = PhyAddrToLogicalAddr(u32FilePhyAddr);
                byte bytTMC = 0;
                byte bytTMV = 0;
                CalculateClkSource(m_SystemClock, m_u32SampleRate, &bytTMC, &bytTMV);

                // Entry j is at 16 + 9j. Its address bytes from 0x80801D are 0x1D, 0x80, 0x80, and
                // bits 24 to 25 give 0 in the eighth byte.
                fileWriter.Seek(m_u32HeaderLength + (j * 9), SeekOrigin.Begin);
                // The prescaler sits in the top two bits and 0x08 is always set. With the current
                // clock and rate, bytTMC is 1, so this byte is 0x48.
                fileWriter.WriteByte((byte)((bytTMC << 6) | 0x08));
                fileWriter.WriteByte(bytTMV);
                fileWriter.WriteByte((byte)(u32FileLogiAddr & 0xff));
                fileWriter.WriteByte((byte)((u32FileLogiAddr >> 8) & 0xff));
                fileWriter.WriteByte((byte)((u32FileLogiAddr >> 16) & 0xff));
                fileWriter.WriteByte(0x88);                                      //Audio type for wisent
                fileWriter.WriteByte(0x01);                                      //Audio type for wisent, sampling -1 (0 for 4KHz....)
                fileWriter.WriteByte((byte)((u32FileLogiAddr >> 24) & 0x03));
                fileWriter.WriteByte(0xff);                                      //Memory type, Flash=0xff

                // The length table follows all entries at 16 + 9·count + 4j, little-endian; for
                // one file that is offsets 25 to 28.
                fileWriter.Seek(m_u32HeaderLength + ((intAudioCount * 9) + (j * 4)), SeekOrigin.Begin);
                fileWriter.WriteByte((byte)(u32AudioLength & 0xff));
                fileWriter.WriteByte((byte)((u32AudioLength >> 8) & 0xff));
                fileWriter.WriteByte((byte)((u32AudioLength >> 16) & 0xff));
                fileWriter.WriteByte((byte)((u32AudioLength >> 24) & 0xff));

                // Back to the end so the data lands after the table and after any earlier file.
                fileWriter.Seek(0, SeekOrigin.End);

                for (i = 0; i < u32AudioLength; i++)
                {
                    bytData4 = binReader.ReadByte();
                    fileWriter.WriteByte(bytData4);
                }

                // Running address, so the next file's entry points just past this file's data.
                u32DataAddr += u32AudioLength;

                binReader.Close();
                fileReader.Close();
            }


            // The list holds the converted .rbf paths, so these intermediate files are deleted
            // here; the source audio is left in place.
            for (int k = 0; k < intAudioCount; k++)
            {
                strAudioFileName = strAudioFileList[k];
                if (File.Exists(strAudioFileName) == true)
                    File.Delete(strAudioFileName);
            }
            fileWriter.Close();
            // 16 + 13·count + the sum of the lengths, which equals the written file's length.
            return u32DataAddr;
        }

        /// <summary>
        /// Sets m_intSPI from the capacity code of the flash's JEDEC ID (log2 of its size in
        /// bytes): 0x11 (128 KiB) gives index 0, 0x14 (1 MiB) gives 3. A code outside 0x11 to
        /// 0x18 gives an index that DisplayLength reports as unknown. With no device or no
        /// driver library m_intSPI keeps its value.
        /// </summary>
        private unsafe void Read_SPI_Size()
        {
            byte[] bytID = new Byte[3];
            int intID;

            try
            {
                // Opens and closes a handle of its own, separate from intCommID; the capacity code
                // is the third ID byte.
                intID = W55U.W55UOpen(0);
                if (intID < 0)
                    return;

                fixed (Byte* bytIDData = bytID)
                {
                    if (W55U.W55UReadFlashID(intID, bytIDData, 3) == true)
                        m_intSPI = bytID[2] - 0x11;
                }
                W55U.W55UClose(intID);
            }
            catch (DllNotFoundException)
            {
            }
        }

        /// <summary>
        /// Same pair of calls as SoundLoader_Load, to re-read the flash and refresh the length
        /// shown.
        /// </summary>
        private void btn_ReadFlashSize_Click(object sender, EventArgs e)
        {
            Read_SPI_Size();

            DisplayLength();
        }

        /// <summary>
        /// Runs on a pool thread; the error code goes into e.Result, but the completion handler
        /// reads intSPIResult, which holds the same code.
        /// </summary>
        private void bgw_WriteSPI_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            
            e.Result = WriteSPIOperation(worker, e);
            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
            }
        }

        private void bgw_WriteSPI_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {            
            // Runs on the UI thread, so controls can be set directly; UserState is the message
            // string passed to ReportProgress.
            this.tsb_Progress.Value = e.ProgressPercentage;            
            this.lbl_status.Text = e.UserState as string;        
        }

        private unsafe void bgw_WriteSPI_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            byte[] bytData = new Byte[4];
            
            if (e.Cancelled)
            {
                this.lbl_status.Text = "Write data Canceled";
            }
            else if (e.Error != null)
            {
                this.lbl_status.Text = e.Error.Message;
            }
            else
            {
                // Codes come from WriteSPIOperation: 1 set-info failure, 2 erase failure, 3
                // program failure or short write.
                if( intSPIResult == 0x01 )
                    this.lbl_status.Text = "Connect SPI Error";
                else if( intSPIResult == 0x02)
                    this.lbl_status.Text = "Erase SPI Error";                
                else if( intSPIResult == 0x03)
                    this.lbl_status.Text = "Write SPI Error";
                else
                    this.lbl_status.Text = "Write Success";
            }

            // Runs for every outcome: sets bit 0x40 in the first three BP0 bytes, zeroes the
            // fourth, then closes the handle the Write click opened.
            fixed (Byte* bytCommData = bytData)
            {
                W55U.W55UGetBP0(intCommID, bytCommData, 4);
                bytData[0] = (byte)(bytData[0] | 0x40);
                bytData[1] = (byte)(bytData[1] | 0x40);
                bytData[2] = (byte)(bytData[2] | 0x40);
                bytData[3] = 0x00;
                W55U.W55USetBP0(intCommID, bytCommData, 4);
                W55U.W55UClose(intCommID);
                intCommID = -1;                
            }

            if (File.Exists(strBinFile))
                File.Delete(strBinFile);

            tsb_Progress.Value = 0;
            btn_AddFile.Enabled = true;
            btn_Exit.Enabled = true;
            btn_Write.Enabled = true;
        }
        /// <summary>
        /// Sets the flash size, erases the needed blocks, then streams PackedBin.bin to the device
        /// in 4,096-byte chunks. It returns and stores 0 on success or the first error code.
        /// </summary>
        private unsafe int WriteSPIOperation(BackgroundWorker bgwWrite, DoWorkEventArgs e)
        {
            bool blnOperationStatus;            
            int intProgressCount = 0;
            int intErrCode = 0;

            bgwWrite.ReportProgress(intProgressCount, "Connect SPI flash"); 
            // Size in bytes is blocks × 65,536: index 3 gives 16 × 65,536 = 1,048,576.
            blnOperationStatus = W55U.W55USetFlashInfo(intCommID, Flash_Type_SPI, (u32SPITotalBlock * m_Flash_Block_Size));
             
            

            if (blnOperationStatus == false)
            {
                intSPIResult = 0x01;
                intErrCode = 0x01;
                return intErrCode;
            }
            
            bgwWrite.ReportProgress(intProgressCount, "Erase SPI Flash...");
            // Erases u32TotalWriteBlock blocks from block u32StartBlock (0), the count derived
            // from the image size.
            blnOperationStatus = W55U.W55UEraseBlock(intCommID, u32StartBlock, u32TotalWriteBlock);
            
            if (blnOperationStatus == false)
            {
                intSPIResult = 0x02;
                intErrCode = 0x02;
                return intErrCode;
            }
            bgwWrite.ReportProgress(intProgressCount, "SPI programming...");

            FileStream fileReader;
            BinaryReader binReader;
            byte[] bytData = new Byte[WriteBlock];
            uint u32WriteLen;
            uint u32RealLen;
            uint u32ActualLength = u32FinalAddr;  //totalWriteBytes
            uint u32WriteOffset = 0;

            fileReader = new FileStream(strBinFile, FileMode.Open, FileAccess.Read);
            binReader = new BinaryReader(fileReader);

            // 70,000 bytes go out as 17 chunks of 4,096 (69,632 bytes) and then one of 368.
            while (u32ActualLength > 0)
            {
                if (u32ActualLength > WriteBlock)   //4096
                    u32WriteLen = WriteBlock;
                else
                    u32WriteLen = u32ActualLength;


                // A final short chunk fills only the front of the buffer; the rest still holds
                // earlier bytes, but only u32WriteLen is passed.
                for (int i = 0; i < u32WriteLen; i++)
                {
                    bytData[i] = binReader.ReadByte();
                }
                fixed (Byte* bytUsbData = bytData)// To get address pointer
                {
                    // fixed pins the buffer for the native call; u32RealLen receives the count the
                    // device reports as written.
                    blnOperationStatus = W55U.W55UProgram(intCommID, bytUsbData, u32WriteLen, u32WriteOffset, &u32RealLen);
                }

                // A short write counts as failure too; the loop stops with bytes still remaining.
                if ((blnOperationStatus != true) || (u32WriteLen != u32RealLen))
                {
                    intSPIResult = 0x03;
                    intErrCode = 0x03;
                    break;
                }

                u32WriteOffset += u32WriteLen;
                u32ActualLength -= u32WriteLen;
                // 100 × 4,096 / 70,000 = 5 after the first chunk of a 70,000-byte image.
                intProgressCount = (int)(100 * u32WriteOffset / u32FinalAddr);

                bgwWrite.ReportProgress(intProgressCount, "SPI progamming...");  

            }
            binReader.Close();            
            fileReader.Close();

            // Remaining bytes are above zero after a break, so the success message appears only
            // when every chunk was written.
            if (u32ActualLength == 0)
            {
                bgwWrite.ReportProgress(intProgressCount, "Write SPI Flash Success...");
            }
            return intErrCode;
        }

        /// <summary>
        /// Keeps the window open while the worker programs the flash. Only releases a device that
        /// is still open, marked by an id other than -1. Here only the first two bytes get bit
        /// 0x40 set.
        /// </summary>
        private unsafe void SoundLoader_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (bgw_WriteSPI.IsBusy)
            {
                e.Cancel = true;
                return;
            }
            if (intCommID != -1)
            {
                byte[] bytData = new Byte[4];

                fixed (Byte* bytCommData = bytData)
                {
                    W55U.W55UGetBP0(intCommID, bytCommData, 4);
                    bytData[0] = (byte)(bytData[0] | 0x40);
                    bytData[1] = (byte)(bytData[1] | 0x40);
                    // Unlike the completion handler, bytes 2 and 3 are written back as they were
                    // read.
                    W55U.W55USetBP0(intCommID, bytCommData, 4);
                    W55U.W55UClose(intCommID);
                    intCommID = -1;
                }
            }
        }
    }
}
