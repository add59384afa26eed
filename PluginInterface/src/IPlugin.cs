using System;
using System.Drawing;
using System.Windows.Forms;

namespace PluginInterface
{
	/// <summary>
	/// This interface must be implemented by all plugins.
	/// The methods are called by the main application for basic events. On those events
	/// the plugin can add menu buttons to the interface.
	/// </summary>
	public interface IPlugin
	{
		#region Mouse Events
		/// <summary>
		/// The Plugin base class raises these events with the main form as the sender.
		/// </summary>
		event EventHandler<MouseEventArgs> LiveViewMouseMove;
		event EventHandler<MouseEventArgs> LiveViewMouseClick;
		event EventHandler<MouseEventArgs> LiveViewMouseDoubleClick;
		event EventHandler<MouseEventArgs> LiveViewMouseDown;
		event EventHandler<MouseEventArgs> LiveViewMouseUp;

		/// <summary>
		/// The host calls these to forward live view mouse input. They raise the matching events.
		/// </summary>
		void OnMouseMove(MouseEventArgs e);
		void OnMouseClick(MouseEventArgs e);
		void OnMouseDoubleClick(MouseEventArgs e);
		void OnMouseDown(MouseEventArgs e);
		void OnMouseUp(MouseEventArgs e); 
		#endregion

		/// <summary>
		/// Called when the plugin UI buttons must be reinitialized. E.g. for a new
		/// video source. This method is also called once BEFORE OnLoad() is called. 
		/// </summary>
		/// <param name="context">current plugin context</param>
		void UpdateContext(IPluginContext context);

		/// <summary>
		/// Called when the plugin has been loaded.
		/// </summary>
		void OnLoad();

		/// <summary>
		/// Called when the program exits to unload plugins.
		/// </summary>
		void OnClose();

		/// <summary>
		/// Sets the user language for the plugin.
		/// </summary>
		/// <param name="lang">Three letter string of the 639-2 language code</param>
		void SetLanguage(string lang);

		/// <summary>
		/// Return true if overlay needs to be rendered (e.g. Filter is active)
		/// </summary>
		bool HasOverlay { get; }

		/// <summary>
		/// Called if OverlayHandler needs to be rendered
		/// (When IPlugin.HasOverlay == true)
		/// </summary>
		/// <param name="image">Image which will be displayed. Change it to render overlay!</param>
		void RenderOverlay(Bitmap image);

		/// <summary>
		/// Sets values which can shared between plugins
		/// </summary>
		/// <param name="name">Name of the value</param>
		/// <param name="value">Value</param>
		void SetExternalValue(string name, object value);

		/// <summary>
		/// Gets values which can shared between plugins
		/// </summary>
		/// <param name="name">Name of the value</param>
		object GetExternalValue(string name);
	}
}
