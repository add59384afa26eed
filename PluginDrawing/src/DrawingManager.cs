/*
 * Keeps a shared, ordered list of drawing objects that are overlaid on the live view, plus the
 * currently selected object. The list order is the drawing order: objects are drawn first to last,
 * so later ones cover earlier ones. Pick searches from the end and moves the hit object to the
 * end, which brings it to the front. A single lock guards list changes and the selection.
 * OnStoreRelativePositions and OnRestoreFromRelativeLocation work as a pair around a change of
 * video format, and Render draws nothing between the two calls.
 */
namespace PluginDrawing
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using Rendering;

    public static class DrawingManager
    {
        /// <summary>
        /// Guards _objects and _selectedObj. Monitor locks are reentrant, so SelectedObject can be
        /// read while this lock is already held.
        /// </summary>
        static readonly object lockObj = new object();
        static List<DrawingObject> _objects = new List<DrawingObject>();
        static DrawingObject _selectedObj = null;
        /// <summary>
        /// Render reads this without the lock, so it is volatile. It is false between
        /// OnStoreRelativePositions and OnRestoreFromRelativeLocation.
        /// </summary>
        static volatile bool overlayEnabled = true;

        /// <summary>
        /// The bitmap is loaded before the lock is taken, so a bad file throws before the list
        /// changes. A new object goes to the end of the list and is therefore drawn on top.
        /// </summary>
        public static ImageDrawingObject CreateImageDrawingObj(string filename)
        {
            var imageObj = new ImageDrawingObject(filename);
            lock (lockObj)
            {
                _objects.Add(imageObj);
            }
            return imageObj;
        }

        public static DrawingObject SelectedObject
        {
            get
            {
                lock (lockObj)
                {
                    return _selectedObj;
                }
            }
            set
            {
                lock (lockObj)
                {
                    _selectedObj = value;
                }
            }
        }

        public static void Render(IRenderer r)
        {
            if (!overlayEnabled) { return; }
            // For a GDI renderer, no resource update is done here, because ImageDrawingObject.Draw
            // makes its own texture for that case.
            if (r is PluginInterface.GDIRenderer )
            {
                r.Filter = FilterMode.None;
                r.Blending = BlendMode.Alpha;
                foreach (var dObj in _objects)
                {
                    dObj.Draw(r, dObj == SelectedObject);
                }
            }
            else
            {


                // For other renderers, objects flagged NeedUpdate get their GPU resources before
                // they are drawn. This runs under the lock so the list cannot change during the
                // loop.
                lock (lockObj)
                {
                    r.Filter = FilterMode.None;
                    r.Blending = BlendMode.Alpha;
                    foreach (var dObj in _objects)
                    {
                        if (dObj.NeedUpdate)
                            dObj.UpdateResource(r);
                        dObj.Draw(r, dObj == SelectedObject);
                    }
                }
            }
        }

        /// <summary>
        /// Scales the saved fractions back to pixels of the current format. For example, (0.25,
        /// 0.5) at 1280x720 gives (320, 360). The Location setter then clamps any negative
        /// coordinate to 0.
        /// </summary>
        public static void OnRestoreFromRelativeLocation()
        {
            Size size = PluginDrawing.UnsafeContext.Device.VideoFormatCurrent;

            foreach (DrawingObject da in _objects)
            {
				da.Location = new PointF( da.RelativeLocation.X * size.Width ,
                                          da.RelativeLocation.Y * size.Height);
            }
            overlayEnabled = true;
        }

        /// <summary>
        /// Turns the overlay off first so Render skips drawing while positions are in flux. It then
        /// saves each Location as a fraction of the frame: (160, 120) in 640x480 becomes (0.25,
        /// 0.25).
        /// </summary>
        public static void OnStoreRelativePositions()
        {
        	overlayEnabled = false;
            Size size = PluginDrawing.UnsafeContext.Device.VideoFormatCurrent ;
            
            foreach (DrawingObject da in _objects)
            {
				da.RelativeLocation =   new PointF(   da.Location.X / size.Width,
                                                      da.Location.Y / size.Height);
            }
        }
        /// <summary>
        /// A null object, or one not in the list, is ignored, so a second delete does not dispose
        /// the object again.
        /// </summary>
        public static void DeleteObject(DrawingObject obj)
        {
            lock (lockObj)
            {
                if (obj != null && _objects.Contains(obj))
                {
                    _objects.Remove(obj);
                    obj.Dispose();
                }
            }
        }

        /// <summary>
        /// Converts the window point to data coordinates and tests a 1x1 rectangle there against
        /// each object's bounds. It returns null when nothing is hit and does not change
        /// SelectedObject.
        /// </summary>
        public static DrawingObject Pick(Point p)
        {
            lock (lockObj)
            {
                PointF q = PluginDrawing.UnsafeContext.DataPointFromWindowPoint(p);
                RectangleF pRect = new RectangleF(q.X, q.Y, 1, 1);
                int hitDrawingObjId = -1;
                // Searches from the end so that the topmost object wins. With [A, B, C] where both
                // A and C are hit, C is returned.
                for (int i = _objects.Count - 1; i >= 0; i--)
                {
                    DrawingObject dObj = _objects[i];
                    RectangleF rObj = new RectangleF(dObj.Location, dObj.Size);
                    if (rObj.IntersectsWith(pRect))
                    {
                        hitDrawingObjId = i;
                        break;
                    }
                }

                // Moves the hit object to the end of the list so it is drawn last and found first
                // next time. With [A, B, C] and only B hit, the list becomes [A, C, B].
                if (hitDrawingObjId >= 0)
                {
                    DrawingObject hitObj = _objects[hitDrawingObjId];
                    _objects.RemoveAt(hitDrawingObjId);
                    _objects.Add(hitObj);
                    return hitObj;
                }
                else
                    return null;
            }
        }
    }
}
