using NLua;

namespace PluginDrawing
{
    /// <summary>
    /// Default implementations of the GUI script API. Create calls return handle 0, and every other
    /// call does nothing or returns a default value.
    /// </summary>
    class BaseGuiScriptModule : BaseScriptModule
    {
        // this function is used to update scripts strings before they are used
        public override string UpdateScript(string script)
        {
            // add enums to lua code :D
            string modifyScript=string.Empty;
            modifyScript += "WINDOW_RESIZABLE=2\n";
            modifyScript += "WINDOW_TOOL=4\n";
            modifyScript += "WINDOW_MAXIMIZE=8\n";
            modifyScript += "WINDOW_MINIMIZE=16\n";
            // 26 is the sum 2 + 8 + 16: resizable, maximize and minimize, without the tool flag.
            modifyScript += "WINDOW_DEFAULT=26\n";
            // The prelude comes before the script so the constants exist at top level, and a
            // script may reassign them.
            modifyScript += script;
            script = modifyScript;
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
        public virtual int CreateWindow(string text, int x, int y, int width, int height, int group, int style)
        {
            // Every create call returns 0 as its handle, so all controls share one handle here.
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int CreateButton(string text, int x, int y, int width, int height, int group, int style)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int CreateLabel(string text, int x, int y, int width, int height, int group)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int CreateTextField(string text, int x, int y, int width, int height, int group)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int CreateSlider(int x, int y, int width, int height, int group)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetSliderValue(int gadget, int value)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetSliderRange(int gadget, int minimum, int maximum)
        {

        }
        
        // Script API Function
        [ScriptApiFunction]
        public virtual int SliderValue(int gadget)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int CreateNumericUpDown(int x, int y, int width, int height, int group)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetNumericUpDownValue(int gadget, int value)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetNumericUpDownRange(int gadget, int minimum, int maximum)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int NumericUpDownValue(int gadget)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void AddClickEvent(int control, LuaFunction f)
        {
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void AddValueChanged(int control, LuaFunction f)
        {
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void FreeGadget(int gadget)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetGadgetShape(int gadget, int x, int y, int width, int height)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void SetGadgetText(int gadget, string text)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual string GadgetText(int gadget)
        {
            return string.Empty;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void ActivateGadget(int gadget)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void HideGadget(int gadget)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void ShowGadget(int gadget)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void EnableGadget(int gadget)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual void DisableGadget(int gadget)
        {

        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int GadgetX(int gadget)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int GadgetY(int gadget)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int GadgetWidth(int gadget)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual int GadgetHeight(int gadget)
        {
            return 0;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual bool GadgetEnabled(int gadget)
        {
            return false;
        }

        // Script API Function
        [ScriptApiFunction]
        public virtual bool GadgetVisible(int gadget)
        {
            return false;
        }
    }
}
