/*
 * Menu combo box exposing WinForms items, selection by item or index, and a tag.
 */
using System;
using System.Windows.Forms;

namespace PluginInterface
{
	public interface IMenuComboBox : IMenuBaseItem
	{
		event EventHandler SelectedIndexChanged;
		ComboBox.ObjectCollection Items { get; }
		object SelectedItem { get; set; }
		int SelectedIndex { get; set; }
		object Tag { get; set; }
	}
}
