/*
 * Wraps WinForms controls behind the IGadget interface. Gadget<T> keeps a volatile copy of each
 * property, so reads return the last value set without touching the control. Setters write both
 * the copy and the control. Free and Focus are queued onto the control's thread with BeginInvoke.
 * The text copy also follows the control's TextChanged event, so user edits show up in Text. Each
 * subclass picks the control type. MyNumericUpDown and MySlider keep their Value copy in step
 * through ValueChanged, and MyForm builds a window from style bit flags.
 */
namespace PluginDrawing
{
    using System;
    using System.Reflection;
    using System.Drawing;
    using System.Windows.Forms;

    interface IGadget
    {
        Control Ctrl
        {
            get;
        }
        void Free();
        void Focus();
        System.Drawing.Point Location
        {
            get;
            set;
        }
        System.Drawing.Size Size
        {
            get;
            set;
        }
        bool Enabled
        {
            get;
            set;
        }
        bool Visible
        {
            get;
            set;
        }
        int Value
        {
            get;
            set;
        }
        string Text
        {
            get;
            set;
        }
    }

    /// <summary>
    /// T fixes the concrete control type, while Ctrl exposes it as a plain Control. Subclasses cast
    /// Ctrl back to T to reach type-specific members.
    /// </summary>
    class Gadget<T> : IGadget where T : Control
    {
        /// <summary>
        /// The control's parent is set to the group's control, or to none when group is null. This
        /// constructor also hooks TextChanged and makes the control visible.
        /// </summary>
        public Gadget(T ctrl, string text, int x, int y, int width, int height, IGadget group)
        {
            Ctrl = ctrl;
            Ctrl.TextChanged += delegate(object s, EventArgs e)
            {
                buffered_text = Ctrl.Text;
            };
            Ctrl.Parent = group != null ? group.Ctrl : null;
            Text = text;
            Location = new System.Drawing.Point(x, y);
            Size = new System.Drawing.Size(width, height);
            Enabled = true;
            Visible = true;
        }
        /// <summary>
        /// Unlike the other constructor, this one sets no parent, hooks no TextChanged event and
        /// leaves Visible and its copy false. The caller, such as MyForm, handles parenting and
        /// showing itself.
        /// </summary>
        public Gadget(T ctrl, string text, int x, int y, int width, int height)
        {
            Ctrl = ctrl;
            Text = text;
            Location = new System.Drawing.Point(x, y);
            Size = new System.Drawing.Size(width, height);
            Enabled = true;
        }
        public Control Ctrl
        {
            get;
            private set;
        }
        /// <summary>
        /// Queues the action on the control's thread. It does nothing when the control's handle has
        /// not been created yet.
        /// </summary>
        private void GadgetAction(Action<T> method)
        {
            if (Ctrl != null && Ctrl.Created)
                Ctrl.BeginInvoke(
                    (MethodInvoker)(() =>
                    {
                        method(Ctrl as T);
                    })
                );
        }
        /// <summary>
        /// Disposal is queued, so the control still exists when Free returns. If the handle was
        /// never created, nothing is disposed.
        /// </summary>
        public void Free()
        {
            if (Ctrl != null && Ctrl.Created)
                Ctrl.BeginInvoke(
                    (MethodInvoker)(() =>
                    {
                        Ctrl.Dispose();
                    })
                );
        }
        public void Focus()
        {
            if (Ctrl != null && Ctrl.Created)
                Ctrl.BeginInvoke(
                    (MethodInvoker)(() =>
                    {
                        Ctrl.Focus();
                    })
                );
        }
        /// <summary>
        /// The getter returns the stored copy, not the control's current value. The other buffered
        /// properties below work the same way.
        /// </summary>
        public System.Drawing.Point Location
        {
            get
            {
                return new System.Drawing.Point(buffered_x, buffered_y);
            }
            set
            {
                buffered_x = value.X;
                buffered_y = value.Y;
                Ctrl.Location = value;
            }
        }
        public System.Drawing.Size Size
        {
            get
            {
                return new System.Drawing.Size(buffered_w, buffered_h);
            }
            set
            {
                buffered_w = value.Width;
                buffered_h = value.Height;
                Ctrl.Size = value;
            }
        }
        public bool Enabled
        {
            get
            {
                return buffered_enabled;
            }
            set
            {
                buffered_enabled = value;
                Ctrl.Enabled = value;
            }
        }
        public bool Visible
        {
            get
            {
                return buffered_visible;
            }
            set
            {
                buffered_visible = value;
                Ctrl.Visible = value;
            }
        }
        /// <summary>
        /// The base gadget has no numeric value: the getter returns 0 and the setter does nothing.
        /// MyNumericUpDown and MySlider override it.
        /// </summary>
        public virtual int Value
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        public string Text
        {
            get
            {
                return buffered_text;
            }
            set
            {
                buffered_text = value;
                Ctrl.Text = value;
            }
        }
        /// <summary>
        /// These are volatile so that a read on another thread sees the latest write.
        /// </summary>
        protected volatile int buffered_x;
        protected volatile int buffered_y;
        protected volatile int buffered_w;
        protected volatile int buffered_h;
        protected volatile bool buffered_visible;
        protected volatile bool buffered_enabled;
        protected volatile int buffered_value;
        protected volatile string buffered_text;
    }
    
    /// <summary>
    /// ShowWithoutActivation returning true means showing this form does not take focus away from
    /// the active window.
    /// </summary>
    class ScriptForm : Form
    {
        public ScriptForm()
        {
        }
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }
    }

    class MyForm : Gadget<ScriptForm>
    {
        /// <summary>
        /// The style bits choose the window's look. WINDOW_TOOL plus WINDOW_RESIZABLE gives
        /// SizableToolWindow with no minimize or maximize box. A style of 0 gives FixedDialog.
        /// WINDOW_DEFAULT gives Sizable with both boxes.
        /// </summary>
        public MyForm(string text, int x, int y, int width, int height, IGadget group, int style)
            : base(new ScriptForm(), text, x, y, width, height)
        {
            // A top-level form takes no parent, so a window in a group is made a child window.
            (Ctrl as Form).TopLevel = group == null;
            (Ctrl as Form).Parent = group == null ? null : group.Ctrl;
            (Ctrl as Form).StartPosition = FormStartPosition.Manual;
            (Ctrl as Form).MinimizeBox = ((style & WINDOW_MINIMIZE) != 0);
            (Ctrl as Form).MaximizeBox = ((style & WINDOW_MAXIMIZE) != 0);
            (Ctrl as Form).FormBorderStyle = (style & WINDOW_TOOL) != 0 ? (style & WINDOW_RESIZABLE) != 0 ? FormBorderStyle.SizableToolWindow : FormBorderStyle.FixedToolWindow
                                                             : (style & WINDOW_RESIZABLE) != 0 ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
           // A top-level window is shown owned by the main form, while a child window is only made
           // visible.
           if (group == null)
               (Ctrl as Form).Show(PluginDrawing.UnsafeContext.MainForm);
           else
               Visible = true;
        }

        /// <summary>
        /// These are bit flags tested with &amp; in the constructor and may be combined with |.
        /// </summary>
        protected const int WINDOW_RESIZABLE = 0x00000002;
        protected const int WINDOW_TOOL = 0x00000004;
        protected const int WINDOW_MAXIMIZE = 0x00000008;
        protected const int WINDOW_MINIMIZE = 0x00000010;
        protected const int WINDOW_DEFAULT = WINDOW_RESIZABLE | WINDOW_MAXIMIZE | WINDOW_MINIMIZE;
    }
    class MyButton : Gadget<Button>
    {
        public MyButton(string text, int x, int y, int width, int height, IGadget group, int style)
            : base(new Button(), text, x, y, width, height, group)
        {
        }
    }

    class MyLabel : Gadget<Label>
    {
        public MyLabel(string text, int x, int y, int width, int height, IGadget group)
            : base(new Label(), text, x, y, width, height, group)
        {
        }
    }

    class MyTextBox : Gadget<TextBox>
    {
        public MyTextBox(string text, int x, int y, int width, int height, IGadget group)
            : base(new TextBox(), text, x, y, width, height, group)
        {
        }
    }
    
    class MyNumericUpDown : Gadget<NumericUpDown>
    {
        /// <summary>
        /// The value is set to 1 and then to 0 because setting a NumericUpDown to its current value
        /// raises no ValueChanged event. The change forces the handler to write buffered_value,
        /// which ends at 0.
        /// </summary>
        public MyNumericUpDown(int x, int y, int width, int height, IGadget group)
            : base(new NumericUpDown(), string.Empty, x, y, width, height, group)
        {
            Ctrl.Font = new Font("arial", 10);
            (Ctrl as NumericUpDown).ValueChanged += delegate(object s, EventArgs e)
            {
                // The control's decimal value is converted to int for the copy.
                buffered_value = Convert.ToInt32((Ctrl as NumericUpDown).Value);
            };
            (Ctrl as NumericUpDown).Value = 1;
            (Ctrl as NumericUpDown).Value = 0;
        }
        /// <summary>
        /// The setter writes the control first. A value outside Minimum..Maximum (0..100 by
        /// default) makes NumericUpDown throw, and the copy then stays unchanged.
        /// </summary>
        public override int Value
        {
            get
            {
                return buffered_value;
            }
            set
            {
                (Ctrl as NumericUpDown).Value = value;
                buffered_value = value;
            }
        }
    }

    /// <summary>
    /// The setter below likewise throws for a value outside the TrackBar's Minimum..Maximum (0..10
    /// by default) before the copy is touched.
    /// </summary>
    class MySlider : Gadget<TrackBar>
    {
        public MySlider(int x, int y, int width, int height, IGadget group)
            : base(new TrackBar(), string.Empty, x, y, width, height, group)
        {
            (Ctrl as TrackBar).ValueChanged += delegate(object s, EventArgs e)
            {
                buffered_value = (Ctrl as TrackBar).Value;
            };
        }
        public override int Value
        {
            get
            {
                return buffered_value;
            }
            set
            {
                (Ctrl as TrackBar).Value = value;
                buffered_value = value;
            }
        }
    }
}
