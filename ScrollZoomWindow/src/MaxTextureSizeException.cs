using System;

namespace ScrollZoomWindow
{
    /// <summary>
    /// A texture for the frame could not be created at the size asked for.
    /// </summary>
    public class MaxTextureSizeException : Exception
    {
        public MaxTextureSizeException(Exception inner)
            : base("The frame exceeds the maximum texture size.", inner)
        {
        }
    }
}
