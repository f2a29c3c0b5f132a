// Stand-in for the Camera_NET webcam library (a device): one stand-in camera, named by a real
// item moniker, whose frames are drawn at the chosen resolution.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using DirectShowLib;

namespace Camera_NET
{
    public class Resolution : IComparable<Resolution>
    {
        public Resolution(int iWidth, int iHeight)
        {
            Width = iWidth;
            Height = iHeight;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public int CompareTo(Resolution other)
        {
            if (other == null)
            {
                return 1;
            }
            return Width != other.Width ? Width.CompareTo(other.Width) : Height.CompareTo(other.Height);
        }
    }

    public class ResolutionList : List<Resolution>
    {
    }

    public static class Camera
    {
        public const string STAND_IN_CAMERA_NAME = "Webcam (stand-in)";

        [DllImport("ole32.dll")]
        private static extern int CreateItemMoniker([MarshalAs(UnmanagedType.LPWStr)] string sDelim, [MarshalAs(UnmanagedType.LPWStr)] string sItem, out IMoniker moniker);

        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(int iReserved, out IBindCtx bindCtx);

        internal static IMoniker CreateMoniker()
        {
            IMoniker moniker;
            Marshal.ThrowExceptionForHR(CreateItemMoniker("!", STAND_IN_CAMERA_NAME, out moniker));
            return moniker;
        }

        internal static bool IsStandInCamera(IMoniker moniker)
        {
            IBindCtx bindCtx;
            string sName;
            Marshal.ThrowExceptionForHR(CreateBindCtx(0, out bindCtx));
            moniker.GetDisplayName(bindCtx, null, out sName);
            return sName == "!" + STAND_IN_CAMERA_NAME;
        }

        /// <summary>The resolutions of the camera the moniker names; null for an unknown camera.</summary>
        public static ResolutionList GetResolutionList(IMoniker moniker)
        {
            if (!IsStandInCamera(moniker))
            {
                return null;
            }
            return new ResolutionList { new Resolution(640, 480), new Resolution(1280, 720), new Resolution(1920, 1080) };
        }
    }

    public class CameraChoice
    {
        public List<DsDevice> Devices { get; } = new List<DsDevice>();

        public void UpdateDeviceList()
        {
            Devices.Clear();
            Devices.Add(new DsDevice(Camera.STAND_IN_CAMERA_NAME, Camera.CreateMoniker()));
        }
    }

    /// <summary>Shows the camera's frames, drawn a few times a second, and snapshots the current one.</summary>
    public class CameraControl : UserControl
    {
        private readonly Timer m_FrameTimer = new Timer { Interval = 200 };
        private Bitmap m_Frame;

        public CameraControl()
        {
            m_FrameTimer.Tick += (s, e) => DrawFrame();
            DoubleBuffered = true;
        }

        public bool CameraCreated { get; private set; }
        public IMoniker Moniker { get; private set; }
        public Resolution Resolution { get; private set; }
        public bool MixerEnabled { get; set; }

        /// <summary>Opens the camera at resolution, or at its first one when null.</summary>
        public void SetCamera(IMoniker moniker, Resolution resolution)
        {
            ResolutionList resolutions = Camera.GetResolutionList(moniker);
            if (resolutions == null)
            {
                throw new ArgumentException("Camera sconosciuta");
            }
            CloseCamera();
            Moniker = moniker;
            Resolution = resolution ?? resolutions[0];
            CameraCreated = true;
            DrawFrame();
            m_FrameTimer.Start();
        }

        public void CloseCamera()
        {
            m_FrameTimer.Stop();
            CameraCreated = false;
            m_Frame?.Dispose();
            m_Frame = null;
            Invalidate();
        }

        public Bitmap SnapshotOutputImage()
        {
            return m_Frame == null ? null : new Bitmap(m_Frame);
        }

        /// <summary>
        /// Frames here are drawn, not captured from a device as in Camera_NET: a background shaded
        /// by the current second with the time written on it. MixerEnabled is stored but has no
        /// effect in this stub.
        /// </summary>
        private void DrawFrame()
        {
            var frame = new Bitmap(Resolution.Width, Resolution.Height);
            using (Graphics g = Graphics.FromImage(frame))
            using (var font = new Font(FontFamily.GenericSansSerif, Resolution.Height / 10f))
            {
                int iShade = DateTime.Now.Second * 4;
                g.Clear(Color.FromArgb(40, iShade, 255 - iShade));
                g.DrawString(DateTime.Now.ToString("HH:mm:ss.f"), font, Brushes.White, 10, 10);
            }
            m_Frame?.Dispose();
            m_Frame = frame;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_Frame != null)
            {
                e.Graphics.DrawImage(m_Frame, ClientRectangle);
            }
        }
    }
}
