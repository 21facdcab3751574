/*
 * Plays a video file by having DirectX AudioVideoPlayback decode each frame into a Direct3D
 * texture and drawing that texture over a window's client area. The Movie constructor checks the
 * file, creates the Video, hooks its texture event, then builds a device and a four-vertex quad
 * sized from the bounds. Play then starts or resumes playback, and each frame event clears, draws
 * and presents. Frame only pairs a Bitmap with an optional frame number.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.AudioVideoPlayback;


namespace AudioDX
{
    public class Movie
    {
        private Video m_video;
        private Microsoft.DirectX.Direct3D.Device m_device;
        private VertexBuffer m_vertices;

        /// <summary>
        /// Only stored and returned through CurentPosition; nothing in this class sets it from the
        /// video.
        /// </summary>
        private double currentPosition;
        public double CurentPosition
        {
            get
            {
                return currentPosition;
            }
            set
            {
                this.currentPosition = value;
            }
        }


        private IntPtr m_Handle;
        private Rectangle m_bounds;




        public Movie(IntPtr Handle, Rectangle Bounds, string Filename)
        {
            m_Handle = Handle;
            m_bounds = Bounds;
            try
            {
                // On a missing file the constructor returns with m_video null and no device, so
                // Play does nothing.
                if (System.IO.File.Exists(Filename) == false)
                {
                    MessageBox.Show("Movie file not found.", "AudioDX Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                this.m_video = new Video(Filename);
                // Frames reach the screen only through this event, so it is attached before Play
                // can call RenderToTexture.
                m_video.TextureReadyToRender += new TextureRenderEventHandler(m_video_TextureReadyToRender);
                // Initialize Direct3D
                InitGraphics();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "AudioDX Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Releases whatever InitGraphics managed to create before the failure.
                Disposed();
                m_video = null;
            }
        }

        public void Disposed()
        {
            try
            {
                if (m_vertices != null)
                    m_vertices.Dispose();
                if (m_device != null)
                    m_device.Dispose();
                // Steps run in order: buffer, device, video. The first exception skips the
                // remaining steps and is ignored.
                m_video.Dispose();
            }
            catch
            {

            }
        }

        public void InitGraphics()
        {
            PresentParameters presentParams = new PresentParameters();
            presentParams.Windowed = true;
            // Discard is enough because every frame clears and redraws the whole target.
            presentParams.SwapEffect = SwapEffect.Discard;
            // Initialize the Direct3D device.
            m_device = new Microsoft.DirectX.Direct3D.Device(0, DeviceType.Hardware, m_Handle, CreateFlags.SoftwareVertexProcessing, presentParams);
            // Create the vertices for the video
            m_vertices = CreateVertexBuffer(m_device);
        }

        private VertexBuffer CreateVertexBuffer(Microsoft.DirectX.Direct3D.Device device)
        {
            // Four pre-transformed vertices, whose positions are already screen pixels, so no view
            // or projection matrices are needed.
            VertexBuffer buffer = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 4, device, 0, CustomVertex.TransformedTextured.Format, Pool.Default);
            PopulateVertexBuffer(buffer);
            return buffer;
        }

        /// <summary>
        /// Populate the vertex buffers with the appropriate coordinates.
        /// </summary>
        /// <param name="vertices">Vertex buffer to populate.</param>
        private void PopulateVertexBuffer(VertexBuffer vertices)
        {
            // Locking 0 bytes at offset 0 locks the whole buffer. The corners are written in
            // triangle-strip order, so for bounds of 640x480 the quad spans (0,0) to (640,480)
            // with texture coordinates 0..1 stretching the frame over it. Only Width and Height
            // are used, so the quad always starts at the window origin.
            CustomVertex.TransformedTextured[] verts = (CustomVertex.TransformedTextured[])vertices.Lock(0, 0);
            int index = 0;
            // x, y, tu, tv
            // 0,   0,  0,  0
            verts[index++] = new CustomVertex.TransformedTextured(0, 0, 0.0f, 1.0f,  0, 0);
            // width,   0,  1,  0
            verts[index++] = new CustomVertex.TransformedTextured(m_bounds.Width, 0, 0.0f, 1.0f,  1.0f, 0);
            // 0, height,   0,  1
            verts[index++] = new CustomVertex.TransformedTextured(0, m_bounds.Height, 0.0f, 1.0f,  0, 1.0f);
            // width, height,   1,  1
            verts[index++] = new CustomVertex.TransformedTextured(m_bounds.Width, m_bounds.Height, 0.0f, 1.0f,  1.0f, 1.0f);

            vertices.Unlock();
        }




        /// <summary>
        /// Called on when texture is ready to render.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Texture event arguments.</param>
        private void m_video_TextureReadyToRender(object sender, TextureRenderEventArgs e)
        {
            try
            {
                // Clears to the system control color so areas outside the quad match the form.
                m_device.Clear(ClearFlags.Target, SystemColors.Control, 1.0f, 0);
                m_device.BeginScene();
                // Set our texture as the texture to draw
                m_device.SetTexture(0, e.Texture);
                m_device.VertexFormat = CustomVertex.TransformedTextured.Format;
                m_device.SetStreamSource(0, m_vertices, 0);
                // Draw the video
                m_device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                m_device.EndScene();
                m_device.Present();
            }
            catch
            {

            }
        }

        public void Play()
        {
            if (m_video != null)
            {
                // A paused video resumes. In any other state RenderToTexture starts decoding into
                // textures for m_device, which raises TextureReadyToRender.
                if (m_video.State == StateFlags.Paused)
                    m_video.Play();
                else
                    m_video.RenderToTexture(m_device);
            }
        }

        public void PlayExtern()
        {
         
                m_video.Play();
        }

        public void Pause()
        {

                m_video.Pause();       
           
        }
        public void Stop()
        {
           
                m_video.Stop();
            
        }

        /// <summary>
        /// Disposes the video, so this Movie cannot be played again afterwards.
        /// </summary>
        public void StopExtern()
        {
            m_video.Stop();
            m_video.Dispose();
           
            
        }

        public void StopWhenReady()
        {
            m_video.StopWhenReady();
        }

        /// <summary>
        /// Property for retrieving the Video 
        /// object.
        /// </summary>
        public Video Video
        {
            get { return m_video; }
        }
      
    }

    /// <summary>
    /// Holds a Bitmap, exposed through bitmap. frameno is stored but never exposed, and stays 0
    /// when the single-argument constructor is used.
    /// </summary>
    public class Frame
    {
        private int frameno;
        private Bitmap bmp;
        public Bitmap bitmap
        {
            get { return bmp; }
        }
        public Frame(int FrameNo, Bitmap bitmap)
        {
            frameno = FrameNo;
            bmp = bitmap;
        }
        public Frame(Bitmap bitmap)
        {
            bmp = bitmap;
        }
    }
}
