/*
 * Serves as the base for property interfaces, holding the owning element, the ID, the name, the
 * GUID and four update events. Subclass setters call OnPropertyChange first, check Cancel on the
 * returned arguments, and raise OnPropertyChanged once the new value is applied. Before the
 * before-change handlers run, OnPropertyInvalid may veto the change when the source's IsSony13MP
 * flag is set and its current video format is wider than 2000 pixels.
 */
using System;
using System.Drawing;
using System.Linq;

namespace ImageSource
{
    public abstract class ICPropertyInterface : PropertyInterface
    {
        public abstract bool Available { get; }

        public abstract bool ReadOnly { get; }

        public PropertyElement Element { get; private set; }

        public abstract void Update();

        public abstract void Reset();

        public PropertyInterfaceID ID { get; private set; }

        public string Name { get; protected set; }

        public Guid Guid { get; protected set; }

        public event EventHandler<PropertyUpdateEventArgs> PropertyInvalid;

        public event EventHandler<PropertyUpdateEventArgs> PropertyBeforeChange;

        public event EventHandler<PropertyUpdateEventArgs> PropertyChanging;

        public event EventHandler<PropertyUpdateEventArgs> PropertyChanged;

        public ICPropertyInterface(PropertyElement element, PropertyInterfaceID id)
        {
            ID = id;
            // Name starts as the enum's text, and subclasses may replace it.
            Name = ID.ToString();
            Element = element;
        }

        protected void OnPropertyInvalid(PropertyUpdateEventArgs e)
        {
            // No check applies to unknown or frame-rate properties, nor to the video format, which
            // stays free to leave a wide format.
            if (Element.Property.ID == PropertyID.Unknown || Element.Property.ID == PropertyID.Framerate || Element.Property.ID == PropertyID.VideoFormat)
            {
                return;
            }
            ICProperty icProp = (ICProperty)Element.Property;
            ICImageSource source = icProp.Source;

            // Without a PropertyInvalid subscriber, no check is made and e is left untouched.
            if(PropertyInvalid != null)
            {
                if(source.IsSony13MP)
                {
                    try
                    {
                        // Reads the current VideoFormat value through the first interface of its
                        // first element.
                        ListValueInterface videoFormat = source.Properties
                            .FirstOrDefault(p => p.ID == PropertyID.VideoFormat).Elements.First().Interfaces.First() as ListValueInterface;

                        // For "FMT (2592x1944)", the second token loses its first and last
                        // characters to give "2592x1944", which splits into a width of 2592 and a
                        // height of 1944.
                        string[] texts = videoFormat.Value.Split(' ');
                        if (texts.Length > 1)
                        {
                            texts[1] = texts[1].Substring(1, texts[1].Length - 2);
                            texts = texts[1].Split('x');
                            if (texts.Length > 1)
                            {
                                Size size = new Size(Convert.ToInt32(texts[0]), Convert.ToInt32(texts[1]));
                                // A width above 2000 raises PropertyInvalid and cancels the
                                // change; narrower formats leave it allowed.
                                if (size.Width > 2000)
                                {
                                    PropertyInvalid(this, new PropertyUpdateEventArgs(Element.Property.ID, Element.ID, ID));
                                    e.Cancel = true;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        protected PropertyUpdateEventArgs OnPropertyChange()
        {
            PropertyUpdateEventArgs e = new PropertyUpdateEventArgs(Element.Property.ID, Element.ID, ID);
            // The width check runs first, so PropertyBeforeChange handlers may find Cancel already
            // set and can also set it themselves.
            OnPropertyInvalid(e);

            if (PropertyBeforeChange != null)
            {
                PropertyBeforeChange(this, e);
            }

            return e;
        }

        protected void OnPropertyChanging()
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyUpdateEventArgs(Element.Property.ID, Element.ID, ID));
            }
        }

        protected void OnPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyUpdateEventArgs(Element.Property.ID, Element.ID, ID));
            }
        }

    }
}
