using System;
using System.Threading;

namespace ScrollZoomWindow
{
    /// <summary>
    /// One background thread that raises OnRender once for each wake; Update calls that arrive
    /// while a render runs are coalesced into one more render. Stop raises OnClose on the thread
    /// and waits for it to end.
    /// </summary>
    internal class RenderThread
    {
        public event EventHandler OnRender;
        public event EventHandler OnClose;

        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private volatile bool _stop;
        private Thread _thread;

        public void Start()
        {
            _stop = false;
            _thread = new Thread(Run) { IsBackground = true, Name = "RenderThread" };
            _thread.Start();
        }

        public void Update()
        {
            _wake.Set();
        }

        public void Stop()
        {
            if (_thread == null)
            {
                return;
            }
            _stop = true;
            _wake.Set();
            if (_thread != Thread.CurrentThread)
            {
                _thread.Join();
            }
            _thread = null;
        }

        private void Run()
        {
            while (true)
            {
                _wake.WaitOne();
                // An exception in a handler would end the process from this thread: log it.
                try
                {
                    if (_stop)
                    {
                        OnClose?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                    OnRender?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Util.Log.WriteException(ex);
                    if (_stop)
                    {
                        return;
                    }
                }
            }
        }
    }
}
