/*
 * Adapts the imaging library's VCD property elements and interfaces to the program's Property
 * model. An element maps its GUID to an element ID, chooses a display name with fallbacks, and
 * wraps each interface kind the element offers, sorted by interface ID. Each wrapper caches the
 * device values read in Update. Writes follow one pattern: skip an unchanged value, raise the
 * before-change event through OnPropertyChange and stop if it is cancelled, write to the device,
 * update the cache, then raise the changed event. The range setter lets device errors propagate,
 * while the absolute value, list, switch and button wrappers log and swallow them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BRARERIX.Imaging;
using Util;

namespace ImageSource
{
    public class ICPropertyElement : PropertyElement
    {
        public Property Property { get; private set; }

        public PropertyElementID ID { get; private set; }

        public IEnumerable<PropertyInterface> Interfaces { get; private set; }

        public string Name { get; internal set; }

        public Guid Guid { get; private set; }

        /// <summary>
        /// Every interface ID in the factory's InterfaceIDs needs an entry here, or the element
        /// constructor throws KeyNotFoundException. Each listed type needs a constructor taking
        /// (element, id, library interface), because Activator picks the constructor from the
        /// argument types.
        /// </summary>
        private static Dictionary<PropertyInterfaceID, Type> IDMap = new Dictionary<PropertyInterfaceID, Type>()
        {
            {PropertyInterfaceID.AbsoluteValue ,typeof(ICAbsoluteValueInterface )},
            {PropertyInterfaceID.Button , typeof(ICButtonInterface) },
            {PropertyInterfaceID.MapStrings ,typeof(ICListInterface )},
            {PropertyInterfaceID.Range , typeof(ICRangeInterface)},
            {PropertyInterfaceID.Switch , typeof(ICSwitchInterface)}
        };

        /// <summary>
        /// The "as" cast yields null when the created object is not an ICPropertyInterface.
        /// </summary>
        private static PropertyInterface CreateItf(ICPropertyElement elem, Type type, PropertyInterfaceID id, VCDPropertyInterface vcdItf)
        {
            return Activator.CreateInstance(type, new object[] { elem, id, vcdItf }) as ICPropertyInterface;
        }

        /// <summary>
        /// Hyphens and spaces become underscores before lookup, so "White Balance-Auto" looks up
        /// "PropertyElementIDStr_White_Balance_Auto". A missing resource yields null.
        /// </summary>
        private static string GetElementName(string key)
        {
            var name = key.Replace('-', '_');
            name = name.Replace(' ', '_');
            return Localization.ResourceManager.GetString("PropertyElementIDStr_" + name);
        }

        public ICPropertyElement(Property property, BRARERIX.Imaging.VCDPropertyElement element)
        {
            // Elements whose GUID the factory does not know get ID Unknown.
            if (ICPropertyFactory.ElementIDs.ContainsKey(element.ElementGUID))
                this.ID = ICPropertyFactory.ElementIDs[element.ElementGUID];
            else
            {
                this.ID = PropertyElementID.Unknown;
            }
            // The name comes from the localized resource, else the friendly ID string, else the
            // library's own element name.
            Name = GetElementName(element.Name);
            if (string.IsNullOrEmpty(Name))
            {
                Name = ID.ToFriendlyString();
                if (string.IsNullOrEmpty(Name))
                    Name = element.Name;
            }

            this.Property = property;
            this.Guid = element.ElementGUID;

            // Only interface kinds the element actually has are kept. The library interface is
            // passed as its runtime type, so, for instance, a range interface reaches the
            // ICRangeInterface constructor that takes a VCDRangeProperty.
            var interfaces = ICPropertyFactory.InterfaceIDs.Where(keyValue => element.FindInterface(keyValue.Key) != null).
                Select(keyValue => (ICPropertyInterface)Activator.CreateInstance(IDMap[keyValue.Value], this, keyValue.Value, element.FindInterface(keyValue.Key))).
                ToList();

            // Each enum ID is converted to its underlying integer and the two are subtracted, so
            // interfaces end up in ascending ID order whatever order InterfaceIDs has.
            interfaces.Sort((a, b) => (int)Convert.ChangeType(a.ID, a.ID.GetTypeCode()) - (int)Convert.ChangeType(b.ID, b.ID.GetTypeCode()));



            this.Interfaces = interfaces;
        }

        /// <summary>
        /// Builds an element from caller-supplied interfaces; the name is the enum name, with no
        /// localization.
        /// </summary>
        public ICPropertyElement(Property property, PropertyElementID id, IEnumerable<PropertyInterface> interfaces, Guid guid)
        {
            this.Guid = guid;
            this.Property = property;
            this.ID = id;
            Name = id.ToString();
            this.Interfaces = interfaces;
        }
    }

    /// <summary>
    /// The library interface must be non-null when constructed, since its GUID is read at once.
    /// Later members still check it for null.
    /// </summary>
    public abstract class ICVCDPropertyInterface : ICPropertyInterface
    {
        public BRARERIX.Imaging.VCDPropertyInterface VCDInterface { get; private set; }
        public ICVCDPropertyInterface(PropertyElement element, PropertyInterfaceID id, VCDPropertyInterface vcdItf)
            : base(element, id)
        {
            VCDInterface = vcdItf;
            this.Guid = vcdItf.InterfaceGUID;
        }

        public override bool Available
        {
            get { return VCDInterface != null && VCDInterface.Available; }
        }

        public override bool ReadOnly
        {
            get { return VCDInterface != null && VCDInterface.ReadOnly; }
        }

        /// <summary>
        /// Refreshes the library's own state. Subclasses call this first and then re-read their
        /// cached fields.
        /// </summary>
        public override void Update()
        {
            if (VCDInterface != null)
            {
                VCDInterface.Update();
            }
        }

        /// <summary>
        /// Does nothing here; value wrappers override it to write their default.
        /// </summary>
        public override void Reset()
        {
            
        }
    }

    public class ICRangeInterface : ICVCDPropertyInterface, RangeInterface
    {
        public VCDRangeProperty VCDRangeInterface { get; private set; }

        public ICRangeInterface(PropertyElement element, PropertyInterfaceID id, VCDRangeProperty vcdRangeItf)
            : base(element, id, vcdRangeItf)
        {
            this.VCDRangeInterface = vcdRangeItf;
            Update();
        }

        /// <summary>
        /// A failing read leaves the later fields as they were. For example, if RangeMin throws,
        /// _value is new but _min, _max and _default keep their earlier values.
        /// </summary>
        public override void Update()
        {
            base.Update();
            try
            {
                _value = VCDRangeInterface.Value;
                _min = VCDRangeInterface.RangeMin;
                _max = VCDRangeInterface.RangeMax;
                _default = VCDRangeInterface.Default;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Goes through the Value setter, so nothing is written when already at the default, and a
        /// listener can cancel it.
        /// </summary>
        public override void Reset()
        {
            this.Value = this.Default;
        }

        #region RangeInterface 成员
        int _value;
        public int Value
        {
            get { return _value; }
            // Changes that do not alter the value, and changes a PropertyBeforeChange listener
            // cancels, leave both the cache and the device untouched. A device write error is not
            // caught here, and it happens before _value is updated, so the cache keeps the value
            // the device holds.
            set
            {
                if (_value != value)
                {
                    var arg = OnPropertyChange();
                    if (arg.Cancel)
                        return;

                    VCDRangeInterface.Value = value;
                    _value = value;
                    OnPropertyChanged();
                }
            }
        }
        int _min;
        public int Minimum
        {
            get
            {
                return _min;
            }
        }
        int _max;
        public int Maximum
        {
            get
            {
                return _max;
            }
        }
        int _default;
        public int Default
        {
            get
            {
                return _default;
            }
        }



        #endregion
    }

    public class ICAbsoluteValueInterface : ICVCDPropertyInterface, AbsoluteValueInterface
    {
        public VCDAbsoluteValueProperty VCDAbsInterface
        {
            get;
            private set;
        }
        public ICAbsoluteValueInterface(PropertyElement element, PropertyInterfaceID id, VCDAbsoluteValueProperty vcdAbsValItf)
            : base(element, id, vcdAbsValItf)
        {
            this.VCDAbsInterface = vcdAbsValItf;
            Update();
        }

        /// <summary>
        /// Same partial-refresh rule as the range wrapper: a failing read keeps the earlier values
        /// of the fields after it.
        /// </summary>
        public override void Update()
        {
            base.Update();
            try
            {
                _value = VCDAbsInterface.Value;
                _min = VCDAbsInterface.RangeMin;
                _max = VCDAbsInterface.RangeMax;
                _default = VCDAbsInterface.Default;
            }
            catch
            {

            }
        }

        public override void Reset()
        {
            this.Value = this.Default;
        }

        /// <summary>
        /// Read from the library on each call, not cached.
        /// </summary>
        public string Unit
        {
            get { return VCDAbsInterface.DimType; }
        }

        /// <summary>
        /// Any dimension function other than Linear or Log maps to Other.
        /// </summary>
        public AbsoluteValueDimFunction DimFunction
        {
            get
            {
                switch (VCDAbsInterface.DimFunction)
                {
                    case AbsDimFunction.Linear:
                        return AbsoluteValueDimFunction.Linear;
                    case AbsDimFunction.Log:
                        return AbsoluteValueDimFunction.Log;
                    default:
                        return AbsoluteValueDimFunction.Other;
                }
            }
        }

        #region AbsoluteValueInterface
        double _value;
        public double Value
        {
            get { return _value; }
            // A failure in the before-change handlers or the device write is logged and swallowed.
            // The cache is assigned only after the write, so it keeps the old value. Equality is
            // an exact double comparison.
            set
            {
                try
                {
                    if (_value != value)
                    {
                        var arg = OnPropertyChange();
                        if (arg.Cancel)
                            return;
                        VCDAbsInterface.Value = value;
                        _value = value;
                        OnPropertyChanged();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
            }
        }
        double _min;
        public double Minimum
        {
            get
            {
                return _min;
            }
        }
        double _max;
        public double Maximum
        {
            get
            {
                return _max;
            }

        }
        double _default;
        public double Default
        {
            get
            {
                return _default;
            }
        }
        #endregion




    }

    public class ICButtonInterface : ICVCDPropertyInterface, ButtonInterface
    {
        public VCDButtonProperty VCDButtonProperty
        {
            get;
            private set;
        }
        public ICButtonInterface(PropertyElement element, PropertyInterfaceID id, VCDButtonProperty vcdButtonItf)
            : base(element, id, vcdButtonItf)
        {
            this.VCDButtonProperty = vcdButtonItf;

        }


        /// <summary>
        /// There is no unchanged-value check, so each call raises the before-change and changed
        /// events. Errors are logged, not thrown.
        /// </summary>
        public void Push()
        {
            try
            {
                var arg = OnPropertyChange();
                if (arg.Cancel)
                    return;
                VCDButtonProperty.Push();
                OnPropertyChanged();
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
            }

        }

        public override void Reset()
        {

        }
    }

    public class ICListInterface : ICVCDPropertyInterface, ListValueInterface
    {
        public VCDMapStringsProperty VCDMapStringsProperty
        {
            get;
            private set;
        }

        public ICListInterface(PropertyElement element, PropertyInterfaceID id, VCDMapStringsProperty vcdmapStrItf)
            : base(element, id, vcdmapStrItf)
        {
            VCDMapStringsProperty = vcdmapStrItf;
            Update();
        }

        /// <summary>
        /// Default is looked up by index into Strings. If any read fails, _value falls back to
        /// _default, which is the newly read default when only the current string failed, or null
        /// when the first Update fails before _default is set.
        /// </summary>
        public override void Update()
        {
            base.Update();
            try
            {
                _values = VCDMapStringsProperty.Strings.ToList();
                _default = VCDMapStringsProperty.Strings[VCDMapStringsProperty.Default];
                _value = VCDMapStringsProperty.String;
            }
            catch (Exception ex)
            {

                _value = _default;
                Console.WriteLine(ex.ToString());
            }
        }

        #region ListValueInterface 成员
        string _value;
        public string Value
        {
            get
            {
                return _value;
            }
            // A rejected write is logged, and the cached string stays as it was.
            set
            {
                try
                {
                    if (_value != value)
                    {
                        var arg = OnPropertyChange();
                        if (arg.Cancel)
                            return;
                        VCDMapStringsProperty.String = value;
                        _value = value;
                        OnPropertyChanged();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Uses the cached default from the last Update and goes through the setter, so events fire
        /// only if the value differs.
        /// </summary>
        public override void Reset()
        {
            this.Value = _default;
        }

        string _default;
        public string Default
        {
            get
            {
                return _default;
            }

        }

        List<string> _values;
        /// <summary>
        /// The list from the last Update whose Strings read succeeded; null if none has.
        /// </summary>
        public IEnumerable<string> Values
        {
            get { return _values; }
        }

        #endregion
    }

    public class ICSwitchInterface : ICVCDPropertyInterface, SwitchInterface
    {
        public VCDSwitchProperty VCDSwitchProperty { get; private set; }

        public ICSwitchInterface(PropertyElement element, PropertyInterfaceID id, VCDSwitchProperty vcdSwitchItf)
            : base(element, id, vcdSwitchItf)
        {
            VCDSwitchProperty = vcdSwitchItf;
            Update();

        }
        /// <summary>
        /// A failing read keeps the previously cached state.
        /// </summary>
        public override void Update()
        {
            base.Update();
            try
            {
                _value = VCDSwitchProperty.Switch;

            }
            catch
            {

            }
        }
        /// <summary>
        /// A public field, so assigning it changes the cached state without a device write or
        /// events.
        /// </summary>
        public bool _value;
        public bool Switch
        {
            get
            {
                return _value;
            }
            set
            {
                try
                {
                    if (_value != value)
                    {
                        var arg = OnPropertyChange();
                        if (arg.Cancel)
                            return;
                        VCDSwitchProperty.Switch = value;
                        _value = value;
                        OnPropertyChanged();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Default is always false, so Reset switches off through the setter, raising events only
        /// when the switch is currently on.
        /// </summary>
        public override void Reset()
        {
            this.Switch = Default;
        }

        public bool Default
        {
            get { return false; }
        }
    }
}
