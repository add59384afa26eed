using System;

namespace PluginDrawing
{
    /// <summary>
    /// Default implementations of the graphics script API. Draw calls do nothing, and queries
    /// return fixed placeholder values so scripts run without a renderer.
    /// </summary>
    class BaseGraphicsScriptModule : BaseScriptModule
    {
        Random rand = new Random();

        /// <summary>
        /// Graphics scripts receive no injected prelude and run unchanged.
        /// </summary>
        public override string UpdateScript(string script)
        {
            return script;
        }

        // load called
        public override void OnLoad()
        {
        }

        // close called
        public override void OnClose()
        {
        }

        // API functions

        // Script API Function
        [ScriptApiFunction]
        public virtual string GetExternalValueString(string name)
        {
            // Fallback values for external lookups. Subclasses replace them with real lookups.
            return string.Empty;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual float GetExternalValueNumber(string name)
        {
            // A fixed placeholder, not a value read from anywhere.
            return 150;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual bool GetExternalValueBoolean(string name)
        {
            return true;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetOverlayEnabled(bool enabled)
        {
            
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual bool MouseDown(int button)
        {
            // No mouse state exists here, so every button reads as up.
            return false;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void DrawCircle(float x, float y, float w, float h)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void DrawRectangle(float x, float y, float w, float h)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void DrawFilledRectangle(float x, float y, float w, float h)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void DrawLine(float x0, float y0, float x1, float y1)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void DrawFilledCircle(float x0, float y0, float w, float h)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetColor(int r, int g, int b)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetAlpha(float alpha)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetScale(float sx, float sy)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetRotation(float angle)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int GraphicsWidth()
        {
            // Reports a fixed 1024 x 1024 surface in place of a live view size.
            DebugRender();
            return 1024;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int GraphicsHeight()
        {
            DebugRender();
            return 1024;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetLineWidth(float width)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetFont(string name, float size)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void DrawText(string txt, float x, float y)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int DataWidth()
        {
            // A fixed 256 x 256 data size stands in for a device video format.
            return 256;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int DataHeight()
        {
            return 256;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual float TextWidth(string text)
        {
            // A fixed 10-unit text extent, independent of the text, so layout code still runs.
            return 10;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual float TextHeight(string text)
        {
            return 10;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void EnabledRelativeCoordinates()
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void DisableRelativeCoordinates()
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual float AbsoluteToRelativeX(float value)
        {
            // Every coordinate conversion here returns 0, whatever the input.
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual float AbsoluteToRelativeY(float value)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual float MouseX()
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual float MouseY()
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual float RelativeFromAbsoluteX(float value)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual float RelativeFromAbsoluteY(float value)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int ReadPixel(int x, int y, int component)
        {
            // Returns random values from 0 to 254, since the upper bound of Random.Next is
            // exclusive. Repeated reads of the same pixel differ.
            return rand.Next(0, 255);
        }
    }
}
