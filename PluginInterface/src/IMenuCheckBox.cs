/*
 * Menu check box exposing its checked state and a change event.
 */
using System;

namespace PluginInterface
{
	public interface IMenuCheckBox : IMenuBaseItem
	{
		event EventHandler CheckedChanged;
		bool Checked { get; set; }
	}
}
