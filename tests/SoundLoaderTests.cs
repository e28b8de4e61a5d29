/*
 * Drives the real SoundLoader form through reflection, with the flash chip kept as a byte image in
 * a per-test temporary directory. SetUp must run first because it sets strFlash and W55U_FLASH.
 * Tests then build an erased image with MakeFlash and tones with MakeAudio, and either show the
 * form and press its buttons or construct it and invoke private methods directly. They check label
 * text, the message boxes recorded by ShowForm's timer, and the bytes left in the image. TearDown
 * disposes the timer and form before deleting the directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace Sound_Loader.Tests
{
    /// <summary>
    /// Runs the real form on the driver and converter stand-ins, with the flash chip in a file
    /// named by W55U_FLASH.
    /// </summary>
    [TestFixture]
    public unsafe class SoundLoaderTests
    {
        /// <summary>
        /// Used for every private lookup: SoundLoader's fields and methods, and the msgbox_text
        /// field on open dialog forms.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        string strDir;
        string strFlash;
        SoundLoader frmLoader;
        /// <summary>
        /// Message-box texts in the order the timer closed them; cleared in SetUp so each test
        /// starts empty.
        /// </summary>
        List<string> lstMessages = new List<string>();
        /// <summary>
        /// Text typed into the open-file dialog, so it must be set before the click that opens it.
        /// </summary>
        string strPick;
        Timer tmrDialogs;

        [SetUp]
        public void SetUp()
        {
            // A fresh GUID-named directory per test keeps images and converted files from one run
            // out of the next.
            strDir = Path.Combine(Path.GetTempPath(), "SoundLoaderTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            strFlash = Path.Combine(strDir, "flash.bin");
            // The variable is process-wide, so a form created later in the same test sees this
            // image path.
            Environment.SetEnvironmentVariable("W55U_FLASH", strFlash);
            lstMessages.Clear();
            // As .NET does under its debugger: a control touched from the worker thread throws.
            Control.CheckForIllegalCrossThreadCalls = true;
        }

        [TearDown]
        public void TearDown()
        {
            // Null until ShowForm has run at least once.
            if (tmrDialogs != null)
                tmrDialogs.Dispose();
            if (frmLoader != null)
                frmLoader.Dispose();
            frmLoader = null;
            // Recursive, so it also removes audio, .rbf and packed files that a test left behind.
            Directory.Delete(strDir, true);
        }

        void MakeFlash(int intSize)
        {
            // 0xFF is flash's erased value, so AssertErased can tell programmed bytes from
            // untouched ones; MakeFlash(64 * 1024) gives 65536 bytes of 0xFF.
            byte[] bytErased = new byte[intSize];
            for (int i = 0; i < intSize; i++)
                bytErased[i] = 0xFF;
            File.WriteAllBytes(strFlash, bytErased);
        }

        string MakeAudio(string strName, int intSeconds)
        {
            string strFile = Path.Combine(strDir, strName);
            // Needs ffmpeg on the PATH. The lavfi sine source makes a 440 Hz tone at 22050 Hz, the
            // container follows the extension, -y overwrites and -nostdin keeps it from waiting on
            // console input.
            Process proc = Process.Start(new ProcessStartInfo("ffmpeg",
                "-nostdin -loglevel error -y -f lavfi -i sine=frequency=440:duration=" + intSeconds + " -ar 22050 \"" + strFile + "\"")
                { UseShellExecute = false });
            // Waiting ensures the file is complete before the form reads it; a non-zero exit fails
            // the test with the file name.
            proc.WaitForExit();
            Assert.AreEqual(0, proc.ExitCode, "ffmpeg made no " + strName);
            return strFile;
        }

        /// <summary>
        /// Shows the form, which reads the flash size in SoundLoader_Load, and answers its modal
        /// dialogs: a message box is recorded and closed, the open dialog gets strPick.
        /// </summary>
        void ShowForm()
        {
            frmLoader = new SoundLoader();
            // A WinForms timer ticks on the UI thread, so it fires inside a modal dialog's own
            // message loop or during DoEvents, which is how a blocking PerformClick gets its
            // dialog answered.
            tmrDialogs = new Timer();
            tmrDialogs.Interval = 100;
            tmrDialogs.Tick += delegate
            {
                // Handles at most one dialog per tick and returns, so a second dialog waits for
                // the next tick, 100 ms later.
                foreach (Form frmOpen in Application.OpenForms)
                {
                    // A visible form with a private msgbox_text field is treated as a message box:
                    // its text is recorded and it is closed.
                    FieldInfo fldText = frmOpen.GetType().GetField("msgbox_text", Private);
                    if (fldText != null && frmOpen.Visible)
                    {
                        lstMessages.Add((string)fldText.GetValue(frmOpen));
                        frmOpen.Close();
                        return;
                    }
                    // Any other visible form with an accept button, apart from the main form, is
                    // treated as the open dialog; its focused control gets strPick and accept is
                    // clicked.
                    if (frmOpen != frmLoader && frmOpen.AcceptButton != null && frmOpen.Visible)
                    {
                        frmOpen.ActiveControl.Text = strPick;
                        ((Button)frmOpen.AcceptButton).PerformClick();
                        return;
                    }
                }
            };
            tmrDialogs.Start();
            frmLoader.Show();
            // Processes queued messages before the test reads labels.
            Application.DoEvents();
        }

        /// <summary>
        /// A wrong name gives a null FieldInfo and a NullReferenceException; a wrong T gives an
        /// InvalidCastException.
        /// </summary>
        T Get<T>(string strName)
        {
            return (T)typeof(SoundLoader).GetField(strName, Private).GetValue(frmLoader);
        }

        /// <summary>
        /// An exception thrown inside the method reaches the test wrapped in a
        /// TargetInvocationException.
        /// </summary>
        object Call(string strName, params object[] objArgs)
        {
            return typeof(SoundLoader).GetMethod(strName, Private).Invoke(frmLoader, objArgs);
        }

        static object W55UCall(string strName, params object[] objArgs)
        {
            // W55U has no access modifier, so it is internal and is found by name; its methods are
            // static, so the target is null.
            return typeof(SoundLoader).Assembly.GetType("Sound_Loader.W55U").GetMethod(strName).Invoke(null, objArgs);
        }

        /// <summary>
        /// Clicks Write, runs actWhileWriting, and pumps messages until the worker has completed
        /// and the buttons are back.
        /// </summary>
        void Write(Action actWhileWriting = null)
        {
            // The click returns while the worker is still running, so actWhileWriting acts
            // mid-write.
            Get<Button>("btn_Write").PerformClick();
            if (actWhileWriting != null)
                actWhileWriting();
            // After 60 seconds the loop gives up and the test's own asserts report the failure.
            DateTime dtEnd = DateTime.Now.AddSeconds(60);
            // btn_Write stays disabled while writing; pumping lets the worker's UI updates and the
            // dialog timer run.
            while (Get<Button>("btn_Write").Enabled == false && DateTime.Now < dtEnd)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // One more pump handles messages posted as the buttons came back, such as the status
            // text.
            Application.DoEvents();
        }

        /// <summary>
        /// Each byte from intFrom to the end must still be 0xFF; a failure names the first
        /// differing index.
        /// </summary>
        static void AssertErased(byte[] bytFlash, int intFrom)
        {
            for (int i = intFrom; i < bytFlash.Length; i++)
                Assert.AreEqual(0xFF, bytFlash[i], "byte " + i);
        }

        [Test]
        public void Start_ShowsLengthOfConnectedFlash_AndFlashSizeReadsItAgain()
        {
            MakeFlash(2 * 1024 * 1024);
            ShowForm();
            Assert.AreEqual("262 seconds maximum file length", Get<Label>("lbl_status").Text);

            // 64 KiB has capacity code 0x10, outside the table.
            MakeFlash(64 * 1024);
            // Reads the ID again from the now-resized image without reopening the form.
            Get<Button>("btn_ReadFlashSize").PerformClick();
            Assert.AreEqual("SPI flash size Unknown", Get<Label>("lbl_status").Text);
        }

        [Test]
        public void Start_WithNoDevice_KeepsTheDefaultSize()
        {
            // No image is made, so the label keeps the size the form starts with.
            ShowForm();
            Assert.AreEqual("132 seconds maximum file length", Get<Label>("lbl_status").Text);
        }

        [Test]
        public void AddFile_NewPickReplacesTheOldOne()
        {
            // Different containers, to show that one pick replaces the other whatever its format.
            string strFirst = MakeAudio("first.wav", 1);
            string strSecond = MakeAudio("second.mp3", 1);
            ShowForm();
            ListBox ltAudioFile = Get<ListBox>("lt_AudioFile");

            strPick = strFirst;
            Get<Button>("btn_AddFile").PerformClick();
            Assert.AreEqual(strFirst, Get<Label>("lbl_filename").Text);

            strPick = strSecond;
            Get<Button>("btn_AddFile").PerformClick();
            Assert.AreEqual(strSecond, Get<Label>("lbl_filename").Text);
            // A single item proves the list holds only the latest pick.
            Assert.AreEqual(1, ltAudioFile.Items.Count);
            Assert.AreEqual(strSecond, ltAudioFile.Items[0]);
        }

        [Test]
        public void Write_ConvertsPacksAndProgramsTheFile()
        {
            MakeFlash(1024 * 1024);
            string strWav = MakeAudio("tone.wav", 2);
            ShowForm();
            // Fills the list and label as AddFile would, with no dialog.
            Get<ListBox>("lt_AudioFile").Items.Add(strWav);
            Get<Label>("lbl_filename").Text = strWav;

            Write();

            Assert.AreEqual("Write Success", Get<Label>("lbl_status").Text);
            // No message box appeared during the write.
            CollectionAssert.IsEmpty(lstMessages);
            byte[] bytFlash = File.ReadAllBytes(strFlash);
            // For one file, a 16-byte header, a 9-byte entry and a 4-byte length put the audio at
            // byte 29. Bytes 18–20 hold 0x80801D, the logical address of 0x40001D, where 0x1D is
            // 29. The last four are 22600 as a little-endian uint: 0x5848 = 22600, which is 2
            // seconds at 11300.
            byte[] bytExpected = {
                0x01, 0x00, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0x00, 0x01, 0x0A, 0xFF, 0x10, 0xFF,
                0x48, 0x87, 0x1D, 0x80, 0x80, 0x88, 0x01, 0x00, 0xFF,
                0x48, 0x58, 0x00, 0x00 };  // 22600 bytes of audio
            // A per-byte compare names the first byte that differs.
            for (int i = 0; i < bytExpected.Length; i++)
                Assert.AreEqual(bytExpected[i], bytFlash[i], "byte " + i);
            // The sine is centred on 0x80, unlike the erased 0xFF after it.
            Assert.Less(bytFlash[29 + 22600 - 1], 0xFF);
            // Nothing past the audio's end was touched.
            AssertErased(bytFlash, 29 + 22600);
            // The converted .rbf and the packed bin in the working directory are both removed
            // after programming.
            Assert.IsFalse(File.Exists(Path.Combine(strDir, "tone.rbf")));
            Assert.IsFalse(File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "PackedBin.bin")));
        }

        [Test]
        public void Write_WithNoFileOrAFailedConversion_ReleasesTheDevice()
        {
            MakeFlash(1024 * 1024);
            string strBad = Path.Combine(strDir, "bad.wav");
            File.WriteAllText(strBad, "not a wave file");
            ShowForm();

            Write();
            Get<ListBox>("lt_AudioFile").Items.Add(strBad);
            Get<Label>("lbl_filename").Text = strBad;
            Write();

            // Over both writes, exactly these two boxes appeared, in this order.
            CollectionAssert.AreEqual(new string[] { "Sorry, this Wave file format is not support",
                "Convert Audio File fail" }, lstMessages);
            // Both opens were closed, so the next open gets the first handle again.
            Assert.AreEqual(0, W55UCall("W55UOpen", 0));
            // Releases the handle opened just above.
            W55UCall("W55UClose", 0);
        }

        [Test]
        public void Write_ConvertAudio_DecodesMp3OggAndWma()
        {
            // The form is built but never shown; ConvertAudio is called directly for each
            // compressed format.
            frmLoader = new SoundLoader();
            foreach (string strExtension in new string[] { "mp3", "ogg", "wma" })
            {
                string strRbf = Path.Combine(strDir, strExtension + ".rbf");
                // A stack local, so taking its address needs no fixed; it is passed as the
                // method's pointer argument.
                bool blnDLLload = true;
                object objStatus = Call("ConvertAudio", MakeAudio(strExtension + "." + strExtension, 1), strRbf, 11300u,
                    (IntPtr)(&blnDLLload));

                Assert.IsTrue((bool)objStatus, strExtension);
                // With 11300 bytes per second, a 1-second tone should give about 11300 bytes; the
                // 1130 delta allows 10% for decoder padding.
                Assert.AreEqual(11300, new FileInfo(strRbf).Length, 1130, strExtension);
            }
        }

        [Test]
        public void Write_FlashTooSmall_WritesNothing()
        {
            // 128 KiB is 2 blocks; a 6-second sound packs into 2 blocks, and every block of the
            // device may not be used.
            MakeFlash(128 * 1024);
            string strWav = MakeAudio("long.wav", 6);
            ShowForm();
            Get<ListBox>("lt_AudioFile").Items.Add(strWav);
            Get<Label>("lbl_filename").Text = strWav;

            Write();

            CollectionAssert.AreEqual(new string[] { "SPI flash size not enough.." }, lstMessages);
            // Every byte still reads 0xFF, so nothing was programmed.
            AssertErased(File.ReadAllBytes(strFlash), 0);
        }

        [Test]
        public void Write_PackAudioFile_PlacesTableAndLengthsForTwoFiles()
        {
            frmLoader = new SoundLoader();
            string strFirst = Path.Combine(strDir, "a.rbf");
            string strSecond = Path.Combine(strDir, "b.rbf");
            string strBin = Path.Combine(strDir, "packed.bin");
            // Zero-filled, because only the lengths matter to packing.
            File.WriteAllBytes(strFirst, new byte[100]);
            File.WriteAllBytes(strSecond, new byte[50]);

            object objTotal = Call("PackAudioFile", new string[] { strFirst, strSecond }, 2, strBin);

            byte[] bytBin = File.ReadAllBytes(strBin);
            // 16 header bytes, plus 26 table bytes (9 for each entry and 4 for each length), plus
            // 100 + 50 data bytes, gives 192.
            Assert.AreEqual(16 + 26 + 150, (uint)objTotal);
            Assert.AreEqual(16 + 26 + 150, bytBin.Length);
            // The file count, little-endian.
            Assert.AreEqual(new byte[] { 0x02, 0x00 }, new byte[] { bytBin[0], bytBin[1] });
            // The second entry's data follows the first file's: 0x40008E maps to 0x80808E.
            Assert.AreEqual(new byte[] { 0x48, 0x87, 0x8E, 0x80, 0x80, 0x88, 0x01, 0x00, 0xFF },
                new ArraySegment<byte>(bytBin, 16 + 9, 9));
            // The lengths follow both entries: 16 + 18 and 16 + 22.
            Assert.AreEqual(100, BitConverter.ToUInt32(bytBin, 16 + 18));
            Assert.AreEqual(50, BitConverter.ToUInt32(bytBin, 16 + 22));
            // PackAudioFile deletes its input files.
            Assert.IsFalse(File.Exists(strFirst) || File.Exists(strSecond));
        }

        [Test]
        public void Write_CalculateClkSource_ChoosesPrescalerByClockBand()
        {
            frmLoader = new SoundLoader();
            // The expected values fit TMV = clock / rate / 2^(TMC+1), truncated: 3000000 / 8000 =
            // 375, halved to 187; 6144000 / 11300 = 543, quartered to 135; 12000000 / 8000 = 1500,
            // divided by 8 to 187.
            uint[,] u32Cases = {
                // clock, rate, TMC, TMV
                { 3000000, 8000, 0, 187 },
                { 6144000, 11300, 1, 135 },
                { 12000000, 8000, 2, 187 } };
            for (int i = 0; i < u32Cases.GetLength(0); i++)
            {
                // Starting at 0xFF makes an output the method never wrote fail the assert.
                byte bytTMC = 0xFF, bytTMV = 0xFF;
                Call("CalculateClkSource", u32Cases[i, 0], u32Cases[i, 1],
                    (IntPtr)(&bytTMC), (IntPtr)(&bytTMV));
                Assert.AreEqual(u32Cases[i, 2], bytTMC, "TMC at " + u32Cases[i, 0]);
                Assert.AreEqual(u32Cases[i, 3], bytTMV, "TMV at " + u32Cases[i, 0]);
            }
        }

        [Test]
        public void Write_PhyAddrToLogicalAddr_MapsEachHalfOfEachBank()
        {
            frmLoader = new SoundLoader();
            // Below 0x8000 the address passes through; 0x9000 gains 0x10000; at 0x400000 the low
            // half gains 0x408000 and the high half 0x410000; 0x1000000 gives 0xFFFFFFFF.
            Assert.AreEqual(0x1234u, Call("PhyAddrToLogicalAddr", 0x1234u));
            Assert.AreEqual(0x19000u, Call("PhyAddrToLogicalAddr", 0x9000u));
            Assert.AreEqual(0x80801Du, Call("PhyAddrToLogicalAddr", 0x40001Du));
            Assert.AreEqual(0x819000u, Call("PhyAddrToLogicalAddr", 0x409000u));
            Assert.AreEqual(0xFFFFFFFFu, Call("PhyAddrToLogicalAddr", 0x1000000u));
        }

        [Test]
        public void Exit_WaitsForTheWrite_AndReleasesADeviceStillOpen()
        {
            MakeFlash(1024 * 1024);
            string strWav = MakeAudio("tone.wav", 1);
            ShowForm();
            Get<ListBox>("lt_AudioFile").Items.Add(strWav);
            Get<Label>("lbl_filename").Text = strWav;

            // Closing the window while the worker programs the flash leaves it open.
            Write(frmLoader.Close);
            // The close was held back until the worker finished, so the form survives and reports
            // success.
            Assert.IsFalse(frmLoader.IsDisposed);
            Assert.AreEqual("Write Success", Get<Label>("lbl_status").Text);

            // A device left open, as a Write stopped by an exception leaves it.
            int intCommID = (int)W55UCall("W55UOpen", 0);
            // Stores the handle in the form's private intCommID, so Exit treats it as open.
            typeof(SoundLoader).GetField("intCommID", Private).SetValue(frmLoader, intCommID);
            byte[] bytData = new byte[4];
            // Pinning keeps the pointer valid across the click and DoEvents.
            fixed (byte* bytCommData = bytData)
            {
                // The handle works before Exit is pressed.
                Assert.IsTrue((bool)W55UCall("W55UGetBP0", intCommID, (IntPtr)bytCommData, 4));

                Get<Button>("btn_Exit").PerformClick();
                Application.DoEvents();

                Assert.IsFalse((bool)W55UCall("W55UGetBP0", intCommID, (IntPtr)bytCommData, 4), "still open");
            }
            // Exit also disposes the form.
            Assert.IsTrue(frmLoader.IsDisposed);
        }
    }
}
