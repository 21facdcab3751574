// Stand-in for Managed DirectX's Direct3D (a renderer, not rebuilt): draws into a bitmap shown as the
// window's BackgroundImage.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware }
    public enum CreateFlags { SoftwareVertexProcessing }
    public enum SwapEffect { Discard }
    public enum Pool { Default }
    public enum Usage { }
    public enum ClearFlags { Target }
    public enum PrimitiveType { TriangleStrip }
    public enum VertexFormats { TransformedTextured }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
    }

    public class CustomVertex
    {
        public struct TransformedTextured
        {
            public const VertexFormats Format = VertexFormats.TransformedTextured;
            public float X, Y;

            public TransformedTextured(float x, float y, float z, float rhw, float tu, float tv)
            {
                X = x;
                Y = y;
            }
        }
    }

    public class Texture
    {
        internal Bitmap Image;
    }

    public class VertexBuffer
    {
        internal Array Vertices;

        public VertexBuffer(Type vertexType, int count, Device device, Usage usage, VertexFormats format, Pool pool)
        {
            Vertices = Array.CreateInstance(vertexType, count);
        }

        public Array Lock(int offset, int flags)
        {
            return Vertices;
        }

        public void Unlock() { }

        public void Dispose() { }
    }

    public class Device
    {
        private readonly Control window;
        private Bitmap target;
        private Texture texture;
        private VertexBuffer stream;

        public VertexFormats VertexFormat { get; set; }

        public Device(int adapter, DeviceType type, IntPtr window, CreateFlags flags, PresentParameters parameters)
        {
            this.window = Control.FromHandle(window) ?? throw new ArgumentException("Not a window.");
        }

        /// <summary>
        /// Direct3D's Clear fills the existing render target, but this stub makes a new bitmap of
        /// the window's client size on each call, so each Present hands over its own bitmap.
        /// </summary>
        public void Clear(ClearFlags flags, Color color, float z, int stencil)
        {
            target = new Bitmap(window.ClientSize.Width, window.ClientSize.Height);
            using (Graphics graphics = Graphics.FromImage(target))
                graphics.Clear(color);
        }

        public void BeginScene() { }

        public void EndScene() { }

        public void SetTexture(int stage, Texture texture)
        {
            this.texture = texture;
        }

        public void SetStreamSource(int number, VertexBuffer stream, int offset)
        {
            this.stream = stream;
        }

        // Stretches the texture over the vertices' rectangle.
        public void DrawPrimitives(PrimitiveType type, int start, int count)
        {
            // Unlike Direct3D, this ignores type, start, count and texture coordinates; only the
            // extremes of all the buffer's vertices count.
            var corners = stream.Vertices.Cast<CustomVertex.TransformedTextured>();
            using (Graphics graphics = Graphics.FromImage(target))
                graphics.DrawImage(texture.Image, RectangleF.FromLTRB(corners.Min(v => v.X), corners.Min(v => v.Y),
                    corners.Max(v => v.X), corners.Max(v => v.Y)));
        }

        public void Present()
        {
            Bitmap shown = target;
            window.BeginInvoke((MethodInvoker)delegate
            {
                Image old = window.BackgroundImage;
                window.BackgroundImage = shown;
                if (old != null)
                    old.Dispose();
            });
        }

        public void Dispose() { }
    }
}
