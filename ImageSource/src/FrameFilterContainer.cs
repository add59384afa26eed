/*
 * Acts as a pass-through frame filter that shows each incoming frame to subscribers rather than
 * changing it. It accepts a default FrameType and declares its output type equal to its input
 * type. In Transform it wraps the source frame's pointer, width, height and FourCC in an
 * ImageDescriptor and raises that through ImageAvailable.
 */
using System;
using System.Collections;
using BRARERIX.Image;
using BRARERIX.Imaging;

namespace ImageSource
{
    public class FrameFilterContainer : FrameFilterImpl
    {
        public override void GetSupportedInputTypes(ArrayList frameTypes)
        {
            frameTypes.Add(new FrameType());
        }

        public override bool GetTransformOutputTypes(FrameType inType, ArrayList outTypes)
        {
            // The output type is the input type itself, so no format conversion is requested.
            outTypes.Add(inType);
            return true;
        }

        public override void NotifyStart(FrameType inType, FrameType outType)
        {
            base.NotifyStart(inType, outType);
        }

        public override void NotifyStop()
        {
            base.NotifyStop();
        }


        public override unsafe bool Transform(IFrame src, IFrame dest)
        {
            // When the destination has no buffer, no event is raised; otherwise handlers run
            // synchronously on the thread that calls Transform. Every path returns false, and dest
            // is never written.
            if (dest.Ptr == IntPtr.Zero)
            {
                return false;
            }
            if (this.ImageAvailable != null)
            {
                ImageDescriptor desc = ImageDescriptor.Adapt(
                    src.GetIntPtr(),
                    src.FrameType.Width, src.FrameType.Height, src.FrameType.FourCC);
                ImageAvailable(this,
                    new ImageReadyEventArgs(desc));
            }

            return false;
        }

        public event EventHandler<ImageReadyEventArgs> ImageAvailable;


        private void SwapBuffers(ref IFrame tmpSrc, ref IFrame tmpDest)
        {
            IFrame tmp = tmpSrc;
            tmpSrc = tmpDest;
            tmpDest = tmp;
        }
    }
}
