/*
 * Converts real WAV files written by NAudio, with the options built as Main would build them and
 * the run polled until the transform manager reports that it is done. The log written through
 * Util.logFile is the main evidence: each test counts or matches its lines, and the MP3s are
 * checked frame by frame for bit rate, sample rate and length. Each test instance gets its own
 * temporary folder, deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using Xunit;

namespace wav2mp3.Tests
{
    /// <summary>
    /// Conversions, set up as Main sets them up but with a short timeout, since a run ends on
    /// the timer tick after its last file.
    /// </summary>
    public class ConversionTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test has a fresh folder.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("wav2mp3").FullName;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string PathOf(string name)
        {
            return Path.Combine(_dir, name);
        }

        /// <summary>
        /// Writes one second of a 440 Hz sine at half amplitude as 16-bit samples, the same value
        /// on every channel; parent folders are created first so names like "in/s1/b.wav" work.
        /// </summary>
        private string MakeWav(string name, int sampleRate, int channels)
        {
            string path = PathOf(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new WaveFileWriter(path, new WaveFormat(sampleRate, 16, channels)))
            {
                for (int i = 0; i < sampleRate; i++)
                    for (int c = 0; c < channels; c++)
                        writer.WriteSample((float)Math.Sin(2 * Math.PI * 440 * i / sampleRate) / 2);
            }
            return path;
        }

        private string Convert(bool verbose, params string[] items)
        {
            // The first item is the source and the optional second one the output; an empty output
            // makes the MP3 go beside each WAV.
            var opt = new CommandLineOptions { timeout = 3, verbose = verbose, Items = items.ToList() };
            opt.source = Path.GetFullPath(items[0]);
            opt.output = items.Length > 1 ? items[1] : "";

            Util.logFile = PathOf("run.log");
            // The log is created empty, so each test reads only its own run.
            File.Create(Util.logFile).Close();

            var manager = new TransformManager(opt);
            manager.performTransform();
            // Polls up to 200 times at 100 ms, about 20 seconds, before failing with the log as
            // the message.
            for (int i = 0; i < 200 && !manager.AllDone; i++)
                Thread.Sleep(100);

            string log = File.ReadAllText(Util.logFile);
            Assert.True(manager.AllDone, log);
            Assert.EndsWith("所有轉置工作完成\n", log);
            return log;
        }

        private static int Count(string log, string text)
        {
            // Counts whole lines that begin with the text, so a message is counted once per file
            // it names.
            return log.Split('\n').Count(line => line.StartsWith(text));
        }

        /// <summary>
        /// Reads every frame: 128 kbps at the WAV's sample rate, playing for the WAV's length.
        /// </summary>
        private static void AssertMp3Of(string wav, string mp3)
        {
            var frames = new List<Mp3Frame>();
            using (FileStream stream = File.OpenRead(mp3))
            {
                Mp3Frame frame;
                while ((frame = Mp3Frame.LoadFromStream(stream)) != null)
                    frames.Add(frame);
            }

            using (var reader = new WaveFileReader(wav))
            {
                Assert.All(frames, f => Assert.Equal(128000, f.BitRate));
                Assert.All(frames, f => Assert.Equal(reader.WaveFormat.SampleRate, f.SampleRate));
                int samples = frames.Sum(f => f.SampleCount);
                // The MP3 may run longer than the WAV by up to five frames of padding: at 44100 Hz
                // a frame holds 1152 samples, so one second must give between 44100 and 49860
                // samples.
                Assert.InRange(samples, reader.SampleCount, reader.SampleCount + 5 * frames[0].SampleCount);
            }
        }

        [Fact]
        public void OneWavToNamedMp3()
        {
            string wav = MakeWav("in.wav", 44100, 2);
            string mp3 = PathOf("named.mp3");

            string log = Convert(false, wav, mp3);

            // The start line names the source and output paths exactly as given.
            Assert.Contains("開始轉置：" + wav + " => " + mp3 + "\n", log);
            AssertMp3Of(wav, mp3);
        }

        [Fact]
        public void OneWavBesideItself()
        {
            // Without an output, mono.wav becomes mono.mp3 in the same folder.
            string wav = MakeWav("mono.wav", 22050, 1);

            Convert(false, wav);

            AssertMp3Of(wav, PathOf("mono.mp3"));
        }

        [Fact]
        public void FolderTreeIntoOutputFolder()
        {
            MakeWav("in/a.wav", 44100, 2);
            MakeWav("in/s1/b.wav", 22050, 1);
            string deep = MakeWav("in/s1/s2/c.wav", 44100, 1);

            // Each subfolder is recreated under the output folder, down to the second level.
            string log = Convert(false, PathOf("in"), PathOf("out"));

            Assert.Equal(3, Count(log, "開始轉置："));
            Assert.True(File.Exists(PathOf("out/a.mp3")));
            Assert.True(File.Exists(PathOf("out/s1/b.mp3")));
            AssertMp3Of(deep, PathOf("out/s1/s2/c.mp3"));
        }

        [Fact]
        public void FolderTreeBesideEachWav()
        {
            MakeWav("a.wav", 44100, 2);
            MakeWav("s1/b.wav", 22050, 1);

            // run.log lies in the same folder but is not a WAV, so only the two WAVs are started.
            string log = Convert(false, _dir);

            Assert.Equal(2, Count(log, "開始轉置："));
            Assert.True(File.Exists(PathOf("a.mp3")));
            Assert.True(File.Exists(PathOf("s1/b.mp3")));
        }

        [Fact]
        public void FolderWithoutWavEnds()
        {
            Directory.CreateDirectory(PathOf("empty/sub"));

            // A tree with folders but no WAV ends the run, and the log starts with the no-file
            // message.
            string log = Convert(true, PathOf("empty"));

            Assert.StartsWith("無檔案\n", log);
        }

        [Fact]
        public void VerboseLogsProgressAndTimer()
        {
            string wav = MakeWav("in.wav", 22050, 2);

            string log = Convert(true, wav);

            // Verbose mode logs progress as done/total, and the timer's enabling and ticks.
            Assert.Contains("檔案【" + wav + "】轉置完成，進度： 1/1\n", log);
            Assert.Contains("timer_Enabled", log);
            Assert.Contains("timer_Elapsed", log);
        }

        [Fact]
        public void FileThatIsNotWavIsDeletedAndOthersConverted()
        {
            File.WriteAllText(PathOf("bad.wav"), "not a wav");
            MakeWav("sub/good.wav", 22050, 1);

            string log = Convert(false, _dir);

            // A file named .wav that is not a WAV is logged as deleted once, leaves no MP3, and
            // does not stop the other file.
            Assert.Equal(1, Count(log, "轉置失敗檔案刪除完成"));
            Assert.False(File.Exists(PathOf("bad.mp3")));
            Assert.True(File.Exists(PathOf("sub/good.mp3")));
        }

        [Fact]
        public void FilePastTimeoutFailsAndNextIsStarted()
        {
            // A named pipe blocks the reader until something writes to it: here only once the next
            // file has started, so the failed file's worker ends late.
            string fifo = PathOf("x.wav");
            // mkfifo makes x.wav a named pipe, which needs a Unix-like system.
            Process.Start("mkfifo", fifo).WaitForExit();
            MakeWav("sub/y.wav", 22050, 1);
            // Writes to the pipe only after y.mp3 exists, which unblocks the reader of x.wav after
            // its timeout has passed.
            Task lateEnd = Task.Run(() =>
            {
                while (!File.Exists(PathOf("sub/y.mp3")))
                    Thread.Sleep(50);
                File.WriteAllText(fifo, "not a wav");
            });

            string log = Convert(false, _dir);

            // The writer finishing shows that y.wav was converted while x.wav was still blocked.
            Assert.True(lateEnd.Wait(5000));
            Assert.Contains("檔案【" + fifo + "】轉置失敗\n", log);
            Assert.Equal(1, Count(log, "轉置失敗檔案刪除完成"));
            Assert.True(File.Exists(PathOf("sub/y.mp3")));
        }
    }
}
