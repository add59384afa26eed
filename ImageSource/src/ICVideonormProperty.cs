/*
 * Exposes the device's video norm as a single-element property whose value is picked from a list
 * of norm names. The constructor creates the Value element first and then adds the list interface
 * to the element's interface list, because the interface reads the element in its own constructor.
 * The interface caches norm names from _source.IC; writing Value checks the name, raises a
 * cancellable change event, stops live video, writes the norm, refreshes the VideoFormat list
 * interface and restarts live video. That refresh is the only link between the two properties, so
 * it must stay before live video resumes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BRARERIX.Imaging;

namespace ImageSource
{
    public class ICVideonormProperty : ICProperty
    {
        public ICVideonormProperty(ICImageSource source)
            : base(source, PropertyID.VideoNorm, Guid.Parse("{c12d0071-8035-432b-88ec-dc47e1390d8b}"))
        {
            // Handed to the element while still empty; the interface added below is seen through
            // the element because it holds this same list.
            var intfs = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>()
            {
                new ICPropertyElement(this, PropertyElementID.Value, intfs, Guid.Parse("{e68a7780-87f8-465b-acc7-cc9a97436de2}"))
            };

            intfs.Add(new VideonormListInterface(Elements.First() as ICPropertyElement));
        }

        class VideonormListInterface : ICPropertyInterface, ListValueInterface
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

            public VideonormListInterface(ICPropertyElement element)
                : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = Guid.Parse("{c3712a38-b35f-48b5-a84a-f4a51452d3c1}");
                element.Name = "Videonorm";
                _source = (element.Property as ICProperty).Source;
                // Update loads the norm list and, through Reset, writes the first norm to the
                // device when one is valid.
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

                    // Exact, case-sensitive match against the cached names; an empty list rejects
                    // every value.
                    if (_values.Contains(value) == false)
                        throw new Exception("Videonorm does not Exist");

                    var args = OnPropertyChange();
                    // A handler may cancel before anything changes on the device or in _value.
                    if (args.Cancel)
                        return;

                    //Stop Live if running
                    bool running = _source.LiveVideoRunning;
                    // Live video is stopped only if it was running and restarted only in that
                    // case.
                    if (running)
                        _source.StopLive();

                    _value = value;

                    //Set property value
                    _source.IC.VideoNorm = _value;

                    //If a video norm was set, "VideoFormat" might have a different value list
                    //-> update PropertyInterface
                    if (_source.Properties != null)
                    {
                        // Properties can be null while the property set is still being built, for
                        // example during construction, so each lookup step is guarded and a
                        // missing property, element or interface just skips the refresh.
                        var videoFormatProp = _source.Properties.FirstOrDefault(p => p.ID == PropertyID.VideoFormat);
                        if (videoFormatProp != null)
                        {
                            var element = videoFormatProp.Elements.FirstOrDefault(e => e.ID == PropertyElementID.Value);
                            if (element != null)
                            {
                                var intf = element.Interfaces.FirstOrDefault(i => i.ID == PropertyInterfaceID.MapStrings);
                                // Update on the VideoFormat list reloads its names and may reset
                                // its value, which writes to the device again.
                                if (intf != null)
                                    intf.Update();
                            }
                        }
                    }
                    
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
                if (_source.DeviceValid && _source.IC.VideoNormAvailable)
                {
                    _values = _source.IC.VideoNorms.Select<VideoNorm, string>(norm => norm.Name).ToList();
                    // The first norm listed by the device is the default; Reset assigns it through
                    // the Value setter, so the change event fires and the VideoFormat refresh
                    // runs.
                    _default = _source.IC.VideoNorms[0].Name;
                    Reset();
                }
            }

            public override void Reset()
            {
                // Reset follows the same path as any other assignment, including validation, the
                // cancellable event and the live video stop and restart.
                Value = Default;
            }
        }
    }
}
