using System.Drawing;

namespace Rendering
{
    /// <summary>
    /// A font created by a renderer (IRenderer.LoadFont).
    /// </summary>
    public interface IFont
    {
        string FontFamily { get; }
        int Height { get; }
        float Size { get; }
        FontStyle Style { get; }
    }

    /// <summary>
    /// A shader effect loaded by a renderer (IRenderer.LoadEffect).
    /// </summary>
    public interface IEffect
    {
    }

    /// <summary>
    /// The order matches the native renderer's blend modes, which start at 1.
    /// </summary>
    public enum BlendMode
    {
        AdditiveMask,
        Overwrite,
        Alpha,
        AdditiveGlow
    }

    /// <summary>
    /// The order matches the native renderer's filter modes, which start at 1.
    /// </summary>
    public enum FilterMode
    {
        None,
        Point,
        Linear
    }
}
