/*
 * Exposes a render target's pixel size, data format and associated texture, all get-only.
 */
using System.Drawing;

namespace Rendering
{
    public interface IRendertarget
    {
        Size Size
        {
            get;
        }

        eTextureFormat Format
        {
            get;
        }

        ITexture Texture
        {
            get;
        }
    }
}
