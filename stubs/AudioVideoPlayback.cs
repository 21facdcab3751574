// Stand-in for Managed DirectX's AudioVideoPlayback: Debian's ffmpeg decodes the file. No sound, and
// Play with no texture target shows nothing.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.DirectX.Direct3D;

namespace Microsoft.DirectX.AudioVideoPlayback
{
    public enum StateFlags { Stopped, Paused, Running }

    public delegate void TextureRenderEventHandler(object sender, TextureRenderEventArgs e);

    public class TextureRenderEventArgs : EventArgs
    {
        public Texture Texture { get; internal set; }
    }

    public class Video : IDisposable
    {
        private readonly string fileName;
        private readonly TimeSpan frameTime;
        private Device device;
        private Process decoder;
        private StateFlags state;

        public event TextureRenderEventHandler TextureReadyToRender;

        public Video(string fileName)
        {
            this.fileName = fileName;
            string[] rate = Start("ffprobe", "-v error -select_streams v:0 -show_entries stream=r_frame_rate -of csv=p=0")
                .StandardOutput.ReadToEnd().Split('/');
            frameTime = TimeSpan.FromSeconds(double.Parse(rate[1]) / double.Parse(rate[0]));
        }

        public StateFlags State
        {
            get { return state; }
        }

        public void RenderToTexture(Device device)
        {
            Stop();
            this.device = device;
            Play();
        }

        public void Play()
        {
            lock (this)
            {
                if (state == StateFlags.Stopped)
                {
                    decoder = Start("ffmpeg", "-v error -f image2pipe -c:v bmp -");
                    new Thread(Decode) { IsBackground = true }.Start(decoder);
                }
                state = StateFlags.Running;
                Monitor.PulseAll(this);
            }
        }

        public void Pause()
        {
            lock (this)
            {
                if (state == StateFlags.Stopped)
                    Play();
                state = StateFlags.Paused;
            }
        }

        public void Stop()
        {
            lock (this)
            {
                state = StateFlags.Stopped;
                try { decoder.Kill(); } catch { }
                decoder = null;
                Monitor.PulseAll(this);
            }
        }

        public void StopWhenReady()
        {
            Stop();
        }

        /// <summary>
        /// Dispose only stops the decoder here, whereas the real Video also releases its playback
        /// resources.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        private Process Start(string program, string arguments)
        {
            return Process.Start(new ProcessStartInfo(program, "-i \"" + fileName + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
        }

        // Hands on the decoder's bitmaps one by one at the video's pace.
        private void Decode(object started)
        {
            Process process = (Process)started;
            BinaryReader output = new BinaryReader(process.StandardOutput.BaseStream);
            DateTime due = DateTime.Now;
            for (byte[] header; (header = output.ReadBytes(6)).Length == 6; )
            {
                byte[] image = header.Concat(output.ReadBytes(BitConverter.ToInt32(header, 2) - 6)).ToArray();
                lock (this)
                {
                    while (decoder == process && (state == StateFlags.Paused || due > DateTime.Now))
                    {
                        if (state == StateFlags.Paused)
                        {
                            Monitor.Wait(this);
                            due = DateTime.Now;
                        }
                        else
                            Monitor.Wait(this, Math.Max(0, (int)(due - DateTime.Now).TotalMilliseconds));
                    }
                    if (decoder != process)
                        return;
                    due += frameTime;
                    TextureRenderEventHandler handler = TextureReadyToRender;
                    if (device != null && handler != null)
                        using (Bitmap frame = new Bitmap(new MemoryStream(image)))
                            handler(this, new TextureRenderEventArgs { Texture = new Texture { Image = frame } });
                }
            }
            lock (this)
                if (decoder == process)
                    Stop();
        }
    }
}
