/*
 * Serves a single image file as a device that keeps delivering frames. The constructor loads the
 * bitmap into an ImageDescriptor between the context's OnDevicePrepare and OnDevicePrepared calls.
 * It then starts a one-shot timer that hands that same descriptor to OnImageReady every 100 ms and
 * re-arms itself after each delivery. Dispose and the timer callback share lockObj, so once
 * Dispose has set _disposed and released the descriptor, no further frame is delivered. StartLive
 * and StopLive only forward notifications to the context, and frames keep coming either way.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;
using BRARERIX.Image;
using BRARERIX.Imaging;  

namespace ImageSource
{
    /// <summary>
    /// This class represents a image device source based on bitmap file.
    /// </summary>
    public class BitmapImageSource : ImageSource, IDisposable
    {
        /// <summary>
        /// P/Invoke entry points in NativeFilterImpl.dll, declared with the cdecl calling
        /// convention.
        /// </summary>
        private class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern uint GetCPUFeatures();

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void sharpness_denoise_apply(img_descriptor dst, img_descriptor src, int sharpness, int denoise, int cpu_features);
        }
        private ImageSourceEventContext _eventContext;
        private ImageDescriptor _img;
        private string _filename = string.Empty;
        public int Sharpness { get; set; }
        public int Denoise { get; set; }
        private System.Threading.Timer timer;
        private object lockObj = new object();
        /// <summary>
        /// Filled once in the constructor from GetCPUFeatures.
        /// </summary>
        private uint _cpuFeature;
        /// <summary>
        /// Declared volatile and written under lockObj; the timer callback reads it while holding
        /// the same lock.
        /// </summary>
        private volatile bool _disposed = false;

        /// <exception cref="System.ArgumentNullException"/>
        public BitmapImageSource(string name, ImageSourceEventContext eventContext)
        {
            if (eventContext == null)
            {
                throw new System.ArgumentNullException("eventContext");
            }
            _eventContext = eventContext;
            // The native library is called before OnDevicePrepare, so if that call fails,
            // construction fails before the context is notified.
            _cpuFeature = NativeMethods.GetCPUFeatures();
            _filename = name;
            _eventContext.OnDevicePrepare();
            // If the file cannot be read as a bitmap, this throws after OnDevicePrepare but before
            // OnDevicePrepared.
            Bitmap bmp = new Bitmap(name);
            _img = new ImageDescriptor(bmp);
            _eventContext.OnDevicePrepared();
            // The timer is created disarmed, so this.timer is already assigned when the callback
            // first runs and calls Change on it.
            this.timer = new System.Threading.Timer((s) =>
            {
                lock (lockObj)
                {
                    if (!_disposed)
                    {
                        _eventContext.OnImageReady(new ImageReadyEventArgs(_img));
                        // Re-arms the timer as one-shot rather than periodic, so callbacks never
                        // overlap and each frame comes 100 ms after the previous delivery returns.
                        this.timer.Change(100, System.Threading.Timeout.Infinite);
                    }
                }
            });
            // The first frame is delivered 100 ms after construction.
            this.timer.Change(100, System.Threading.Timeout.Infinite);
        }

        public IEnumerable<Property> Properties
        {
            get
            {
                return new List<Property>();
            }
        }

        public bool DeviceValid
        {
            get
            {
                // Becomes false once Dispose has released the image.
                return _img != null;
            }
        }

        public bool LiveVideoRunning
        {
            get
            {
                return true;
            }
        }

        public void StartLive()
        {
            _eventContext.OnLiveStart();
        }

        public void StopLive()
        {
            _eventContext.OnLiveStop();
        }

        public string SerialNumber
        {
            get
            {
                return string.Empty;
            }
        }

        public override string ToString()
        {
            return _filename;
        }

        public Size Size
        {
            get
            {
                return _img.Size;
            }
        }

        public void Dispose()
        {
            // Uses the same lock as the timer callback, so a delivery already in progress finishes
            // before the image is disposed.
            lock (lockObj)
            {
                _disposed = true;
                // A second Dispose finds _img null and does nothing more.
                if (_img != null)
                {
                    _img.Dispose();
                    _img = null;
                    timer.Dispose();
                }
            }
        }
    }

    class SharpnessProperty
    {
    }

}
