/*
 * Clickable menu button with image and its position, a tag, a checked state and an
 * AutoCheckOnClick flag.
 */
using System;
using System.Drawing;

namespace PluginInterface
{
	public interface IMenuButton : IMenuBaseItem
	{
		event EventHandler Click;
		Image Image { get; set; }
		object Tag { get; set; }
		bool AutoCheckOnClick { get; set; }
		bool Checked { get; set; }
		ImagePosition ButtonImagePosition { get; set; }
	}
}
