/*
 * Menu button with a double-valued slider range and value, plus auto-switch members.
 */
using System;

namespace PluginInterface
{
	public interface IMenuAbsSliderButton : IMenuButton, IMenuBaseItem, IMenuSwitchInterface
	{
		event EventHandler ValueChanged;
		double Minimum { get; set; }
		double Maximum { get; set; }
		double Value { get; set; }
	}
}
