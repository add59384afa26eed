/*
 * The main window: a menu of tabs and groups over the live view, the video source, and the
 * plug-ins loaded by PluginManager, for which it is the IPluginContext.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImageSource;
using PluginInterface;
using Util;

namespace Viewer
{
	public class MainForm : Form, IPluginContext
	{
		const string Tab = "Camera";

		TabControl _menu = new TabControl { Dock = DockStyle.Top, Height = 150 };
		ScrollZoomWindow.ScrollZoomWindow _liveView;
		VideoCaptureDevice _device;
		Bitmap _frame;
		string _source;
		IPlugin _capturedPlugin;
		Dictionary<string, Func<object>> _externalValues = new Dictionary<string, Func<object>>();
		/// <summary>
		/// Set while UpdateDeviceMenu refills the format lists, so the SelectedIndex changes made
		/// by Fill are not written back to the device through Format_SelectedIndexChanged.
		/// </summary>
		bool _updating;

		IMenuListButton _lstDevices, _lstFormats, _lstFramerates;
		IMenuButton _cmdLive;

		public event EventHandler LiveViewTransformChanged;
		public event EventHandler<RenderOverlayEventArgs> LiveViewRenderOverlay;
		public event EventHandler<KeyEventArgs> LiveViewKeyDown;
		public event EventHandler<KeyEventArgs> LiveViewKeyUp;
		public event EventHandler DeviceChange;
		public event EventHandler DeviceChanged;

		/// <param name="source">a device name or an image file to open at start, or null</param>
		public MainForm(string source = null)
		{
			_source = source;
			// Log.Init is handed this folder, so the folder is created first.
			ProgramPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Viewer");
			Directory.CreateDirectory(ProgramPath);
			Log.Init(ProgramPath);
			PluginManager.Init(CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName);

			Text = "Viewer";
			Size = new Size(1280, 960);
			// The view is added before the menu, so under WinForms docking the Top menu takes its
			// strip first and the Fill view gets the rest.
			_liveView = new ScrollZoomWindow.ScrollZoomWindow { Dock = DockStyle.Fill, Name = "No video source" };
			Controls.Add(_liveView);
			Controls.Add(_menu);

			_liveView.OverlayUpdate += LiveView_OverlayUpdate;
			_liveView.ZoomChanged += (s, e) => OnTransformChanged();
			_liveView.DisplayParamsChanged += (s, e) => OnTransformChanged();
			// Focusing the view on press lets later key presses reach the LiveViewKeyDown and
			// LiveViewKeyUp handlers.
			_liveView.MouseDown += (s, e) => { _liveView.Focus(); MouseTargets.ForEach(p => p.OnMouseDown(e)); };
			_liveView.MouseMove += (s, e) => MouseTargets.ForEach(p => p.OnMouseMove(e));
			_liveView.MouseClick += (s, e) => MouseTargets.ForEach(p => p.OnMouseClick(e));
			_liveView.MouseDoubleClick += (s, e) => MouseTargets.ForEach(p => p.OnMouseDoubleClick(e));
			// Unlike the other mouse events, MouseUp goes to every enabled plug-in, even while one
			// holds the capture.
			_liveView.MouseUp += (s, e) => Plugins.ForEach(p => p.OnMouseUp(e));
			_liveView.KeyDown += (s, e) => { if (LiveViewKeyDown != null) LiveViewKeyDown(this, e); };
			_liveView.KeyUp += (s, e) => { if (LiveViewKeyUp != null) LiveViewKeyUp(this, e); };

			// The Camera tab is built before plug-ins load, so it is the first tab and plug-ins
			// can add to it.
			InitializeMenu();
			// A failing plug-in load is logged, so the window still opens.
			try
			{
				PluginManager.OnLoad(this);
			}
			catch (Exception ex)
			{
				Log.WriteException(ex);
			}
			// Subscribed last and removed first in OnFormClosed.
			VideoCaptureDevice.DeviceListChanged += VideoCaptureDevice_DeviceListChanged;
		}

		void InitializeMenu()
		{
			_lstDevices = AddMenuButtonList(Tab, "Source", "Device");
			_lstDevices.ItemClick += (s, e) => OpenDevice(s.ToString());
			UpdateDeviceList();

			_cmdLive = AddMenuButton(Tab, "Source", "Live");
			_cmdLive.AutoCheckOnClick = true;
			// SetLive receives the checked state as it stands after AutoCheckOnClick has toggled
			// it.
			_cmdLive.Click += (s, e) => SetLive(_cmdLive.Checked);

			_lstFormats = AddMenuButtonList(Tab, "Format", "Video Format");
			_lstFramerates = AddMenuButtonList(Tab, "Format", "Frame Rate");
			// Both lists share one handler, which tells them apart by sender.
			_lstFormats.SelectedIndexChanged += Format_SelectedIndexChanged;
			_lstFramerates.SelectedIndexChanged += Format_SelectedIndexChanged;

			// Adding 270 turns left by a quarter, e.g. 0 becomes 270 and 90 becomes 0 after the
			// modulo.
			AddMenuButton(Tab, "View", "Rotate Left").Click += (s, e) => Rotate(270);
			AddMenuButton(Tab, "View", "Rotate Right").Click += (s, e) => Rotate(90);
			AddMenuButton(Tab, "View", "Flip H").Click += (s, e) => _liveView.HFlip = !_liveView.HFlip;
			AddMenuButton(Tab, "View", "Flip V").Click += (s, e) => _liveView.VFlip = !_liveView.VFlip;

			AddMenuButton(Tab, "Image", "Save Image").Click += (s, e) =>
			{
				string filename = "image.png";
				if (ShowSaveImageDialog(ref filename) == DialogResult.OK) SaveShownImage(filename);
			};
			// With no device open yet, this leaves the format lists empty and disabled and greys
			// out Live and Save Image.
			UpdateDeviceMenu();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (_source != null) OpenDevice(_source);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Unsubscribed first so no list refresh is queued while the form tears down. Plug-ins
			// are destroyed while Device is still open, and a failure there is logged so the
			// device is still closed.
			VideoCaptureDevice.DeviceListChanged -= VideoCaptureDevice_DeviceListChanged;
			try
			{
				PluginManager.DestroyInstances();
			}
			catch (Exception ex)
			{
				Log.WriteException(ex);
			}
			CloseDevice();
			base.OnFormClosed(e);
		}

		#region Device
		/// <summary>
		/// DeviceChange is raised while Device is still the old one, DeviceChanged once the new one
		/// (null if it could not be opened, e.g. the Import Image dialog was cancelled) is set.
		/// </summary>
		public void OpenDevice(string name)
		{
			// Raised before CloseDevice, so handlers still see the old Device.
			if (DeviceChange != null) DeviceChange(this, EventArgs.Empty);
			CloseDevice();
			try
			{
				_device = new VideoCaptureDevice(name);
				_device.ImageReady += Device_ImageReady;
				// A lost device ends the live view.
				_device.DeviceLost += (s, e) => _liveView.End();
				// The menu rebuild goes through OnUi, so it runs on the UI thread whichever thread
				// raises the event.
				_device.PropertyChanged += (s, e) => { if (e.PropertyID == PropertyID.VideoFormat) OnUi(UpdateDeviceMenu); };
			}
			catch (Exception ex)
			{
				Log.WriteException(ex);
				_device = null;
			}
			UpdateDeviceMenu();
			if (DeviceChanged != null) DeviceChanged(this, EventArgs.Empty);
			// If opening failed, this only unchecks Live.
			SetLive(_device != null);
		}

		void CloseDevice()
		{
			if (_device != null)
			{
				_device.Stop();
				_device.Dispose();
				_device = null;
			}
			// Reset even when no device was open.
			_liveView.State = ScrollZoomWindow.ViewState.None;
		}

		void SetLive(bool live)
		{
			// The button is updated even with no device, so Live cannot stay checked without one.
			_cmdLive.Checked = live;
			if (_device == null) return;
			if (live)
			{
				_device.Start();
				_liveView.Start();
			}
			else
			{
				_device.Stop();
			}
		}

		void Device_ImageReady(object sender, ImageReadyEventArgs e)
		{
			// _frame is passed by ref, so the descriptor is given the previous bitmap on each
			// frame.
			_liveView.UpdateImage(e.ImageDescriptor.CreateRGB32Bitmap(ref _frame));
		}

		void VideoCaptureDevice_DeviceListChanged(object sender, DeviceListChangedEventArgs e)
		{
			OnUi(UpdateDeviceList);
		}

		void UpdateDeviceList()
		{
			_lstDevices.Items.Clear();
			_lstDevices.Items.AddRange(VideoCaptureDevice.UniqueDeviceList.ToArray());
		}

		/// <summary>
		/// Fills the format and frame rate lists and the quick property sliders from the device.
		/// </summary>
		void UpdateDeviceMenu()
		{
			_updating = true;
			// The current value is passed as a lambda because Fill calls it only when values is
			// not null, so with no device _device is never read.
			Fill(_lstFormats, _device != null && _device.VideoFormatsAvailable ? _device.VideoFormats : null, () => _device.VideoFormat);
			Fill(_lstFramerates, _device != null && _device.FramerateAvailable ? _device.Framerates : null, () => _device.Framerate);
			_updating = false;
			// Found by Name, which Add sets to the button's label.
			SetMenuItemEnabled("Live", _device != null);
			SetMenuItemEnabled("Save Image", _device != null);

			// The Properties group is rebuilt each time, and old sliders and their handlers go
			// with it.
			ClearMenu(Tab, "Properties");
			foreach (var desc in _device == null ? new PropertyDesc[0] : PropertyDesc.Items)
			{
				var itf = _device.FindInterface(desc.PropertyID, desc.ElementID, desc.InterfaceID);
				// Interfaces that are neither a range nor a button get no control.
				if (itf is RangeInterface)
				{
					var range = (RangeInterface)itf;
					var slider = AddMenuButtonSlider(Tab, "Properties", desc.PropertyID.ToString());
					slider.Minimum = range.Minimum;
					slider.Maximum = range.Maximum;
					slider.Value = range.Value;
					// The handler captures this iteration's range and slider, so each slider
					// writes only its own property.
					slider.ValueChanged += (s, e) => range.Value = slider.Value;
				}
				else if (itf is ButtonInterface)
				{
					AddMenuButton(Tab, "Properties", desc.PropertyID.ToString()).Click += (s, e) => ((ButtonInterface)itf).Push();
				}
			}
		}

		static void Fill(IMenuListButton list, IEnumerable<string> values, Func<string> current)
		{
			list.Items.Clear();
			if (values != null) list.Items.AddRange(values.ToArray());
			list.Enabled = list.Items.Count > 0;
			// IndexOf gives -1 when the current value is not in the list, which leaves nothing
			// selected.
			list.SelectedIndex = values == null ? -1 : list.Items.IndexOf(current());
		}

		void Format_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_updating) return;
			if (sender == _lstFormats)
				_device.VideoFormat = (string)_lstFormats.SelectedItem;
			else
				_device.Framerate = (string)_lstFramerates.SelectedItem;
			// Refilled after each change, so both lists and the sliders show the device's state
			// afterwards.
			UpdateDeviceMenu();
		}
		#endregion

		#region Live view
		/// <summary>
		/// The new angle raises DisplayParamsChanged, so one LiveViewTransformChanged a step.
		/// </summary>
		void Rotate(int degrees)
		{
			// E.g. 270 plus 270 gives 540, which becomes 180.
			_liveView.Angle = (_liveView.Angle + degrees) % 360;
		}

		void OnTransformChanged()
		{
			if (LiveViewTransformChanged != null) LiveViewTransformChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Each handler runs on its own, so one failing plug-in does not stop the others.
		/// </summary>
		void LiveView_OverlayUpdate(object sender, ScrollZoomWindow.ScrollZoomWindow.OverlayUpdateEventArgs e)
		{
			if (LiveViewRenderOverlay == null) return;
			// One args object is shared by every handler.
			var args = new RenderOverlayEventArgs(e.Renderer);
			foreach (EventHandler<RenderOverlayEventArgs> handler in LiveViewRenderOverlay.GetInvocationList())
			{
				try
				{
					handler(this, args);
				}
				catch (Exception ex)
				{
					Log.WriteException(ex);
				}
			}
		}

		static List<IPlugin> Plugins
		{
			// Never null, so callers can use ForEach and Where directly.
			get { return PluginManager.EnabledPlugins ?? new List<IPlugin>(); }
		}

		/// <summary>
		/// A plug-in holding the capture gets the mouse alone.
		/// </summary>
		List<IPlugin> MouseTargets
		{
			// A new one-item list on each call; without a capture all enabled plug-ins get the
			// mouse.
			get { return _capturedPlugin != null ? new List<IPlugin> { _capturedPlugin } : Plugins; }
		}

		/// <summary>
		/// Saves the current frame turned as shown, with each plug-in's overlay drawn into it.
		/// </summary>
		public void SaveShownImage(string filename)
		{
			using (var snap = _device.SnapImage())
			{
				// A using block accepts null, so this check is what stops a missing snapshot from
				// being transformed.
				if (snap == null) return;
				using (var img = ImageUtil.TransformBitmap(snap, LiveViewAngle, !LiveViewVFlip, LiveViewHFlip))
				{
					// Overlays are drawn after the transform, in plug-in order.
					foreach (var plugin in Plugins.Where(p => p.HasOverlay)) plugin.RenderOverlay(img);
					SaveImage(img, filename);
				}
			}
		}
		#endregion

		#region IPluginContext
		public float LiveViewAngle { get { return _liveView.Angle; } }
		public float LiveViewZoomfactor { get { return _liveView.ZoomFactor; } }
		public bool LiveViewHFlip { get { return _liveView.HFlip; } }
		public bool LiveViewVFlip { get { return _liveView.VFlip; } }
		public Size LiveViewSize { get { return _liveView.ClientSize; } }
		public PointF LiveViewOrigin { get { return _liveView.Origin; } }

		public PointF DataPointFromWindowPoint(PointF p)
		{
			return _liveView.DataPointFromWindowPoint(p);
		}

		public PointF WindowPointFromDataPoint(PointF p)
		{
			return _liveView.WindowPointFromDataPoint(p);
		}

		public VideoCaptureDevice Device { get { return _device; } }
		public string ProgramPath { get; private set; }
		Control IPluginContext.MainForm { get { return this; } }
		public Control LiveView { get { return _liveView; } }

		/// <summary>
		/// Plug-ins call this from device and render threads too.
		/// </summary>
		public void SetMenuEnabled(string tabName, bool enabled)
		{
			// The tab lookup runs on the UI thread too. A missing tab is ignored rather than
			// created.
			OnUi(() => { var tab = FindTab(tabName); if (tab != null) tab.Enabled = enabled; });
		}

		public void SetMenuItemEnabled(string itemName, bool enabled)
		{
			// Controls.Find searches all nested controls, and because names can repeat, every
			// match changes.
			foreach (var c in _menu.Controls.Find(itemName, true)) c.Enabled = enabled;
		}

		public void RemoveMenuItem(string itemName)
		{
			// Every control with that name is removed from its own parent.
			foreach (var c in _menu.Controls.Find(itemName, true)) c.Parent.Controls.Remove(c);
		}

		public void ClearMenu(string tabName, string groupName)
		{
			// Creates the tab and group if they do not exist, then empties the group's inner
			// panel.
			Group(tabName, groupName).Controls.Clear();
		}

		public IMenuTextBox AddMenuTextBox(string tabName, string groupName, string controlName) { return Add<MenuTextBox>(tabName, groupName, controlName); }
		public IMenuLabel AddMenuLabel(string tabName, string groupName, string controlName) { return Add<MenuLabel>(tabName, groupName, controlName); }
		public IMenuButton AddMenuButton(string tabName, string groupName, string controlName) { return Add<MenuButton>(tabName, groupName, controlName); }
		public IMenuSliderButton AddMenuButtonSlider(string tabName, string groupName, string controlName) { return Add<MenuSliderButton>(tabName, groupName, controlName); }
		public IMenuAbsSliderButton AddMenuButtonAbsoluteSlider(string tabName, string groupName, string controlName) { return Add<MenuAbsSliderButton>(tabName, groupName, controlName); }
		public IMenuListButton AddMenuButtonList(string tabName, string groupName, string controlName) { return Add<MenuListButton>(tabName, groupName, controlName); }
		public IMenuCheckBox AddMenuCheckBox(string tabName, string groupName, string controlName) { return Add<MenuCheckBox>(tabName, groupName, controlName); }
		public IMenuComboBox AddMenuComboBox(string tabName, string groupName, string controlName) { return Add<MenuComboBox>(tabName, groupName, controlName); }
		public IMenuContainer AddMenuContainer(string tabName, string groupName, string controlName) { return Add<MenuContainer>(tabName, groupName, controlName); }
		public Panel AddMenuPanel(string tabName, string groupName, string controlName) { return Add<Panel>(tabName, groupName, controlName); }

		/// <summary>
		/// Returns the previous holder so the caller can restore it. Passing null releases the
		/// capture.
		/// </summary>
		public IPlugin SetCapture(IPlugin plugin)
		{
			var previous = _capturedPlugin;
			_capturedPlugin = plugin;
			return previous;
		}

		public IPlugin CapturedPlugin { get { return _capturedPlugin; } }

		/// <summary>
		/// The format follows the file's extension; PNG where none matches.
		/// </summary>
		public void SaveImage(Bitmap img, string filename)
		{
			// E.g. "shot.jpg" gives "*.JPG", which is matched against each encoder's
			// semicolon-separated pattern list. A name with no extension gives "*", which matches
			// none, so PNG is used.
			string ext = "*" + Path.GetExtension(filename).ToUpperInvariant();
			var codec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FilenameExtension.Split(';').Contains(ext));
			img.Save(filename, codec == null ? ImageFormat.Png : new ImageFormat(codec.FormatID));
		}

		public DialogResult ShowSaveImageDialog(ref string filename)
		{
			using (var dlg = new SaveFileDialog())
			{
				dlg.FileName = filename;
				// One filter entry per encoder, pairing its description with its patterns.
				dlg.Filter = string.Join("|", ImageCodecInfo.GetImageEncoders().Select(c => c.FormatDescription + " (" + c.FilenameExtension + ")|" + c.FilenameExtension));
				// FilterIndex counts from 1, so this picks the fifth encoder in the list.
				dlg.FilterIndex = 5;
				var result = dlg.ShowDialog(this);
				// Written back even when the dialog is cancelled, so the caller must check the
				// result.
				filename = dlg.FileName;
				return result;
			}
		}

		/// <summary>
		/// A property-backed value is read when asked for; a throwing getter gives null.
		/// </summary>
		public void SetExternalValue(string name, PropertyInfo info, object ctx)
		{
			// A later call with the same name replaces the earlier getter.
			_externalValues[name] = () =>
			{
				try
				{
					return info.GetValue(ctx, null);
				}
				catch
				{
					return null;
				}
			};
		}

		public void SetExternalValue(string name, object value)
		{
			// The value is captured once, unlike the property form.
			_externalValues[name] = () => value;
		}

		public object GetExternalValue(string name)
		{
			Func<object> value;
			// An unknown name and a stored null both give null.
			return _externalValues.TryGetValue(name, out value) ? value() : null;
		}
		#endregion

		#region Menu
		/// <summary>
		/// Tabs and groups are made the first time they are named; a control's Text starts as its
		/// name. Names need not be unique.
		/// </summary>
		T Add<T>(string tabName, string groupName, string controlName) where T : Control, new()
		{
			// Name is what SetMenuItemEnabled and RemoveMenuItem search for.
			var control = new T { Name = controlName, Text = controlName };
			Group(tabName, groupName).Controls.Add(control);
			// After a menu button is clicked, focus returns to the view so key presses keep
			// reaching it.
			if (control is MenuButton) control.Click += (s, e) => _liveView.Focus();
			return control;
		}

		TabPage FindTab(string tabName)
		{
			// The first tab with that Text wins if several share it.
			return _menu.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Text == tabName);
		}

		/// <summary>
		/// Tabs and groups go by their Text and have no Name, so only items are found by name.
		/// </summary>
		Control Group(string tabName, string groupName)
		{
			var tab = FindTab(tabName);
			if (tab == null)
			{
				tab = new TabPage(tabName);
				// Each tab holds exactly one FlowLayoutPanel of groups, which the next line reads
				// as Controls[0].
				tab.Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true });
				_menu.TabPages.Add(tab);
			}
			var groups = tab.Controls[0];
			var group = groups.Controls.Cast<Control>().FirstOrDefault(g => g.Text == groupName);
			if (group == null)
			{
				group = new GroupBox { Text = groupName, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
				// The group's only child is this inner panel, and items go into it. Its Location
				// leaves room for the group caption.
				group.Controls.Add(new FlowLayoutPanel { Location = new Point(3, 16), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false });
				groups.Controls.Add(group);
			}
			return group.Controls[0];
		}

		/// <summary>
		/// Runs on the UI thread without waiting (a plug-in may wait on the UI thread).
		/// </summary>
		void OnUi(MethodInvoker action)
		{
			// Before the handle exists, or on the UI thread, the action runs at once.
			if (IsHandleCreated && InvokeRequired) BeginInvoke(action); else action();
		}
		#endregion
	}
}
