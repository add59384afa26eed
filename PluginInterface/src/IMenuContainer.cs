/*
 * Menu item holding other items, added singly or by array, removed or cleared, with layout flags.
 */
namespace PluginInterface
{
    public interface IMenuContainer : IMenuBaseItem
    {
        void AddItem(IMenuBaseItem item);
        void AddItems(IMenuBaseItem[] items);
        void RemoveItem(IMenuBaseItem item);
        void ClearItems();
        bool VerticalLayout { get; set; }

        bool CenterAlignmentEnabled { get; set; }
    }
}
