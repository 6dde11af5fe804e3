/*
 * Tests for FxSound that play short generated WAV files and count the bytes that reach played.raw,
 * and that steer the library through the status file. Each test shares the static FxSound state,
 * the status file and played.raw, so tests run one at a time. The constructor waits until no alert
 * is left holding, then clears the status file and played.raw and writes two files with different
 * fill bytes. Counting those fill bytes then shows which file played, and how often.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FxSound1.Tests
{
    // Runs with the stand-in sound card of stubs/asound.conf (see README), which appends what is
    // played to played.raw in the current folder. The status file is C:\FxPhone\Dll\sound.txt there.
    public class FxSoundTests : IDisposable
    {
        /// <summary>
        /// The path the library polls: "stop" holds an alert, "go" lets it play, and "return" drops
        /// it.
        /// </summary>
        const string Status = @"C:\FxPhone\Dll\sound.txt";
        /// <summary>
        /// Data sizes in bytes; at 16000 bytes per second, a.wav lasts 0.125 s.
        /// </summary>
        const int ALength = 2000;
        const int BLength = 3000;

        public FxSoundTests()
        {
            // Both flags must be down first, or an alert from the previous test could still play
            // into this one.
            Assert.True(Wait(() => !FxSound.soundstop && !FxSound.soundreturn), "an earlier alert still holds");
            Thread.Sleep(300);
            File.Delete(Status);
            // Collecting first lets players left from an earlier test flush into played.raw before
            // it is deleted.
            Played();
            File.Delete("played.raw");
            WriteWav("a.wav", 0x11, ALength);
            WriteWav("b.wav", 0x22, BLength);
        }

        public void Dispose()
        {
            // A "stop" left behind would hold every alert in the next test.
            File.Delete(Status);
        }

        // 8 kHz mono 16-bit PCM whose every data byte is value: the stand-in passes it on unchanged.
        static void WriteWav(string path, byte value, int length)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray());
                // The RIFF size counts everything after itself: 4 for "WAVE", 24 for the fmt chunk
                // and 8 for the data header, plus the data.
                w.Write(36 + length);
                w.Write("WAVEfmt ".ToCharArray());
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(8000);
                // Byte rate is 8000 samples times 2 bytes; block align below is 1 channel times 16
                // bits / 8.
                w.Write(16000);
                w.Write((short)2);
                w.Write((short)16);
                w.Write("data".ToCharArray());
                w.Write(length);
                w.Write(Enumerable.Repeat(value, length).ToArray());
            }
        }

        // Mono hands a sound's last part to the device only when its player is collected.
        static byte[] Played()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // With no file, an empty array is returned, so Assert.Empty holds when nothing played.
            return File.Exists("played.raw") ? File.ReadAllBytes("played.raw") : new byte[0];
        }

        static int Count(byte[] played, byte value)
        {
            return played.Count(x => x == value);
        }

        /// <summary>
        /// Polls every 100 ms; done is checked before the deadline, so a condition already true
        /// returns true at once.
        /// </summary>
        static bool Wait(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        // Waits until the stand-in has all of length and the hold is let go. Mono refuses to open a
        // file for writing while this process reads it, so the status file is read only after that.
        static byte[] PlayedWhenFree(int length)
        {
            // A lowered soundstop means the hold is gone, not just that the data arrived.
            Assert.True(Wait(() => Played().Length >= length && !FxSound.soundstop));
            Thread.Sleep(300);
            // Once an alert has played, the status file must read "go" again.
            Assert.Equal("go", FxSound.FileLead());
            return Played();
        }

        [Fact]
        public void BlockingListPlaysEachGoodFileTimesOverAndFreesTheHold()
        {
            // A trailing comma ends the list: b.wav still plays.
            FxSound.FxAdd1(0, 2, "a.wav,missing.wav,b.wav,");

            // Each player hands its data on when collected, so the order in played.raw is not kept.
            byte[] played = PlayedWhenFree(2 * (ALength + BLength));
            // 2 * (2000 + 3000) = 10000 bytes exactly: missing.wav adds nothing, and each good
            // file plays twice.
            Assert.Equal(2 * (ALength + BLength), played.Length);
            Assert.Equal(2 * ALength, Count(played, 0x11));
            Assert.Equal(2 * BLength, Count(played, 0x22));
        }

        [Fact]
        public void NonBlockingListSkipsABadPathAndPlaysTheRest()
        {
            // The test host outlives an exception that nothing catches on another thread, and a
            // caller's process does not: so a caller of its own plays the list.
            CompilerParameters options = new CompilerParameters(new[] { "FxSound.dll" }, "caller.exe");
            options.GenerateExecutable = true;
            // The caller waits 2 s, then collects, so its players flush their data before the
            // process exits.
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "class Caller { static void Main() { FxSound1.FxSound.FxAdd1(11, 1, \"b.wav,missing.wav,a.wav\");"
                + " System.Threading.Thread.Sleep(2000); System.GC.Collect(); System.GC.WaitForPendingFinalizers(); } }");
            Assert.Empty(built.Errors);
            Process caller = Process.Start(new ProcessStartInfo("mono", "caller.exe") { UseShellExecute = false });
            Assert.True(caller.WaitForExit(20000));

            // Exit code 0 shows that missing.wav raised nothing fatal in the caller's process.
            Assert.Equal(0, caller.ExitCode);
            byte[] played = Played();
            // With times 1, each good file appears once.
            Assert.Equal(ALength, Count(played, 0x11));
            Assert.Equal(BLength, Count(played, 0x22));
        }

        [Fact]
        public void HoldWaitsWhileTheStatusFileSaysStop()
        {
            File.WriteAllText(Status, "stop");
            FxSound.FxAdd1(0, 1, "a.wav");
            Thread.Sleep(4000);
            // After 4 s under "stop", type 0 has still played nothing.
            Assert.Empty(Played());

            // Switching to "go" releases the held alert, and it plays in full.
            File.WriteAllText(Status, "go");
            Assert.Equal(ALength, PlayedWhenFree(ALength).Length);
        }

        [Fact]
        public void ReturnInTheStatusFileDropsTheWaitingAlertAndLeavesGo()
        {
            File.WriteAllText(Status, "stop");
            FxSound.FxAdd1(0, 1, "a.wav");
            Thread.Sleep(1000);
            File.WriteAllText(Status, "return");

            // Seen at the next 3 s poll, then reset to "go" 3 s later.
            Thread.Sleep(6000);
            // The library resets "return" to "go" itself; the test only wrote "return".
            Assert.Equal("go", FxSound.FileLead());
            Assert.Empty(Played());
        }

        [Fact]
        public void SoundreturnDropsTheWaitingAlert()
        {
            File.WriteAllText(Status, "stop");
            FxSound.FxAdd1(0, 1, "a.wav");
            // The flag is lowered again once the waiting alert has seen it.
            FxSound.Setsoundreturn(true);

            Assert.True(Wait(() => !FxSound.soundreturn));
            File.WriteAllText(Status, "go");
            // 3.5 s is longer than one 3 s poll, so a surviving alert would have played by now.
            Thread.Sleep(3500);
            Assert.Empty(Played());
        }

        [Fact]
        public void TypeTenOrMoreIgnoresTheStatusFile()
        {
            File.WriteAllText(Status, "stop");
            FxSound.FxAdd1(10, 1, "a.wav");

            Assert.True(Wait(() => Played().Length == ALength));
            // Type 10 leaves the status file untouched.
            Assert.Equal("stop", FxSound.FileLead());
        }

        [Fact]
        public void PhoneCheckRefusesARepeat()
        {
            // A fresh Guid keeps the message unseen, because the remembered messages are static
            // across tests.
            string message = Guid.NewGuid().ToString();
            Assert.True(FxSound.Getphonedatacheck(message));
            Assert.False(FxSound.Getphonedatacheck(message));
        }

        [Fact]
        public void SoundRingIsSeparateAndItsFortyNinthMessageOverwritesTheOldest()
        {
            string[] messages = Enumerable.Range(0, 49).Select(i => Guid.NewGuid().ToString()).ToArray();
            // Recording a message in the phone check leaves the sound check free to accept it
            // below.
            Assert.True(FxSound.Getphonedatacheck(messages[0]));
            for (int i = 0; i < 48; i++) Assert.True(FxSound.Getsounddatacheck(messages[i]));
            Assert.False(FxSound.Getsounddatacheck(messages[0]));
            Assert.False(FxSound.Getsounddatacheck(messages[47]));

            // The 49th message evicts the oldest, messages[0], so the next line accepts it again.
            // Re-adding messages[0] evicts messages[1], while messages[2] is still remembered.
            Assert.True(FxSound.Getsounddatacheck(messages[48]));
            Assert.True(FxSound.Getsounddatacheck(messages[0]));
            Assert.False(FxSound.Getsounddatacheck(messages[2]));
        }

        [Fact]
        public void LevelsAreKeptPerTimeframeAndAnUnknownOneStoresNothing()
        {
            int[] timeframes = { 1, 5, 60, 240, 1440, 10080, 43200 };
            for (int i = 0; i < timeframes.Length; i++)
            {
                // Timeframe i gets i+0.1 to i+0.4; for example, 60 (i = 2) stores 2.1, 2.2, 2.3
                // and 2.4.
                FxSound.SetLSHiLo(7, timeframes[i], i + 0.1, i + 0.2, i + 0.3, i + 0.4);
            }
            // 15 is not among the listed timeframes, so this stores nothing and a read gives 0.
            FxSound.SetLSHiLo(7, 15, 9, 9, 9, 9);
            Assert.Equal(0, FxSound.GetLSHiLo(7, 15, 0));
            for (int i = 0; i < timeframes.Length; i++)
            {
                for (int y = 0; y < 4; y++) Assert.Equal(i + 0.1 * (y + 1), FxSound.GetLSHiLo(7, timeframes[i], y), 9);
            }

            // Each -1 keeps the stored value, so only the second entry changes, to 9.
            FxSound.SetLSHiLo(7, 60, -1, 9, -1, -1);
            Assert.Equal(new[] { 2.1, 9, 2.3, 2.4 }, Enumerable.Range(0, 4).Select(y => FxSound.GetLSHiLo(7, 60, y)));
        }

        [Fact]
        public void FileWriterOverwritesThenAppends()
        {
            File.WriteAllText("out.txt", "old\n");
            FxSound.FileWriter("out.txt", "one", false);
            // The test waits 500 ms before reading the file back.
            Thread.Sleep(500);
            Assert.Equal("one\n", File.ReadAllText("out.txt"));

            FxSound.FileWriter("out.txt", "two", true);
            Thread.Sleep(500);
            Assert.Equal("one\ntwo\n", File.ReadAllText("out.txt"));
        }

        [Fact]
        public void FileLeadGivesTheFirstLineAndGoForAMissingOrEmptyFile()
        {
            // The constructor deleted the file, so "go" comes from a missing file.
            Assert.Equal("go", FxSound.FileLead());
            File.WriteAllText(Status, "");
            Assert.Equal("go", FxSound.FileLead());
            File.WriteAllText(Status, "stop\nreturn\n");
            // Only the first line is returned; the later "return" is ignored.
            Assert.Equal("stop", FxSound.FileLead());
        }
    }
}
