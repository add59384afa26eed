/*
 * Exposes a camera's video format as a property with one value element, whose single string-list
 * interface lets callers pick a format by name. When the interface is built, it reads the device's
 * format descriptions, builds a list of candidate formats, stores them as VideoFormat records on
 * the owning property, and resets the selection to the first one. Setting a value checks it
 * against that list and raises a cancellable change event. It then stops live video if running,
 * applies the format to the device, refreshes the framerate property's string list, restarts live
 * video and raises the changed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageSource
{
    public class ICVideoformatProperty : ICProperty, VideoFormatProperty
    {
        private static Guid VideoFormatItemGuid = Guid.Parse("{4E61329E-0D6B-4CB6-9FB4-4D5C6DFFA593}");
        private static Guid VideoFormatElementGuid = Guid.Parse("{AA746763-3EAC-44E9-A4C2-3AB514400170}");
        private static Guid VideoFormatItfGuid = Guid.Parse("{E69469C8-C17E-4B0C-BB4D-0C427927AB7E}");
        /// <summary>
        /// Rebuilt by each Update of the list interface while the device is valid.
        /// </summary>
        public IEnumerable<VideoFormat> Formats { get; set; }
        public ICVideoformatProperty(ICImageSource source)
            : base(source, PropertyID.VideoFormat, VideoFormatItemGuid)
        {
            // The list starts empty and is passed to the element, then filled once the element
            // exists, because the list interface's constructor needs that element.
            List<PropertyInterface> interfaces = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>()
            {
                new ICPropertyElement(this, PropertyElementID.Value, interfaces, VideoFormatElementGuid)
            };

            interfaces.Add(new VideoFormatListInterface(Elements.First() as ICPropertyElement));
        }

        private class VideoFormatListInterface : ICPropertyInterface, ListValueInterface
        {
            ICImageSource _source;
            private string _value;
            private string _default;
            private List<string> _values;

            public VideoFormatListInterface(ICPropertyElement element)
                : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = ICVideoformatProperty.VideoFormatItfGuid;
                element.Name = "Videoformat";

                _source = (element.Property as ICProperty).Source;
                // Running Update here means a valid device gets its default format applied as soon
                // as the property is built, through Reset and the Value setter.
                Update();
            }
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
                        // If the device is invalid, or the validity check itself throws, the
                        // assignment is silently ignored and the current value is kept.
                        if (!_source.DeviceValid)
                            return;
                    }
                    catch
                    {
                        return;
                    }

                    // Only names produced by the most recent Update are accepted.
                    if (!_values.Contains(value))
                    {
                        throw new Exception("Videoformat does not Exist");
                    }

                    // Handlers can cancel before anything on the device is touched.
                    PropertyUpdateEventArgs args = OnPropertyChange();
                    if (args.Cancel)
                        return;

                    // Live video is stopped around the format change and restarted only if it was
                    // running before.
                    bool wasLive = _source.LiveVideoRunning;
                    if (wasLive)
                    {
                        _source.StopLive();
                    }

                    _source.IC.VideoFormat = value;
                    _value = value;

                    // Available framerates depend on the format, so the framerate property's
                    // string list is refreshed after the new format is set. A missing property,
                    // element or interface simply skips this step.
                    if (_source.Properties != null)
                    {
                        var framerateprop = _source.Properties.FirstOrDefault(p => p.ID == PropertyID.Framerate);
                        if (framerateprop != null)
                        {
                            var framerateelement = framerateprop.Elements.FirstOrDefault(e => e.ID == PropertyElementID.Value);
                            if (framerateelement != null)
                            {
                                var framerateinterface = framerateelement.Interfaces.FirstOrDefault(i => i.ID == PropertyInterfaceID.MapStrings);
                                if (framerateinterface != null)
                                {
                                    framerateinterface.Update();
                                }
                            }
                        }
                    }

                    // Raised after the device has the new format but before live video is
                    // restarted.
                    OnPropertyChanging();

                    if (wasLive)
                    {
                        _source.StartLive();
                    }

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
                    // Returns a copy, so callers cannot alter the internal list.
                    return _values.ToList();
                }
            }

            /// <summary>
            /// An equality comparer built from delegates. With the one-argument constructor every
            /// hash is 0, so Distinct falls back to calling the equality delegate against earlier
            /// kept items.
            /// </summary>
            public class LambdaComparer<T> : IEqualityComparer<T>
            {
                private readonly Func<T, T, bool> _lambdaComparer;
                private readonly Func<T, int> _lambdaHash;

                public LambdaComparer(Func<T, T, bool> lambdaComparer) :
                    this(lambdaComparer, o => 0)
                { }

                public LambdaComparer(Func<T, T, bool> lambdaComparer, Func<T, int> lambdaHash)
                {
                    if (lambdaComparer == null)
                        throw new ArgumentNullException("lambdaComparer");
                    if (lambdaHash == null)
                        throw new ArgumentNullException("lambdaHash");

                    _lambdaComparer = lambdaComparer;
                    _lambdaHash = lambdaHash;
                }

                public bool Equals(T x, T y)
                {
                    return _lambdaComparer(x, y);
                }

                public int GetHashCode(T obj)
                {
                    return _lambdaHash(obj);
                }
            }

            public override void Update()
            {
                if (_source.DeviceValid)
                {
                    var prop = (Element.Property as ICVideoformatProperty);
                    // Each device format is mapped to a VideoFormat record, taking the vertical
                    // binning factor and the frame type's name.
                    prop.Formats = this.StandardVideoFormats.Select((BRARERIX.Imaging.VideoFormat fmt) =>
                    {
                        return new VideoFormat()
                        {
                            BinningFactor = fmt.BinningFactorVertical,
                            Width = fmt.Width,
                            Height = fmt.Height,
                            Name = fmt.FrameType.Name,
                            BitsPerPixel = fmt.BitsPerPixel
                        };
                    }).ToList();

                    // Because the list is sorted by area within each description and deduplicated
                    // in order, the default is the smallest-area format of the first description
                    // that contributed.
                    _default = prop.Formats.FirstOrDefault().Name;
                    _values = (from fmt in prop.Formats select fmt.Name).ToList();

                    // Reset goes through the Value setter, so every successful Update reapplies
                    // the default to the device and fires the change events.
                    Reset();
                }
            }
            public override void Reset()
            {
                Value = Default;
            }

            private List<BRARERIX.Imaging.VideoFormat> StandardVideoFormats
            {
                get
                {
                    // Collects the frame sizes of the device's own formats that are at least 1024
                    // wide. These are then deduplicated by width and height.
                    IEnumerable<System.Drawing.Size> sizes = _source.IC.VideoFormats.Where((BRARERIX.Imaging.VideoFormat fmt) =>
                    {
                        return fmt.Width >= 1024;
                    }).Select((BRARERIX.Imaging.VideoFormat fmt) =>
                    {
                        return fmt.FrameType.Size;
                    });

                    sizes = sizes.Distinct(new LambdaComparer<System.Drawing.Size>((System.Drawing.Size x, System.Drawing.Size y) => { return (x.Width == y.Width && x.Height == y.Height); }));

                    // Common resolutions that are also tried against every description, alongside
                    // the device's own sizes.
                    List<System.Drawing.Size> standardSizes = new List<System.Drawing.Size>() {
                        new System.Drawing.Size(640, 480),
                        new System.Drawing.Size(1024, 768),
                        new System.Drawing.Size(1280, 720),
                        new System.Drawing.Size(1280, 960),
                        new System.Drawing.Size(1600, 1200),
                        new System.Drawing.Size(1920, 1080),
                        new System.Drawing.Size(2048, 1536),
                        new System.Drawing.Size(2560, 1920)
                    };

                    List<BRARERIX.Imaging.VideoFormat> formats = new List<BRARERIX.Imaging.VideoFormat>();
                    var descs = _source.IC.VideoFormatDescs;
                    List<BRARERIX.Imaging.VideoFormat> descFormats = new List<BRARERIX.Imaging.VideoFormat>();
                    foreach (var desc in descs)
                    {
                        descFormats.Clear();

                        // When any description offers RGB32, the RGB24 and BY8 descriptions
                        // contribute nothing.
                        if (descs.Any<BRARERIX.Imaging.VideoFormatDesc>(d => d.Subtype == BRARERIX.Imaging.MediaSubtypes.RGB32) && (desc.Subtype == BRARERIX.Imaging.MediaSubtypes.RGB24 || desc.Subtype == BRARERIX.Imaging.MediaSubtypes.BY8))
                        {
                            continue; //Null RGB24 and BY8
                        }

                        // Only descriptions with no binning and no skipping on either axis
                        // contribute formats. All others are passed over.
                        if (desc.BinningFactorHorizontal == 1 && desc.BinningFactorVertical == 1 && desc.SkippingFactorHorizontal == 1 && desc.SkippingFactorVertical == 1)
                        {
                            // Sizes from both sources are kept only where the description accepts
                            // them, so the same size can appear twice here. Repeats are removed by
                            // name at the end.
                            descFormats.AddRange(sizes.Where(size => desc.IsValidSize(size))
                                .Select(size => desc.CreateVideoFormat(size))
                                .ToArray());

                            descFormats.AddRange(standardSizes.Where(size => desc.IsValidSize(size))
                                .Select(size => desc.CreateVideoFormat(size))
                                .ToArray());

                            var max = desc.MaxSize;

                            // Ensures each contributing description offers at least its full
                            // resolution, adding it only if no candidate already matches it.
                            if (!descFormats.Any(size => size.Width == desc.MaxSize.Width && size.Height == desc.MaxSize.Height))
                            {
                                descFormats.Add(desc.CreateVideoFormat(desc.MaxSize));
                            }

                            // Orders by pixel count, ascending. For example, 640x480 (307200)
                            // comes before 1024x768 (786432), which comes before 1280x720
                            // (921600).
                            descFormats.Sort(delegate (BRARERIX.Imaging.VideoFormat a, BRARERIX.Imaging.VideoFormat b)
                            {
                                return (a.Width * a.Height) - (b.Width * b.Height);
                            });

                            formats.AddRange(descFormats.ToArray());
                        }
                    }

                    // Distinct keeps the first format with each name, so the order built above is
                    // preserved and later same-named formats are dropped.
                    return formats.Distinct(new LambdaComparer<BRARERIX.Imaging.VideoFormat>((BRARERIX.Imaging.VideoFormat x, BRARERIX.Imaging.VideoFormat y) => { return x.Name == y.Name; })).ToList();
                }
            }
        }
    }
}
