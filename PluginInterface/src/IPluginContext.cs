/*
 * Host services handed to a plugin: the live view's transform, size, origin and key and overlay
 * events, conversion between window and data points, menu controls created and controlled by tab,
 * group and control names, the video capture device and its change events, the main form and live
 * view controls, SetCapture and CapturedPlugin, image saving, and a store of named shared values.
 * Plugin keeps the context given to UpdateContext, raises its mouse events with MainForm as sender
 * and reads and writes shared values through it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ImageSource;

namespace PluginInterface
{
	public interface IPluginContext
	{
		event EventHandler LiveViewTransformChanged;
		event EventHandler<RenderOverlayEventArgs> LiveViewRenderOverlay;
		event EventHandler<KeyEventArgs> LiveViewKeyDown;
		event EventHandler<KeyEventArgs> LiveViewKeyUp; 

		float LiveViewAngle { get; }
		float LiveViewZoomfactor { get; }
		bool LiveViewHFlip { get; }
		bool LiveViewVFlip { get; }

		PointF DataPointFromWindowPoint(PointF p);
		PointF WindowPointFromDataPoint(PointF p);
		Size LiveViewSize { get; }
		PointF LiveViewOrigin { get; }

		void SetMenuEnabled(string tabName, bool enabled);

		void SetMenuItemEnabled(string itemName, bool enabled);
		void RemoveMenuItem(string itemName);

		void ClearMenu(string tabName, string groupName);

		IMenuTextBox AddMenuTextBox(string tabName, string groupName, string controlName);

		IMenuLabel AddMenuLabel(string tabName, string groupName, string controlName);

		IMenuButton AddMenuButton(string tabName, string groupName, string controlName);

		IMenuSliderButton AddMenuButtonSlider(string tabName, string groupName, string controlName);
		IMenuAbsSliderButton AddMenuButtonAbsoluteSlider(string tabName, string groupName, string controlName);

		IMenuListButton AddMenuButtonList(string tabName, string groupName, string controlName);

		IMenuCheckBox AddMenuCheckBox(string tabName, string groupName, string controlName);

		IMenuComboBox AddMenuComboBox(string tabName, string groupName, string controlName);

		IMenuContainer AddMenuContainer(string tabName, string groupName, string controlName);

		Panel AddMenuPanel(string tabName, string groupName, string controlName);

		VideoCaptureDevice Device { get; }

		event EventHandler DeviceChange;
		event EventHandler DeviceChanged;

		string ProgramPath { get; }

		Control MainForm { get; }
		Control LiveView { get; }

		IPlugin SetCapture(IPlugin plugin);
		IPlugin CapturedPlugin { get; }

		void SaveImage(Bitmap img, string filename);
		DialogResult ShowSaveImageDialog(ref string filename);

		/// <summary>
		/// Plugin's constructor calls this once for each public property marked with
		/// ExternalValueAttribute, passing the property, itself as ctx, and the key
		/// TypeName.PropertyName.
		/// </summary>
		void SetExternalValue(string name, System.Reflection.PropertyInfo info, object ctx);
		void SetExternalValue(string name, object value);
		object GetExternalValue(string name);
	}
}
