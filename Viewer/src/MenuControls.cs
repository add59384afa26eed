/*
 * The menu controls the host hands to plug-ins: plain Windows Forms controls implementing the
 * IMenu* interfaces of PluginInterface. A control's Text starts as its name (MainForm.Add).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using PluginInterface;

namespace Viewer
{
	/// <summary>
	/// A push button, or a toggle when AutoCheckOnClick is set: CheckBox toggles Checked in
	/// OnClick before Click is raised.
	/// </summary>
	public class MenuButton : CheckBox, IMenuButton
	{
		public MenuButton()
		{
			Appearance = Appearance.Button;
			AutoCheck = false;
			TextImageRelation = TextImageRelation.ImageBeforeText;
			AutoSize = true;
		}

		public bool AutoCheckOnClick
		{
			get { return AutoCheck; }
			set { AutoCheck = value; }
		}

		public ImagePosition ButtonImagePosition
		{
			get { return (ImagePosition)Array.IndexOf(Relations, TextImageRelation); }
			set { TextImageRelation = Relations[(int)value]; }
		}

		static readonly TextImageRelation[] Relations = { TextImageRelation.ImageBeforeText, TextImageRelation.TextBeforeImage, TextImageRelation.ImageAboveText, TextImageRelation.TextAboveImage };
	}

	public class MenuListItem : IMenuListItem
	{
		public object Object { get; set; }
		public bool Checked { get; set; }

		public override string ToString()
		{
			return Object.ToString();
		}
	}

	public class ItemCollection : ArrayList, IItemCollection
	{
		public void AddRange(object[] value)
		{
			base.AddRange(value);
		}
	}

	/// <summary>
	/// A button that drops down its Items when clicked. With MultiSelectEnabled each item has its
	/// own check; otherwise the clicked item becomes the selected one.
	/// </summary>
	public class MenuListButton : MenuButton, IMenuListButton
	{
		public event EventHandler SelectedIndexChanged;
		public event EventHandler ItemCheck;
		public event EventHandler ItemClick;

		ItemCollection _items = new ItemCollection();
		HashSet<object> _checkedItems = new HashSet<object>();
		int _selectedIndex = -1;

		public IItemCollection Items { get { return _items; } }
		public bool MultiSelectEnabled { get; set; }

		public void UpdateCollection() { }

		public void SetItemChecked(int index, bool _checked)
		{
			if (_checked) _checkedItems.Add(_items[index]); else _checkedItems.Remove(_items[index]);
		}

		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				_selectedIndex = value;
				if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
			}
		}

		public object SelectedItem
		{
			get { return _selectedIndex >= 0 && _selectedIndex < _items.Count ? _items[_selectedIndex] : null; }
			set { SelectedIndex = _items.IndexOf(value); }
		}

		/// <summary>
		/// The drop-down is built from Items each time it opens.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			var menu = new ContextMenuStrip();
			for (int i = 0; i < _items.Count; i++)
			{
				int index = i;
				var item = new MenuListItem { Object = _items[i], Checked = MultiSelectEnabled ? _checkedItems.Contains(_items[i]) : i == _selectedIndex };
				menu.Items.Add(new ToolStripMenuItem(item.ToString(), null, (s, a) => ClickItem(index, item)) { Checked = item.Checked });
			}
			menu.Show(this, 0, Height);
		}

		public void ClickItem(int index, MenuListItem item)
		{
			if (MultiSelectEnabled && AutoCheckOnClick)
			{
				item.Checked = !item.Checked;
				SetItemChecked(index, item.Checked);
				if (ItemCheck != null) ItemCheck(item, EventArgs.Empty);
			}
			if (!MultiSelectEnabled) SelectedIndex = index;
			if (ItemClick != null) ItemClick(item, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A button that drops down a track bar, and an Auto check box when HasAuto is set. The
	/// track bar runs over 0..Steps for the double-valued slider.
	/// </summary>
	public class MenuSliderBase : MenuButton, IMenuSwitchInterface
	{
		public event EventHandler ValueChanged;
		public event EventHandler AutoChanged;

		protected TrackBar _bar = new TrackBar { TickStyle = TickStyle.None, Width = 200 };
		CheckBox _auto = new CheckBox { Text = "Auto" };
		ToolStripDropDown _dropDown = new ToolStripDropDown();

		public MenuSliderBase()
		{
			_bar.ValueChanged += (s, e) => { if (ValueChanged != null) ValueChanged(this, e); };
			_auto.CheckedChanged += (s, e) => { if (AutoChanged != null) AutoChanged(this, e); };
			_dropDown.Items.Add(new ToolStripControlHost(_bar));
			_dropDown.Items.Add(new ToolStripControlHost(_auto) { Visible = false });
		}

		public bool HasAuto
		{
			get { return _dropDown.Items[1].Available; }
			set { _dropDown.Items[1].Available = value; }
		}

		public bool AutoValue
		{
			get { return _auto.Checked; }
			set { _auto.Checked = value; }
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			_dropDown.Show(this, 0, Height);
		}
	}

	public class MenuSliderButton : MenuSliderBase, IMenuSliderButton
	{
		public int Minimum { get { return _bar.Minimum; } set { _bar.Minimum = value; } }
		public int Maximum { get { return _bar.Maximum; } set { _bar.Maximum = value; } }
		public int Value { get { return _bar.Value; } set { _bar.Value = value; } }
	}

	public class MenuAbsSliderButton : MenuSliderBase, IMenuAbsSliderButton
	{
		const int Steps = 1000;

		public MenuAbsSliderButton()
		{
			_bar.Maximum = Steps;
		}

		public double Minimum { get; set; }
		public double Maximum { get; set; } = 1;

		public double Value
		{
			get { return Minimum + (Maximum - Minimum) * _bar.Value / Steps; }
			set { _bar.Value = (int)Math.Round((value - Minimum) / (Maximum - Minimum) * Steps); }
		}
	}

	public class MenuCheckBox : CheckBox, IMenuCheckBox
	{
		public MenuCheckBox() { AutoSize = true; }
	}

	public class MenuLabel : Label, IMenuLabel
	{
		public MenuLabel() { AutoSize = true; }
	}

	public class MenuTextBox : TextBox, IMenuTextBox
	{
	}

	public class MenuComboBox : ComboBox, IMenuComboBox
	{
		public MenuComboBox() { DropDownStyle = ComboBoxStyle.DropDownList; }
	}

	/// <summary>
	/// Adding an item moves it out of the group or container it sat in.
	/// </summary>
	public class MenuContainer : FlowLayoutPanel, IMenuContainer
	{
		bool _center;

		public MenuContainer()
		{
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			WrapContents = false;
		}

		public bool VerticalLayout
		{
			get { return FlowDirection == FlowDirection.TopDown; }
			set { FlowDirection = value ? FlowDirection.TopDown : FlowDirection.LeftToRight; }
		}

		public bool CenterAlignmentEnabled
		{
			get { return _center; }
			set
			{
				_center = value;
				foreach (Control c in Controls) c.Anchor = value ? AnchorStyles.None : AnchorStyles.Top | AnchorStyles.Left;
			}
		}

		public void AddItem(IMenuBaseItem item)
		{
			Controls.Add((Control)item);
			CenterAlignmentEnabled = _center;
		}

		public void AddItems(IMenuBaseItem[] items)
		{
			foreach (var item in items) AddItem(item);
		}

		public void RemoveItem(IMenuBaseItem item)
		{
			Controls.Remove((Control)item);
		}

		public void ClearItems()
		{
			Controls.Clear();
		}
	}
}
