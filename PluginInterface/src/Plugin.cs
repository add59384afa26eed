/*
 * Abstract IPlugin base that stores the host context, registers marked properties as shared values
 * and forwards host mouse input to subscribers. Shared values are keyed by the runtime type name
 * plus a dot, both at registration and in SetExternalValue and GetExternalValue, so a plugin's own
 * values and its registered properties share one key space. The file also holds the overlay event
 * arguments, the export attribute carrying a load priority, and a typed value container.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace PluginInterface
{
	public abstract class Plugin : IPlugin
	{
		public event EventHandler<MouseEventArgs> LiveViewMouseMove;
		public event EventHandler<MouseEventArgs> LiveViewMouseClick;
		public event EventHandler<MouseEventArgs> LiveViewMouseDoubleClick;
		public event EventHandler<MouseEventArgs> LiveViewMouseDown;
		public event EventHandler<MouseEventArgs> LiveViewMouseUp;

		public IPluginContext Context { get; protected set; }

		public Plugin(IPluginContext ctx)
		{
			// UpdateContext is virtual, so a derived override runs here before the derived
			// constructor body has run.
			UpdateContext(ctx);

			// Registering extern values
			Type t = GetType();
			// GetType gives the runtime type, so a derived class Ruler with a marked property
			// Length is registered under the key Ruler.Length.
			IEnumerable<PropertyInfo> props = from prop in t.GetProperties() where prop.IsDefined(typeof(ExternalValueAttribute), false) select prop;

			foreach (var prop in props)
			{
				ctx.SetExternalValue(t.Name + "." + prop.Name, prop, this);
			}
		}

		public virtual void UpdateContext(IPluginContext context)
		{
			Context = context;
		}

		#region Events
		public void OnMouseMove(MouseEventArgs e)
		{
			// Each OnMouse method raises its event only when it has subscribers and passes
			// Context.MainForm as sender, so Context must already be set.
			if (LiveViewMouseMove != null)
			{
				LiveViewMouseMove(Context.MainForm, e);
			}
		}

		public void OnMouseClick(MouseEventArgs e)
		{
			if (LiveViewMouseClick != null)
			{
				LiveViewMouseClick(Context.MainForm, e);
			}
		}

		public void OnMouseDoubleClick(MouseEventArgs e)
		{
			if (LiveViewMouseDoubleClick != null)
			{
				LiveViewMouseDoubleClick(Context.MainForm, e);
			}
		}

		public void OnMouseDown(MouseEventArgs e)
		{
			if (LiveViewMouseDown != null)
			{
				LiveViewMouseDown(Context.MainForm, e);
			}
		}

		public void OnMouseUp(MouseEventArgs e)
		{
			if (LiveViewMouseUp != null)
			{
				LiveViewMouseUp(Context.MainForm, e);
			}
		}
		#endregion

		public void SetExternalValue(string name, object value)
		{
			// Same prefix as the constructor's registration: name Length in class Ruler becomes
			// Ruler.Length.
			Context.SetExternalValue(GetType().Name + "." + name, value);
		}

		public object GetExternalValue(string name)
		{
			return Context.GetExternalValue(GetType().Name + "." + name);
		}

		public virtual bool HasOverlay
		{
			get
			{
				return false;
			}
		}

		public virtual void OnLoad() { }
		public virtual void OnClose() { }
		public virtual void SetLanguage(string lang) { }

		public virtual void RenderOverlay(Bitmap image) { }
	}

	public class RenderOverlayEventArgs : EventArgs
	{
		public Rendering.IRenderer Renderer { get; private set; }

		public RenderOverlayEventArgs(Rendering.IRenderer renderer)
		{
			Renderer = renderer;
		}
	}

	public class PluginExportAttribute : Attribute
	{
		public PluginExportAttribute(int priorityIndex)
		{
			this.PriorityIndex = priorityIndex;
		}

		/// <summary>
		/// PluginManager.OnLoad sorts factories by this value in ascending order, so lower values
		/// are created and loaded first.
		/// </summary>
		public int PriorityIndex { get; private set; }
	}

	/// <summary>
	/// Priority indexes of the plugin kinds, passed to PluginExportAttribute. Measurement uses 0.
	/// </summary>
	public static class PluginType
	{
		public const int Drawing = 1;
		public const int Video = 2;
	}

	/// <summary>
	/// Marks a public plugin property that Plugin registers as a shared value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ExternalValueAttribute : Attribute
	{
	}

	/// <summary>
	/// Pairs a value with a Type fixed at construction; only Value can change later.
	/// </summary>
	public class ExternalValueContainer
	{
		public Type Type { get; private set; }
		public object Value { get; set; }

		public ExternalValueContainer(Type t, object value)
		{
			Type = t;
			Value = value;
		}
	}
}
