using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BRARERIX.Image;
using Rendering;

namespace PluginDrawing
{
    /// <summary>
    /// One group of script API functions, registered into each script's Lua state.
    /// </summary>
    interface IScriptModule
    {
        /// <summary>
        /// Lua name to method, for every method marked with ScriptApiFunctionAttribute.
        /// </summary>
        Dictionary<string, MethodInfo> Functions { get; }
        string UpdateScript(string script);
        void OnLoad();
        void OnClose();
        void BeginRender();
        void EndRender();
        void UpdateImageData(ImageData data);
        void UpdateContext(PluginInterface.IPluginContext context, IRenderer renderer);
    }

    /// <summary>
    /// Default module: no script rewriting, and the renderer and context of the current frame.
    /// </summary>
    class BaseScriptModule : IScriptModule
    {
        /// <summary>
        /// Mouse state written by the plugin's live view handlers; _MouseDown is a bit mask.
        /// </summary>
        public static int _MouseX;
        public static int _MouseY;
        public static int _MouseDown;

        bool _inRender;

        public Dictionary<string, MethodInfo> Functions
        {
            get
            {
                // The most derived override of each marked method is registered.
                return GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => m.IsDefined(typeof(ScriptApiFunctionAttribute), true))
                    .ToDictionary(m => m.Name);
            }
        }

        protected IRenderer Renderer { get; private set; }
        protected PluginInterface.IPluginContext Context { get; private set; }
        protected static PluginInterface.IPluginContext UnsafeContext { get { return PluginDrawing.UnsafeContext; } }
        protected bool IsGDI { get { return Renderer is PluginInterface.GDIRenderer; } }

        public virtual string UpdateScript(string script)
        {
            return script;
        }

        public virtual void OnLoad()
        {
        }

        public virtual void OnClose()
        {
        }

        public virtual void BeginRender()
        {
            _inRender = true;
        }

        public virtual void EndRender()
        {
            _inRender = false;
        }

        public virtual void UpdateImageData(ImageData data)
        {
        }

        public virtual void UpdateContext(PluginInterface.IPluginContext context, IRenderer renderer)
        {
            Context = context;
            Renderer = renderer;
        }

        /// <summary>
        /// Drawing functions work only inside a render pass (OnRender); elsewhere they raise a
        /// script error that says so.
        /// </summary>
        protected void DebugRender()
        {
            if (!_inRender)
                throw new InvalidOperationException("Graphics functions can only be called in OnRender.");
        }
    }

    /// <summary>
    /// Default implementations of the device script API, used when a script is checked without a
    /// device: nothing is saved and the device reads as absent.
    /// </summary>
    class BaseDeviceScriptModule : BaseScriptModule
    {
        [ScriptApiFunction]
        public virtual void DeviceSaveImageRoi(int rx, int ry, int rw, int rh)
        {
        }

        [ScriptApiFunction]
        public virtual void DeviceSaveImage()
        {
        }

        [ScriptApiFunction]
        public virtual string DeviceName()
        {
            return string.Empty;
        }

        [ScriptApiFunction]
        public virtual string DeviceVideoFormat()
        {
            return string.Empty;
        }

        [ScriptApiFunction]
        public virtual int DeviceWidth()
        {
            return 0;
        }

        [ScriptApiFunction]
        public virtual int DeviceHeight()
        {
            return 0;
        }
    }
}
