/*
 * Menu button with integer slider bounds and value, plus auto-switch members.
 */
using System;

namespace PluginInterface
{
	public interface IMenuSliderButton : IMenuButton, IMenuBaseItem, IMenuSwitchInterface
	{
		event EventHandler ValueChanged;
		int Minimum { get; set; }
		int Maximum { get; set; }
		int Value { get; set; }
	}
}
