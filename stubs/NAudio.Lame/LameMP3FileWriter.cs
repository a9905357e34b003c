// Stand-in for LameMP3FileWriter of NAudio.Lame, which NuGet does not serve: a write-only stream
// that encodes the 32-bit IEEE float samples written to it (mono or stereo) into an MP3 file at the
// given bit rate, with Debian's libmp3lame0.
using System;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace NAudio.Lame
{
    /// <summary>
    /// Encodes each Write through libmp3lame: bytes are read as floats (a tail short of four bytes
    /// is dropped), split into samples by channel count, a mono buffer going in as both left and
    /// right, and the returned MP3 bytes go straight to the file, which is created only once LAME
    /// accepts the settings. Only Dispose flushes LAME's last bytes and closes the file.
    /// </summary>
    public class LameMP3FileWriter : Stream
    {
        private const string Lame = "libmp3lame.so.0";

        [DllImport(Lame)] private static extern IntPtr lame_init();
        [DllImport(Lame)] private static extern int lame_set_in_samplerate(IntPtr gfp, int sampleRate);
        [DllImport(Lame)] private static extern int lame_set_num_channels(IntPtr gfp, int channels);
        [DllImport(Lame)] private static extern int lame_set_brate(IntPtr gfp, int bitRate);
        [DllImport(Lame)] private static extern int lame_init_params(IntPtr gfp);
        [DllImport(Lame)] private static extern int lame_encode_buffer_ieee_float(IntPtr gfp, float[] left, float[] right, int samples, byte[] mp3, int mp3Size);
        [DllImport(Lame)] private static extern int lame_encode_buffer_interleaved_ieee_float(IntPtr gfp, float[] pcm, int samples, byte[] mp3, int mp3Size);
        [DllImport(Lame)] private static extern int lame_encode_flush(IntPtr gfp, byte[] mp3, int mp3Size);
        [DllImport(Lame)] private static extern int lame_close(IntPtr gfp);

        private readonly int _channels;
        private readonly FileStream _file;
        private IntPtr _lame;

        public LameMP3FileWriter(string outFileName, WaveFormat format, int bitRate)
        {
            _channels = format.Channels;
            _lame = lame_init();
            lame_set_in_samplerate(_lame, format.SampleRate);
            lame_set_num_channels(_lame, _channels);
            lame_set_brate(_lame, bitRate);
            if (lame_init_params(_lame) < 0)
            {
                lame_close(_lame);
                _lame = IntPtr.Zero;
                throw new ArgumentException("LAME cannot encode " + format);
            }
            _file = File.Create(outFileName);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            float[] pcm = new float[count / sizeof(float)];
            Buffer.BlockCopy(buffer, offset, pcm, 0, pcm.Length * sizeof(float));
            int samples = pcm.Length / _channels;
            byte[] mp3 = new byte[samples * 5 / 4 + 7200];

            int length = _channels == 1
                ? lame_encode_buffer_ieee_float(_lame, pcm, pcm, samples, mp3, mp3.Length)
                : lame_encode_buffer_interleaved_ieee_float(_lame, pcm, samples, mp3, mp3.Length);
            if (length < 0)
                throw new IOException("LAME encoding failed: " + length);

            _file.Write(mp3, 0, length);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _lame != IntPtr.Zero)
            {
                byte[] mp3 = new byte[7200];
                int length = lame_encode_flush(_lame, mp3, mp3.Length);
                lame_close(_lame);
                _lame = IntPtr.Zero;
                _file.Write(mp3, 0, Math.Max(length, 0));
                _file.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() => _file.Flush();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
