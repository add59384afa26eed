/*
 * Side of a menu button where its image sits, used by IMenuButton.ButtonImagePosition.
 */
namespace PluginInterface
{
    public enum ImagePosition
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3
    }
}
