/*
 * Queues still-image capture requests from scripts and serves them on a worker thread, and answers
 * script queries about the active capture device. DeviceSaveImage and DeviceSaveImageRoi add a
 * SnapEvent to a concurrent queue and set a wait handle. The worker is started by OnLoad and
 * stopped by OnClose. When it wakes, it drains the queue, and for each request it runs a save-file
 * dialog, a snapshot, a transform and an optional crop on the main form's thread. Script calls
 * therefore return at once, before any dialog shows.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;

using System.Windows.Forms;
using System.Drawing;

using Util;
using BRARERIX.Image;

namespace PluginDrawing
{
    class DeviceScriptModule : BaseDeviceScriptModule
    {
        /// <summary>
        /// Requests waiting for the worker; filled from script calls and drained only by
        /// SaveImageThreadFunc.
        /// </summary>
        ConcurrentQueue<SnapEvent> _snapQueue = new ConcurrentQueue<SnapEvent>();
        Thread _saveImageThread;
        CancellationTokenSource _saveImageCancel;
        /// <summary>
        /// Loop condition of the worker; volatile so the worker sees the value written by the
        /// starting thread.
        /// </summary>
        volatile bool _saveImageThreadRunning;

        /// <summary>
        /// Set by each enqueue so the worker wakes. The worker resets it before draining, so a
        /// request enqueued while it drains sets it again and is picked up on the next pass.
        /// </summary>
        ManualResetEventSlim _saveImageWaitHandle = new ManualResetEventSlim();

        // load called
        public override void OnLoad()
        {
            StartSaveImageThread();
        }

        // close called
        public override void OnClose()
        {
            StopSaveImageThread();
        }

        // start image saving thread
        protected void StartSaveImageThread()
        {
            // Clears any signal left from an earlier run, so a new worker does not wake on a stale
            // signal.
            _saveImageWaitHandle.Reset();
            // A fresh token on each start, since a cancelled source cannot be reset.
            _saveImageCancel = new CancellationTokenSource();
            _saveImageThread = new Thread(SaveImageThreadFunc);
            _saveImageThread.Name = "saveImageThread";
            // Set before Start, so the worker never meets its loop test while this is still false.
            _saveImageThreadRunning = true;
            _saveImageThread.Start();
        }

        // stop image saving thread
        protected void StopSaveImageThread()
        {
            // Stopping when no worker is running, or stopping twice, does nothing.
            if (_saveImageThread == null)
                return;

            // Cancelling makes the worker's Wait throw OperationCanceledException, which ends its
            // loop; Join then blocks until the worker has returned.
            _saveImageCancel.Cancel();
            _saveImageThread.Join();
            _saveImageThread = null;
            _saveImageThreadRunning = false;
        }

        // thread function that saves captured images
        protected void SaveImageThreadFunc()
        {
            try
            {
                while (_saveImageThreadRunning)
                {
                    MethodInvoker ui = null;
                    SnapEvent snapEvent;

                    // Blocks until a request arrives or the stop token is cancelled.
                    _saveImageWaitHandle.Wait(_saveImageCancel.Token);
                    _saveImageWaitHandle.Reset();

                    snapEvent = null;
                    // One wake-up drains every queued request, so three quick calls give three
                    // dialogs in turn.
                    while (_snapQueue.TryDequeue(out snapEvent))
                    {
                        // Dialog and save run on the main form's thread through Invoke, which
                        // blocks the worker until each request is done. The delegate is built once
                        // per wake-up and reused. It reads the captured snapEvent variable, which
                        // TryDequeue updates before each call, so each call sees its own request.
                        UnsafeContext.MainForm.Invoke(ui = ui ?? (MethodInvoker)delegate
                        {
                            var fn = string.Empty;
                            
                            var dlgResult = UnsafeContext.ShowSaveImageDialog(ref fn);
                            if (dlgResult == DialogResult.OK)
                            {
                                try
                                {
                                    // The snapshot is rotated and flipped like the live view
                                    // before any crop, so the ROI is given in coordinates of the
                                    // transformed image.
                                    using (var b = UnsafeContext.Device.SnapImage())
                                    using (var img = ImageUtil.TransformBitmap(b, UnsafeContext.LiveViewAngle, !UnsafeContext.LiveViewVFlip, UnsafeContext.LiveViewHFlip))
                                    {
                                        if (snapEvent.UseROI)
                                        {
                                            using (var roi = ImageUtil.CropImage(img, snapEvent.ROI))
                                            {
                                                UnsafeContext.SaveImage(roi, fn);
                                            }
                                        }
                                        else
                                        {
                                            UnsafeContext.SaveImage(img, fn);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed snap or save is shown, and the worker goes on to
                                    // the next request.
                                    MessageBox.Show(ex.Message);
                                }
                            }
                        });
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch
            {
                // temporarily fail silently
            }
        }

        /// <summary>
        /// One capture request: whether to crop, and the crop rectangle in pixels.
        /// </summary>
        class SnapEvent
        {
            public volatile bool UseROI;
            public Rectangle ROI;
        }

        // Script API
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "This method shows a Save File Dialog and captures a still image from a live video stream. The Region of interest is considered.")]
        public override void DeviceSaveImageRoi(int rx, int ry, int rw, int rh)
        {
            // Returns at once; the dialog and capture happen later, on the worker's next pass.
            _snapQueue.Enqueue(new SnapEvent
            {
                 UseROI = true,
                 ROI = new Rectangle() { X = rx, Y= ry, Width = rw, Height = rh }
            });
            _saveImageWaitHandle.Set();
        }

        // Script API Function
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "This method shows a Save File Dialog and captures a still image from a live video stream.")]
        public override void DeviceSaveImage()
        {
            _snapQueue.Enqueue(new SnapEvent
            {
                UseROI = false
            });
            _saveImageWaitHandle.Set();
        }

        // Script API function
        [ScriptApiDesc(Text = "Returns the name of the currently active video capture device.")]
        [ScriptApiFunction]
        public override string DeviceName()
        {
            // With no device or an invalid one, the script gets an empty name instead of an
            // exception; the other device queries return an empty string or 0 in the same way.
            if (UnsafeContext.Device != null && UnsafeContext.Device.DeviceValid)
                return UnsafeContext.Device.Name;
            else
                return string.Empty;
        }

        // Script API function
        [ScriptApiDesc(Text = "Returns the currently selected video format.")]
        [ScriptApiFunction]
        public override string DeviceVideoFormat()
        {
            if (UnsafeContext.Device != null && UnsafeContext.Device.DeviceValid)
                return UnsafeContext.Device.VideoFormat;
            else
                return string.Empty;
        }

        // Script API function
        [ScriptApiDesc(Text = "Returns the width of the currently selected video format.")]
        [ScriptApiFunction]
        public override int DeviceWidth()
        {
            if (UnsafeContext.Device != null && UnsafeContext.Device.DeviceValid)
                return UnsafeContext.Device.VideoFormatCurrent.Width;
            else
                return 0;
        }

        // Script API function
        [ScriptApiDesc(Text = "Returns the height of the currently selected video format.")]
        [ScriptApiFunction]
        public override int DeviceHeight()
        {
            if (UnsafeContext.Device != null && UnsafeContext.Device.DeviceValid)
                return UnsafeContext.Device.VideoFormatCurrent.Height;
            else
                return 0;
        }
    }
}
