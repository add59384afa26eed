/*
 * Wraps device properties of an ICImageSource as Property objects, each with a localized category
 * and a set of elements. One constructor builds everything from a VCDPropertyItem: the ID is
 * looked up in ICPropertyFactory.PropertyIDs by the item's GUID, and each VCDPropertyElement
 * becomes an ICPropertyElement. The other constructor serves virtual properties such as
 * ICFramerateProperty. That class builds its own single element and attaches a list interface that
 * maps the device's frame rates to strings. Setting that value goes through the base interface's
 * change events and stops live video around the rate change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BRARERIX.Imaging;
using Util;

namespace ImageSource
{
    /// <summary>
    /// This class represents a image source property for IC type Image Source,
    ///  all values are based on Imaging Control properties.
    /// </summary>
    public class ICProperty : Property, IDisposable
    {
        public ICImageSource Source { get; protected set; }
        public Guid Guid { get; private set; }
        public PropertyID ID { get; protected set; }
        public string Name { get; private set; }
        public string Category { get; private set; }
        public IEnumerable<PropertyElement> Elements { get; protected set; }
       
        /// <summary>
        /// Runs before the first ICProperty is created, so the category lookups below use
        /// Localization's resources.
        /// </summary>
        static ICProperty()
        {
            LocalizationManager.Resource = Localization.ResourceManager;
        }

        /// <exception cref="System.ArgumentNullException"/>
        public ICProperty(ICImageSource source, VCDPropertyItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException();
            }
            Guid = item.ItemGUID;
            Source = source;
            ID = ICPropertyFactory.PropertyIDs[item.ItemGUID];
            Name = ID.ToFriendlyString();
            // Finds the first category whose ID list contains this item's GUID and turns spaces
            // into underscores; e.g. key "A B" becomes "A_B" and is looked up as "Category_A_B".
            string category = source.IC.VCDPropertyItems.CategoryMap.ItemIDs.FirstOrDefault(
                i=>i.Value.Any(v=>v == item.ItemGUID)).Key.Replace(' ','_');
            string localized = LocalizationManager.GetString("Category_" + category);
            // Falls back to the underscored key when no localized text exists.
            if (!string.IsNullOrEmpty(localized))
            {
                Category = localized;
            }
            else
            {
                Category = category;
            }
            List<ICPropertyElement> list = new List<ICPropertyElement>();
            foreach (VCDPropertyElement e in item.Elements)
            {
                list.Add(new ICPropertyElement(this, e));
            }
            Elements = list;
        }

        public PropertyElement FindElement(PropertyElementID id)
        {
            // Returns the first element with that ID, or null when none matches.
            return Elements.FirstOrDefault(element => element.ID == id);
        }

        /// <summary>
        /// Used for properties that have no device item: the category is fixed to "Virtual", the
        /// name comes from the ID, and Elements are left for the subclass to set.
        /// </summary>
        public ICProperty(ICImageSource source, PropertyID id, Guid guid)
        {
            Guid = guid;
            Source = source;
            ID = id;
            Name = ID.ToFriendlyString();
            Category = "Virtual";
        }

        public void Dispose()
        {
        }        
    }

    public class ICFramerateProperty : ICProperty
    {
        public ICFramerateProperty(ICImageSource source)
            : base(source, PropertyID.Framerate, new Guid("{EEF737AF-D7ED-46E2-AD34-7790FB095458}"))
        {
            // The element receives this list while it is still empty. The interface is added
            // afterwards because its constructor needs that element, and it reaches Source through
            // it.
            List<PropertyInterface> interfaces = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>
            {
                new ICPropertyElement(this, 
                    PropertyElementID.Value, interfaces, new Guid("{27F458CC-15FD-4FD7-B968-9CABB71FC457}")), 
            };
            interfaces.Add(new FramerateListInterface(Elements.First() as ICPropertyElement));
        }

        private class FramerateListInterface : ICPropertyInterface, ListValueInterface
        {
            private ICImageSource _source;
            private string _value;
            private string _default;
            private List<string> _values;
            private Dictionary<string, float> _fpsDict;
            public override bool Available
            {
                get { return true; }
            }
            public override bool ReadOnly
            {
                get { return false; }
            }
            public FramerateListInterface(ICPropertyElement element)
                : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = new Guid("{2073909F-C0FC-4BAB-9724-078EFE771580}");
                element.Name = "Framerate";
                // The cast holds because the element was created above with this
                // ICFramerateProperty as its owner.
                _source = (element.Property as ICProperty).Source;
                // If the device is not valid or reports no frame rates, Update sets nothing, and
                // _values and _default stay null.
                Update();
            }
            public string Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    // When the device is invalid, or its DeviceValid check throws, the assignment
                    // silently does nothing.
                    try
                    {
                        if (!_source.DeviceValid)
                        {
                            return;
                        }
                    }
                    catch
                    {
                        return;
                    }
                    // Only strings produced by Update are accepted; any other value throws.
                    if (!_values.Contains(value))
                    {
                        throw new Exception("Framerate does not Exist");
                    }
                    // Lets handlers cancel the change before any device state is touched.
                    var e = OnPropertyChange();
                    if (e.Cancel)
                    {
                        return;
                    }
                    // Live video is stopped around the rate write and restarted only if it was
                    // running before.
                    bool live = _source.LiveVideoRunning;
                    if (live)
                    {
                        _source.StopLive();
                    }
                    _value = value;
                    // The string maps back to the float it came from, e.g. "30" to 30f.
                    _source.IC.DeviceFrameRate = _fpsDict[_value];
                    if (live)
                    {
                        _source.StartLive();
                    }
                    // Raised only after live video, if it was running, has been restarted.
                    OnPropertyChanged();
                }
            }
            public string Default
            {
                get { return _default; }
            }
            public IEnumerable<string> Values
            {
                // Returns a new list, so callers cannot alter _values.
                get { return _values.ToList(); }
            }
            public override void Update()
            {
                if (_source.DeviceValid && _source.IC.DeviceFrameRateAvailable)
                {
                    // Keys are each rate's ToString form, the same strings stored in _values, so
                    // the lookup in the Value setter matches.
                    _fpsDict = _source.IC.DeviceFrameRates.ToDictionary(fps => fps.ToString());
                    _values = _source.IC.DeviceFrameRates.Select(fps => fps.ToString()).ToList();
                    // The highest rate becomes the default; for example, rates 7.5, 15 and 30 give
                    // "30".
                    _default = _source.IC.DeviceFrameRates.Max().ToString();
                    // Reset goes through the Value setter, so each Update can stop and restart
                    // live video and raise the change events.
                    Reset();
                }
            }
            public override void Reset()
            {
                Value = Default;
            }
        }
    }
}
