/*
 * Exposes the device's input channel as a single-element property whose value is picked from a
 * list of channel names. The constructor creates the Value element first and then adds the list
 * interface to the element's interface list, because the interface reads the element in its own
 * constructor. The interface caches channel names from _source.IC; writing Value checks the name,
 * raises a cancellable change event and stops live video around the device write, restarting it
 * afterwards.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BRARERIX.Imaging;

namespace ImageSource
{
    public class ICInputChannelProperty : ICProperty
    {
        public ICInputChannelProperty(ICImageSource source)
            : base(source, PropertyID.InputChannel, Guid.Parse("{71bf9495-76fe-4a3f-a54e-ad8847995c1e}"))
        {
            // Handed to the element while still empty; the interface added below is seen through
            // the element because it holds this same list.
            var intfs = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>()
            {
                new ICPropertyElement(this, PropertyElementID.Value, intfs, Guid.Parse("{360838e9-e480-43ef-abd3-10aef592b44e}"))
            };

            intfs.Add(new InputChannelListInterface(Elements.First() as ICPropertyElement));
        }


        class InputChannelListInterface : ICPropertyInterface, ListValueInterface
        {
            ICImageSource _source;
            string _value;
            string _default;
            List<string> _values = new List<string>();

            public override bool Available
            {
                get
                {
                    return true;
                }
            }

            public override bool ReadOnly
            {
                get
                {
                    return false;
                }
            }

            public InputChannelListInterface(ICPropertyElement element)
                : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = Guid.Parse("{21239306-21e9-44c8-89d9-84d9c552d511}");
                element.Name = "InputChannel";
                _source = (element.Property as ICProperty).Source;
                // Update loads the channel list and, through Reset, writes the first channel to
                // the device when one is valid.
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
                    try
                    {
                        // A false result or an exception from DeviceValid ignores the assignment
                        // silently and leaves _value unchanged.
                        if (_source.DeviceValid == false)
                            return;
                    }
                    catch
                    {
                        return;
                    }

                    // Exact, case-sensitive match against the cached names; if Update never loaded
                    // them, every value is rejected.
                    if (_values.Contains(value) == false)
                        throw new Exception("Input Channel does not Exist");

                    var args = OnPropertyChange();
                    // A handler may cancel before anything changes on the device or in _value.
                    if (args.Cancel)
                        return;

                    //Stop Live if running
                    bool running = _source.LiveVideoRunning;
                    // Live video is stopped only if it was running and restarted only in that
                    // case, so a stopped source stays stopped.
                    if (running)
                        _source.StopLive();

                    _value = value;

                    //Set property value
                    _source.IC.InputChannel = _value;

                    //Resume Live
                    if (running)
                        _source.StartLive();

                    OnPropertyChanged();
                }
            }

            public string Default
            {
                get
                {
                    return _default;
                }
            }

            public IEnumerable<string> Values
            {
                get
                {
                    // Returns a copy so callers cannot alter the cached list.
                    return _values.ToList();
                }
            }

            public override void Update()
            {
                if (_source.DeviceValid && _source.IC.InputChannelAvailable)
                {
                    _values = _source.IC.InputChannels.Select<InputChannel, string>(inputChannel => inputChannel.Name).ToList();
                    // The first channel listed by the device is the default; Reset then assigns it
                    // through the Value setter, so the change event fires and live video may be
                    // restarted.
                    _default = _source.IC.InputChannels[0].Name;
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
