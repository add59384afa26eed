namespace Rendering
{
    /// <summary>
    /// TextureData Format
    /// </summary>
    public enum eTextureFormat
    {
        /// <summary>
        /// The order of members sets the underlying enum values. Insert new members only at the end
        /// if stored values must stay valid.
        /// </summary>
        RGB32, //A8R8G8B8 colors
        RGB24,
        RGB16,
        /// <summary>
        /// Holds one intensity channel per pixel.
        /// </summary>
        I8, // Intensity format for GDI+ compatibility
        YUV2, //YUV data 4:2:2  (DirectShow FourCC YUY2)
        UYVY, //UYVY data 4:2:2  (DirectShow FourCC UYVY)
    }

    public enum eTexturePool
    {
        Default,
        Managed,
        SystemMem,
    }

    public enum eTextureUsage
    {
        Static,
        Dynamic,
        Rendertarget
    }

    /// <summary>
    /// These values share names with eTextureUsage but not its order. Converting between the two by
    /// number maps the wrong member.
    /// </summary>
    public enum eTextureFlags
    {
        Rendertarget,
        Dynamic,
        Static
    }
}
