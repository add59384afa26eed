using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Rendering
{
    /// <summary>
    /// Handle is the pivot point used when positioning the texture. Setting AutoMidHandle moves
    /// that pivot to the texture centre.
    /// </summary>
    public interface ITexture
    {
        /// <summary>
        /// lock/unlock/update the content of the texture
        /// </summary>
        void UpdateContent(IntPtr ptr, Size size, int stride);

        /// <summary>
        /// use a bitmap to update the texture content
        /// note, the bitmap size must equal the texture size
        /// </summary>
        void UpdateContent(Bitmap image);

        Size Size { get; }
        PointF Handle { get; set; }
        /// <summary>
        /// The value is write-only, so it cannot be read back. Read Handle instead.
        /// </summary>
        bool AutoMidHandle { [param: MarshalAs(UnmanagedType.U1)] set; }

        /// <summary>
        /// Frees the texture's resources. After this call the texture must not be used.
        /// </summary>
        void Free();
    }
}
