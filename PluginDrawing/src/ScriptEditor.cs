/*
 * Edits a list of ScriptItem objects owned by the caller. The checked list mirrors Items and their
 * Enabled flags, and the text box writes straight into the selected item's Source. Apart from
 * Enabled and Source, every change is left to event handlers, and each handler receives the
 * selected item. The _updating flag keeps the check, selection and text handlers quiet while
 * UpdateScriptList and ShowSource refill the controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PluginDrawing {
    /// <summary>
    /// Lists the scripts (checked = enabled) and edits the selected one's Source in place. Every
    /// list change is raised as an event; the plugin applies it and hands back Items.
    /// </summary>
    class ScriptEditor : Form {
        public class ScriptItemEventArgs : EventArgs {
            public ScriptItem Item { get; set; }
        }

        public class NewItemEventArgs : EventArgs {
            public string Filename { get; set; }
        }

        public event EventHandler<ScriptItemEventArgs> ScriptFilesChanged;
        public event EventHandler<ScriptItemEventArgs> ScriptFileSaved;
        public event EventHandler<ScriptItemEventArgs> ScriptItemDelete;
        public event EventHandler<ScriptItemEventArgs> ScriptItemUp;
        public event EventHandler<ScriptItemEventArgs> ScriptItemDown;
        public event EventHandler<NewItemEventArgs> NewScriptItem;

        PluginInterface.IPluginContext _context;
        List<ScriptItem> _items;
        bool _updating;
        /// <summary>
        /// The check message and the runtime message are kept apart, so a new runtime error does
        /// not wipe out the last Apply result.
        /// </summary>
        string _checkError = string.Empty;
        string _runtimeError = string.Empty;

        CheckedListBox _lstScripts = new CheckedListBox();
        TextBox _txtName = new TextBox();
        TextBox _txtSource = new TextBox();
        TextBox _txtError = new TextBox();

        public ScriptEditor(PluginInterface.IPluginContext ctx, List<ScriptItem> items) {
            _context = ctx;
            InitializeComponent();
            Items = items;
        }

        public List<ScriptItem> Items {
            get { return _items; }
            set {
                _items = value;
                UpdateScriptList();
            }
        }

        /// <summary>
        /// The render loop's error text of the latest frame, shown below the syntax check's.
        /// </summary>
        public string RuntimeError {
            set {
                // The text box is rewritten only when the text differs, so setting the same
                // message every frame leaves it alone.
                if (_runtimeError != value) {
                    _runtimeError = value;
                    UpdateErrorText();
                }
            }
        }

        ScriptItem SelectedItem {
            get { return _lstScripts.SelectedItem as ScriptItem; }
        }

        /// <summary>
        /// Refills the list from Items and their Enabled states, keeping the selected item.
        /// </summary>
        public void UpdateScriptList() {
            // The selection is saved before Clear, which loses it. It is restored only if that
            // same instance is still in Items; otherwise the first item is selected.
            var selected = SelectedItem;
            // Any ItemCheck raised while the check states are being refilled is ignored, so it
            // neither rewrites Enabled nor raises ScriptFilesChanged.
            _updating = true;
            _lstScripts.Items.Clear();
            foreach (var item in _items) {
                _lstScripts.Items.Add(item, item.Enabled);
            }
            _updating = false;
            if (selected != null && _items.Contains(selected)) {
                _lstScripts.SelectedItem = selected;
            } else if (_items.Count > 0) {
                _lstScripts.SelectedIndex = 0;
            }
            ShowSource();
        }

        void ShowSource() {
            // This keeps the TextChanged handler from writing the displayed text back into Source.
            _updating = true;
            _txtSource.Text = SelectedItem != null ? SelectedItem.Source : string.Empty;
            _txtSource.Enabled = SelectedItem != null;
            _updating = false;
        }

        void UpdateErrorText() {
            // Joins the two messages, trims away an empty part, and converts line ends to CRLF for
            // the multiline box. For example, "a\nb" becomes "a\r\nb", and a "\r\n" that turned
            // into "\r\r\n" collapses back to "\r\n".
            _txtError.Text = (_checkError + "\r\n" + _runtimeError).Trim().Replace("\n", "\r\n").Replace("\r\r", "\r");
        }

        void Raise(EventHandler<ScriptItemEventArgs> handler) {
            var item = SelectedItem;
            if (item != null && handler != null) {
                handler(this, new ScriptItemEventArgs { Item = item });
            }
        }

        void _cmdNew_Click(object sender, EventArgs e) {
            // The count is taken before raising so an added item can be detected. That item is
            // taken to be the last one, and the handler must already have refilled the list for
            // this index to be valid.
            int count = _items.Count;
            string name = _txtName.Text.Trim();
            if (NewScriptItem != null) {
                NewScriptItem(this, new NewItemEventArgs { Filename = name.Length > 0 ? name : "script" });
            }
            if (_items.Count > count) {
                _lstScripts.SelectedIndex = _items.Count - 1;
            }
        }

        /// <summary>
        /// Runs the script once in a test state; a syntax or runtime error is shown, and the
        /// script is applied all the same (a failing program draws nothing).
        /// </summary>
        void _cmdApply_Click(object sender, EventArgs e) {
            var item = SelectedItem;
            if (item == null) return;
            try {
                // The test state is disposed after each check. Success clears the old message, and
                // any exception becomes "file: message".
                using (var api = new BaseScriptApi()) {
                    api.Test(item.Source, item.FileName);
                }
                _checkError = string.Empty;
            } catch (Exception ex) {
                _checkError = item.FileName + ": " + ex.Message;
            }
            UpdateErrorText();
            // This is raised even when the check failed.
            Raise(ScriptFilesChanged);
        }

        void _lstScripts_ItemCheck(object sender, ItemCheckEventArgs e) {
            if (_updating) return;
            var item = (ScriptItem)_lstScripts.Items[e.Index];
            // NewValue is used because the list's own check state changes only after this event.
            item.Enabled = e.NewValue == CheckState.Checked;
            if (ScriptFilesChanged != null) {
                ScriptFilesChanged(this, new ScriptItemEventArgs { Item = item });
            }
        }

        void _txtSource_TextChanged(object sender, EventArgs e) {
            if (!_updating && SelectedItem != null) {
                // Every keystroke updates Source in memory; only Save raises an event for
                // persisting it.
                SelectedItem.Source = _txtSource.Text;
            }
        }

        Button AddButton(Control parent, string text, EventHandler click) {
            var b = new Button { Text = text, AutoSize = true };
            b.Click += click;
            parent.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// WinForms docks the controls added last first. So _txtError and then editButtons take the
        /// bottom, the left panel and splitter take the left, and _txtSource, added first, fills
        /// what remains. The left panel follows the same rule.
        /// </summary>
        void InitializeComponent() {
            Text = "Script Editor";
            Size = new Size(820, 560);

            _txtSource.Multiline = true;
            _txtSource.AcceptsTab = true;
            _txtSource.AcceptsReturn = true;
            _txtSource.WordWrap = false;
            _txtSource.ScrollBars = ScrollBars.Both;
            _txtSource.Font = new Font(FontFamily.GenericMonospace, 10f);
            _txtSource.Dock = DockStyle.Fill;
            _txtSource.TextChanged += new EventHandler(_txtSource_TextChanged);

            _txtError.Multiline = true;
            _txtError.ReadOnly = true;
            _txtError.ScrollBars = ScrollBars.Vertical;
            _txtError.ForeColor = Color.DarkRed;
            _txtError.Dock = DockStyle.Bottom;
            _txtError.Height = 90;

            var editButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            AddButton(editButtons, "Save", (s, e) => Raise(ScriptFileSaved));
            AddButton(editButtons, "Apply", _cmdApply_Click);

            _lstScripts.Dock = DockStyle.Fill;
            _lstScripts.IntegralHeight = false;
            _lstScripts.ItemCheck += new ItemCheckEventHandler(_lstScripts_ItemCheck);
            _lstScripts.SelectedIndexChanged += (s, e) => { if (!_updating) ShowSource(); };

            var listButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            _txtName.Width = 180;
            listButtons.Controls.Add(_txtName);
            AddButton(listButtons, "New", _cmdNew_Click);
            AddButton(listButtons, "Delete", (s, e) => Raise(ScriptItemDelete));
            AddButton(listButtons, "Up", (s, e) => Raise(ScriptItemUp));
            AddButton(listButtons, "Down", (s, e) => Raise(ScriptItemDown));

            var left = new Panel { Dock = DockStyle.Left, Width = 220 };
            left.Controls.Add(_lstScripts);
            left.Controls.Add(listButtons);

            Controls.Add(_txtSource);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(left);
            Controls.Add(editButtons);
            Controls.Add(_txtError);
        }
    }
}
