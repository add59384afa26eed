namespace PluginDrawing
{
    using System;
    using System.Drawing;
    using Rendering;

    public abstract class DrawingObject : IDisposable
    {
        PointF _location =new PointF(0,0);
        SizeF _size = new SizeF(1,1);

        #region Public fields

        public PointF RelativeLocation { get; set; }
        // Indicates if an update of the resource is needed.
        public bool NeedUpdate { get; protected set; }
        // Indicates that the texture will reloaded every frame.
        public bool AutoReload { get; set; }
        // Indicates if the location is locked.
        public bool LockLocation { get; set; }
        // The mode for transforming the object.
        public FilterMode Filter { get; set; }
        // The Transparency for this object.
        public float Alpha { get; set; }
        // Tint color for texture.
        public Color Color { get; set; }
        // Display scaling factor.
        public virtual SizeF Scaling { get; set; }

        #endregion

        #region Public properties

        public SizeF Size
        {
            get { return _size; }
            set
            {
                _size = new SizeF(System.Math.Max(2, System.Math.Min(4096, value.Width)),
                                  System.Math.Max(2, System.Math.Min(4096, value.Height)));
            }
        }

        public PointF Location
        {
            get { return _location; }
            set
            {
                _location = new PointF(System.Math.Max(0, value.X),
                                       System.Math.Max(0, value.Y));
            }
        }

        #endregion

        #region Abstract methods

        // Create rendering resources. Must be called from an appropriate GPU thread.
        // The return value is to be used to allow 'immutable' style object creation
        public abstract DrawingObject UpdateResource(IRenderer r);

        // Draw the object at the specified locaction.
        public abstract void Draw(IRenderer r, bool selected);

        #endregion

        #region IDisposable implementations

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
