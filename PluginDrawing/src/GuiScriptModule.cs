/*
 * Exposes a Windows Forms gadget API to Lua scripts: each Create call builds a gadget wrapper,
 * stores it in _controls under its hash code and returns that integer as the script's handle, and
 * every later call looks the handle up again through GetControl. Most calls that change a gadget
 * are posted to the control's UI thread with BeginInvoke, and are dropped when the handle is
 * unknown or the control is not yet created. Getters read the gadget directly on the calling
 * thread. Click and value-changed handlers pass the script's Lua function to
 * LuaScriptManager.AddEvent, and OnClose frees every registered gadget.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PluginInterface;
using NLua;

namespace PluginDrawing
{
    class GuiScriptModule : BaseGuiScriptModule
    {
        /// <summary>
        /// Maps each handle given to scripts to its gadget object; entries are added only by
        /// AddControl and removed by FreeGadget and FreeControls.
        /// </summary>
        Hashtable _controls = new Hashtable();

        /// <summary>
        /// Frees all gadgets and empties the handle table when the module closes.
        /// </summary>
        public override void OnClose()
        {
            FreeControls();
        }
        
        public GuiScriptModule()
		{
		}            
        
        /// <summary>
        /// Returns null for any handle not in the table, so a freed or unknown handle makes every
        /// caller fall through to its no-op or default result.
        /// </summary>
        private object GetControl(int hash)
        {
            if (_controls.Contains(hash))
                return _controls[hash];
            return null;
        }

        /// <summary>
        /// The handle is the object's GetHashCode value; storing with the indexer replaces any
        /// entry already held under that hash.
        /// </summary>
        public int AddControl(object obj)
        {
            int hash = obj.GetHashCode();
            _controls[hash] = obj;
            return hash;
        }

        public void FreeControls()
        {
            // Keys are copied into an ArrayList first because removing entries from a Hashtable
            // while enumerating its live Keys collection throws InvalidOperationException.
            foreach (var key in new ArrayList(_controls.Keys))
            {
                // Entries that are not IGadget are still removed from the table, just not freed;
                // each entry leaves the table before Free is called on it.
                IGadget g = _controls[key] as IGadget;
                _controls.Remove(key);
                if (g != null)
                    g.Free();  
            }
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Create a Window gadget.")]
        public override int CreateWindow(string text, int x, int y, int width, int height, int group, int style)
        {
            // An unknown group handle gives the new gadget a null parent; the same lookup supplies
            // the parent in every Create method below.
            MyForm control = new MyForm(text, x, y, width, height, GetControl(group) as IGadget, style);
            return AddControl(control);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Create a Button gadget.")]
        public override int CreateButton(string text, int x, int y, int width, int height, int group, int style)
        {
            MyButton control = new MyButton(text, x, y, width, height, GetControl(group) as IGadget, style);
            return AddControl(control);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Adds an click  event handler function to the specified gadget")]
        public override void AddClickEvent(int control, LuaFunction f)
        {
            IGadget g = GetControl(control) as IGadget;
            if (g != null)
            {
                // The handler is attached at once on the calling thread, with no Created check,
                // unlike AddValueChanged; an unknown handle is ignored.
                Control c = g.Ctrl;
                EventHandler handler = delegate (object s, EventArgs e)
                {
                    // Each click hands f to LuaScriptManager.AddEvent rather than calling the Lua
                    // function here.
                    LuaScriptManager.AddEvent(f);
                };
                c.Click += handler;
            }
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Adds an 'value changed'  event handler function to the specified gadget. Value Changed events are supported by Slider and \r\n                                NumericUpDown gadgets.")]
        public override void AddValueChanged(int control, LuaFunction f)
        {
            // The slider is tried first; GadgetAction<T> returns true only when the gadget exists,
            // is created and is a TrackBar, so the NumericUpDown attempt runs only otherwise. If
            // neither matches, no handler is attached and nothing reports it.
            if (GadgetAction<TrackBar>(control, delegate (IGadget g)
            {
                // This runs later on the UI thread via BeginInvoke, so the handler is attached
                // only once the queued call executes.
                TrackBar c = (TrackBar) g.Ctrl;
                EventHandler handler = delegate (object s, EventArgs e) {
                    // Copies the slider position into the gadget's Value before queueing f.
                    g.Value = Convert.ToInt32(c.Value);
                    LuaScriptManager.AddEvent(f);
                };
                c.ValueChanged += handler;
            }))
                return;

            GadgetAction<NumericUpDown>(control, delegate (IGadget g)
            {
                NumericUpDown c = (NumericUpDown)g.Ctrl;
                EventHandler handler = delegate (object s, EventArgs e)
                {
                    // NumericUpDown.Value is decimal; Convert.ToInt32 rounds it to the nearest
                    // integer with halves going to the even number (2.5 becomes 2), and
                    // NumericUpDownValue later reads this g.Value.
                    g.Value = Convert.ToInt32(c.Value);
                    LuaScriptManager.AddEvent(f);
                };
                c.ValueChanged += handler;
            });
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Create a Label gadget. A Label gadget is used to place static text or frames in a gui user interface.")]
        public override int CreateLabel(string text, int x, int y, int width, int height, int group)
        {
            MyLabel control = new MyLabel(text, x, y, width, height, GetControl(group) as IGadget);
            return AddControl(control);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Create a TextField gadget. A TextField is a single line text entry gadget.")]
        public override int CreateTextField(string text, int x, int y, int width, int height, int group)
        {
            MyTextBox control = new MyTextBox(text, x, y, width, height, GetControl(group) as IGadget);
            return AddControl(control);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Create a Slider gadget.")]
        public override int CreateSlider(int x, int y, int width, int height, int group)
        {
            MySlider control = new MySlider(x, y, width, height, GetControl(group) as IGadget);
            return AddControl(control);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Create a NumericUpDown gadget.")]
        public override int CreateNumericUpDown(int x, int y, int width, int height, int group)
        {
            MyNumericUpDown control = new MyNumericUpDown(x, y, width, height, GetControl(group) as IGadget);
            return AddControl(control);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Set the position of a Slider gadget.")]
        public override void SetSliderValue(int gadget, int value)
        {
            // Only a created TrackBar is changed, and the new position goes through g.Value on the
            // UI thread, not through TrackBar.Value directly.
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null && g.Ctrl != null && g.Ctrl.Created)
            {
                var ctrl = g.Ctrl as TrackBar;
                if (ctrl != null)
                {
                    TrackBar slider = ctrl;
                    if (slider != null && slider.Created)
                    {
                        g.Ctrl.BeginInvoke(((MethodInvoker)delegate
                        {
                            // Clamps into the range read when the delegate runs, so a range posted
                            // earlier on the same control by SetSliderRange is already in place;
                            // with 0..100, 150 becomes 100 and -5 becomes 0.
                            g.Value = Math.Max(slider.Minimum, Math.Min(slider.Maximum, value));
                        }));
                    }
                }
            }
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Set the range of a Slider gadget.")]
        public override void SetSliderRange(int gadget, int minimum, int maximum)
        {
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null && g.Ctrl != null && g.Ctrl.Created)
            {
                var ctrl = g.Ctrl as TrackBar;
                if (ctrl != null)
                {
                    TrackBar slider = ctrl;
                    if (slider != null && slider.Created)
                    {
                        g.Ctrl.BeginInvoke(((MethodInvoker)delegate
                        {
                            // Minimum is set before Maximum; the pair is passed on without
                            // comparing minimum and maximum.
                            slider.Minimum = minimum;
                            slider.Maximum = maximum;
                        }));
                    }
                }
            }
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Get the position of a Slider gadget.")]
        public override int SliderValue(int gadget)
        {
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null && g.Ctrl != null && g.Ctrl.Created)
            {
                var ctrl = g.Ctrl as TrackBar;
                if (ctrl != null)
                {
                    TrackBar slider = ctrl;
                    if (slider != null && slider.Created)
                    {
                        // Read directly on the calling thread; an unknown handle, an uncreated
                        // control or a non-TrackBar all give 0, so 0 alone does not show that a
                        // slider exists.
                        return slider.Value;
                    }
                }
            }
            return 0;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Set the position of a NumericUpDown gadget.")]
        public override void SetNumericUpDownValue(int gadget, int value)
        {
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null && g.Ctrl != null && g.Ctrl.Created)
            {
                var ctrl = g.Ctrl as NumericUpDown;
                if (ctrl != null)
                {
                    NumericUpDown upDown = ctrl;
                    if (upDown != null && upDown.Created)
                    {
                        g.Ctrl.BeginInvoke(((MethodInvoker)delegate
                        {
                            // The bounds are decimals, so value is widened to decimal for the
                            // clamp and converted back; with range 0..10, 25 becomes 10.
                            g.Value = Convert.ToInt32(Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, value)));
                        }));
                    }
                }
            }
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Set the minimum and maximum value of a NumericUpDown gadget.")]
        public override void SetNumericUpDownRange(int gadget, int minimum, int maximum)
        {
            IGadget g = GetControl(gadget) as IGadget;
            // The range is applied only when minimum is strictly less than maximum: (5, 5) or (10,
            // 1) is ignored without any error.
            if (g != null && minimum < maximum && g.Ctrl != null && g.Ctrl.Created)
            {
                Control ctrl = g.Ctrl;
                if (ctrl is NumericUpDown)
                {
                    NumericUpDown upDown = (NumericUpDown)ctrl;
                    if (upDown != null && upDown.Created)
                    {
                        upDown.BeginInvoke(((MethodInvoker)delegate
                        {
                            upDown.Minimum = minimum;
                            upDown.Maximum = maximum;
                        }));
                    }
                }
            }
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Get the current value of a NumericUpDown gadget.")]
        public override int NumericUpDownValue(int gadget)
        {
            IGadget g = GetControl(gadget) as IGadget;
            // Returns the gadget's Value property, not NumericUpDown.Value, and does so for a
            // gadget of any type; an unknown handle gives 0.
            if (g != null)
                return g.Value;
            return 0;
        }

        /// <summary>
        /// Queues method on the control's UI thread only when the handle maps to a created control
        /// of type T, and returns true as soon as it is queued, before it has run; otherwise it
        /// does nothing and returns false.
        /// </summary>
        bool GadgetAction<T>(int gadget, Action<IGadget> method)
            where T: Control
        {
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null && g.Ctrl != null && g.Ctrl.Created && g.Ctrl is T)
            {
                T ctrl = (T)g.Ctrl;
                ctrl.BeginInvoke(((MethodInvoker)delegate
                {
                    method(g);
                }));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the generic overload without the type test or the result; a handle whose control
        /// is missing or not yet created is ignored silently.
        /// </summary>
        void GadgetAction(int gadget, Action<IGadget> method)
        {
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null && g.Ctrl != null && g.Ctrl.Created)
            {
                g.Ctrl.BeginInvoke(((MethodInvoker)delegate
                {
                    method(g);
                }));
            }
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Remove a gadget and free its resources. ")]
        public override void FreeGadget(int gadget)
        {
            // Free runs on the UI thread, and the handle leaves _controls, so later calls with it
            // find no gadget.
            GadgetAction(gadget, delegate (IGadget g)
            {
                g.Free();
            });
            // The handle is removed at once on the calling thread, even when the control was not
            // created and Free was therefore never queued.
            _controls.Remove(gadget);
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Set a gadget's size and position (in pixels) relative to its parent's client-area. ")]
        public override void SetGadgetShape(int gadget, int x, int y, int width, int height)
        {
            GadgetAction(gadget, delegate (IGadget g)
            {
                // Location is set before Size, both inside one queued call.
                g.Location = new Point (x, y);
                g.Size = new Size (width, height);
            });
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Sets a gadget's text. For the Label, Button, and TextField gadgets, the content sof the gadget are replaced with the new text. \r\n                                For a Window gadget, SetGadgetText changes the title.")]
        public override void SetGadgetText(int gadget, string text)
        {
            GadgetAction(gadget, delegate (IGadget g)
            {
                g.Text = text;
            });
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Gets a gadget's text.")]
        public override string GadgetText(int gadget)
        {
            // Text is read on the calling thread without BeginInvoke, as in all the getters below;
            // an unknown handle yields an empty string.
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null)
                return g.Text;
            return String.Empty;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Request focus for a gadget.")]
        public override void ActivateGadget(int gadget)
        {
            GadgetAction(gadget, delegate (IGadget g)
            {
                g.Focus();
            });
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Hide a gadget from view. See Also: ShowGadget and GadgetHidden.")]
        public override void HideGadget(int gadget)
        {
            GadgetAction(gadget, delegate (IGadget g)
            {
                g.Visible = false;
            });
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Make a gadget visible.")]
        public override void ShowGadget(int gadget)
        {
            GadgetAction(gadget, delegate (IGadget g)
            {
                g.Visible = true;
            });
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Enable a gadget, allowing user interaction.")]
        public override void EnableGadget(int gadget)
        {
            GadgetAction(gadget, delegate (IGadget g)
            {
                g.Enabled = true;
            });
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Disable a gadget, blocking user interaction.")]
        public override void DisableGadget(int gadget)
        {
            GadgetAction(gadget, delegate (IGadget g)
            {
                g.Enabled = false;
            });
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the horizontal position (in pixels) of a gadget relative to its parent.")]
        public override int GadgetX(int gadget)
        {
            // An unknown handle gives 0 here and in the width and height getters, so 0 cannot be
            // told apart from a gadget at the origin or of zero size.
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null)
                return g.Location.X;
            return 0;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns the vertical position (in pixels) of a gadget relative to its parent.")]
        public override int GadgetY(int gadget)
        {
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null)
                return g.Location.Y;
            return 0;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns The current width (in pixels) of a gadget.")]
        public override int GadgetWidth(int gadget)
        {
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null)
                return g.Size.Width;
            return 0;
        }

        [ScriptApiFunction]
        [ScriptApiDesc(Text = "Returns The current height (in pixels) of a gadget.")]
        public override int GadgetHeight(int gadget)
        {
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null)
                return g.Size.Height;
            return 0;
        }

        [ScriptApiFunction]
        public override bool GadgetEnabled(int gadget)
        {
            // An unknown handle reads as disabled.
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null)
                return g.Enabled;
            return false;
        }

        [ScriptApiFunction]
        public override bool GadgetVisible(int gadget)
        {
            // An unknown handle reads as hidden.
            IGadget g = GetControl(gadget) as IGadget;
            if (g != null)
                return g.Visible;
            return false;
        }
    }
}
