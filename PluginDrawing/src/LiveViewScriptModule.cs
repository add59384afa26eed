/*
 * Exposes the live view's rotation, zoom factor, drawing origin, flips and size to scripts as
 * ScriptApiFunction getters. BaseLiveViewScriptModule gives every getter a virtual default and
 * leaves the script and lifecycle hooks as no-ops. LiveViewScriptModule overrides each getter to
 * read the matching property of PluginDrawing.UnsafeContext and adds ScriptApiDesc text. Both
 * classes expose the same function names, so a script calls them the same way whichever one backs
 * it.
 */
using System.Windows.Forms;
using PluginInterface;
using NLua;

namespace PluginDrawing
{
    /// <summary>
    /// Fallback values returned when no live view is bound: no rotation, zoom 1, origin 0, no
    /// flips, and a size of 1024 by 1024. Scripts keep working even without a live view.
    /// </summary>
    class BaseLiveViewScriptModule : BaseScriptModule
    {
        /// <summary>
        /// The script text is returned unchanged, so this module does no rewriting before a script
        /// runs.
        /// </summary>
        public override string UpdateScript(string script)
        {
            return script;
        }

        /// <summary>
        /// OnLoad and OnClose are empty because the module holds no state to set up or release.
        /// </summary>
        public override void OnLoad()
        {
        }

        public override void OnClose()
        {
        }

        [ScriptApiFunction]
        public virtual float LiveViewAngle()
        {
            return 0;
        }

        [ScriptApiFunction]
        public virtual float LiveViewZoomFactor()
        {
            // A zoom of 1 rather than 0 means that multiplying coordinates by the factor leaves
            // them unchanged.
            return 1;
        }

        [ScriptApiFunction]
        public virtual float LiveViewOriginX()
        {
            return 0;
        }

        [ScriptApiFunction]
        public virtual float LiveViewOriginY()
        {
            return 0;
        }

        [ScriptApiFunction]
        public virtual bool LiveViewHFlip()
        {
            return false;
        }

        [ScriptApiFunction]
        public virtual bool LiveViewVFlip()
        {
            return false;
        }
 
        [ScriptApiFunction]
        public virtual int LiveViewWidth()
        {
            // The default width and height are nonzero, so a script that divides by the view size
            // does not divide by zero.
            return 1024;
        }

        [ScriptApiFunction]
        public virtual int LiveViewHeight()
        {
            return 1024;
        }
    }

    /// <summary>
    /// Reads each value straight from PluginDrawing.UnsafeContext at call time. Nothing is cached,
    /// so every call reflects the view's state at that moment.
    /// </summary>
    class LiveViewScriptModule : BaseLiveViewScriptModule
    {
        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the rotation of the live view.")]
        public override float LiveViewAngle()
        {
            // The override replaces the base value completely and never falls back to the default
            // of 0.
            return PluginDrawing.UnsafeContext.LiveViewAngle;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the zoom factor of the live view.")]
        public override float LiveViewZoomFactor()
        {
            return PluginDrawing.UnsafeContext.LiveViewZoomfactor;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the vertical drawing origin of the live view.")]
        public override float LiveViewOriginX()
        {
            // Returns the X component, whatever the description text says.
            return PluginDrawing.UnsafeContext.LiveViewOrigin.X;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the horitontal drawing origin of the live view.")]
        public override float LiveViewOriginY()
        {
            // Returns the Y component.
            return PluginDrawing.UnsafeContext.LiveViewOrigin.Y;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the horitontal flip of the live view.")]
        public override bool LiveViewHFlip()
        {
            return PluginDrawing.UnsafeContext.LiveViewHFlip;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the vertical flip of the live view.")]
        public override bool LiveViewVFlip()
        {
            return PluginDrawing.UnsafeContext.LiveViewVFlip;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the width of the live view.")]
        public override int LiveViewWidth()
        {
            // Width and height come from separate reads of LiveViewSize, so if the view is resized
            // between two calls, a script can get a width and a height from different sizes.
            return PluginDrawing.UnsafeContext.LiveViewSize.Width;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the height of the live view.")]
        public override int LiveViewHeight()
        {
            return PluginDrawing.UnsafeContext.LiveViewSize.Height;
        }
    }   
}
