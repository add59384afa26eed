/*
 * Button with an IItemCollection list, selection by item or index, per-index checking, a
 * multi-select flag, and selection, check and click events.
 */
using System;

namespace PluginInterface
{
	public interface IMenuListButton : IMenuButton, IMenuBaseItem
	{
		 event EventHandler SelectedIndexChanged;
		 event EventHandler ItemCheck;
		 event EventHandler ItemClick;

		 void SetItemChecked(int index, bool _checked);

		 IItemCollection Items { get; }
		 object SelectedItem { get; set; }
		 int SelectedIndex { get; set; }
		 void UpdateCollection();
		 bool MultiSelectEnabled { get; set; }
	}
}
