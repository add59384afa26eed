/*
 * Translates Windows Forms user interfaces from a ResourceManager that the caller assigns through
 * Resource, which every lookup here needs. SelectLanguage sets the calling thread's UI culture,
 * which ResourceManager.GetString uses to pick the resource set, and records the culture name for
 * SelectedLanguage. UpdateControl then walks a control tree. For each control it builds keys from
 * the control's Name and sets the text of the control itself and of the components held in its
 * nonpublic fields. Text is replaced only when a non-empty string is found, so a missing key
 * leaves the existing text in place.
 */
namespace Util
{
    using System;
    using System.Globalization;
    using System.Resources;
    using System.Windows.Forms;
    using System.Threading;
    using System.Diagnostics;
    using System.Text;
    using System.Reflection;

    public static class LocalizationManager
    {
        /// <summary>
        /// Same storage as Resource; until it is assigned, GetString and the Update methods throw
        /// NullReferenceException.
        /// </summary>
        public static ResourceManager m_ResourceManager;

        /// <summary>
        /// Captures the UI culture of whichever thread first touches the class, so SelectedLanguage
        /// has a value before any SelectLanguage call.
        /// </summary>
        static LocalizationManager()
        {
            _lang = Thread.CurrentThread.CurrentUICulture.Name;
        }

        public static ResourceManager Resource
        {
            get
            {
                return m_ResourceManager;
            }
            set
            {
                m_ResourceManager = value;
            }
        }

        /// <summary>
        /// Only specific cultures are enumerated, so a neutral tag such as "de" never matches while
        /// "de-DE" can. A culture counts only if a resource set exists for it exactly, with no
        /// fallback to parent cultures. The native name of each culture found is written to the
        /// trace output along the way.
        /// </summary>
        public static bool IsLanguageSupported(string LanguageString)
        {
            if (m_ResourceManager != null && LanguageString != null)
            {
                foreach (CultureInfo c in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                {
                    ResourceSet set = m_ResourceManager.GetResourceSet(c, true, false);
                    if (set != null)
                    {
                        Trace.WriteLine(c.NativeName);
                        if (c.IetfLanguageTag == LanguageString)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only the calling thread's CurrentUICulture changes, not CurrentCulture and not other
        /// threads, and no control is touched; open forms need UpdateControl afterwards to show the
        /// new language.
        /// </summary>
        public static bool SelectLanguage(string languageString)
        {
            // The constructor throws on an unknown name; cultureinfo then stays null and the else
            // branch falls back to en-US.
            CultureInfo cultureinfo = null;
            try
            {
                cultureinfo = new CultureInfo(languageString);
            }
            catch (CultureNotFoundException)
            {
            }
            if (cultureinfo != null)
            {
                Thread.CurrentThread.CurrentUICulture = cultureinfo;
                // Read back from the thread so the stored name is normalized; "de-de" is kept as
                // "de-DE".
                _lang = Thread.CurrentThread.CurrentUICulture.Name;
            }
            else
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                _lang = Thread.CurrentThread.CurrentUICulture.Name;
                MessageBox.Show("Language is not supported");
                return false;
            }

            return true;
         }

        /// <summary>
        /// Updated only by the static constructor and SelectLanguage, so a culture change made
        /// elsewhere is not reflected here.
        /// </summary>
        static private string _lang;
        public static string SelectedLanguage
        {
            get
            {
                return _lang;
            }
        }

        /// <summary>
        /// Resolves against the calling thread's CurrentUICulture with fallback to parent cultures;
        /// a missing key returns null.
        /// </summary>
        public static string GetString(string name)
        {
            return m_ResourceManager.GetString(name);
        }

        /// <summary>
        /// IsSubclassOf is false for the type itself, hence the equality test; interface types
        /// never match.
        /// </summary>
        static private bool EqualsTypeOrSubclassOf<TType>(Type t)
        {
            Type targetType = typeof(TType);
            return (t == targetType) || (t.IsSubclassOf(targetType));
        }

        // call this function if content in a control changed
        public static void UpdateControl(Control ctrl)
        {
            UpdateControlText( ctrl );
            foreach (Control c in ctrl.Controls)
                UpdateControl( c );
        }

        public static void UpdateControlText(Control ctrl)
        {
            if( ctrl == null )
                return;

            // The key repeats the name, so a control named settingsForm is looked up as
            // settingsForm_settingsForm; a control with an empty Name gives "_".
            string name = ctrl.Name + "_" +  ctrl.Name;
            string s = m_ResourceManager.GetString(name);

            if (!string.IsNullOrEmpty(s))
                ctrl.Text = s;

            // The control's Name is also the prefix for its field keys, so a field okButton on
            // settingsForm is looked up as settingsForm_okButton.
            UpdateFields(ctrl.Name, ctrl);
        }

        public static void UpdateFields(string name, object ctrl)
        {
            Type typeCtrl = ctrl.GetType();

            // Private fields declared in a base class are not returned here, so components held
            // there are not translated.
            FieldInfo[] fields = typeCtrl.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (FieldInfo f in fields)
            {
                string fieldName = name + "_" + f.Name;
                string s = m_ResourceManager.GetString(fieldName);
                // A key is looked up for every field whatever its type, and the type only decides
                // how the text is applied; a field holding null while its key has text throws
                // NullReferenceException.
                if (!string.IsNullOrEmpty(s))
                {
                    if (EqualsTypeOrSubclassOf<Control>(f.FieldType))
                    {
                        Control c = (Control)f.GetValue(ctrl);
                        c.Text = s;
                    }
                    else if (EqualsTypeOrSubclassOf<ToolStripItem>(f.FieldType))
                    {
                        ToolStripItem stripItem = (ToolStripItem)f.GetValue(ctrl);
                        stripItem.Text = s;
                    }
                    else if (EqualsTypeOrSubclassOf<MenuItem>(f.FieldType))
                    {
                        MenuItem stripItem = (MenuItem)f.GetValue(ctrl);
                        stripItem.Text = s;
                    }
                    else if (EqualsTypeOrSubclassOf<DataGridViewTextBoxColumn>(f.FieldType))
                    {
                        DataGridViewTextBoxColumn col = (DataGridViewTextBoxColumn)f.GetValue(ctrl);
                        col.HeaderText = s;
                    }
                    else if (EqualsTypeOrSubclassOf<DevComponents.DotNetBar.ButtonItem>(f.FieldType))
                    {
                        DevComponents.DotNetBar.ButtonItem item = (DevComponents.DotNetBar.ButtonItem)f.GetValue(ctrl);
                        item.Text = s;
                    }
                    else if (EqualsTypeOrSubclassOf<DevComponents.DotNetBar.CheckBoxItem>(f.FieldType))
                    {
                        DevComponents.DotNetBar.CheckBoxItem item = (DevComponents.DotNetBar.CheckBoxItem)f.GetValue(ctrl);
                        item.Text = s;
                    }
                    else if (EqualsTypeOrSubclassOf<DevComponents.DotNetBar.BaseItem>(f.FieldType))
                    {
                        DevComponents.DotNetBar.BaseItem item = (DevComponents.DotNetBar.BaseItem)f.GetValue(ctrl);
                        item.Text = s;
                    }
                    else
                    {
                        // Try to set a Text property.
                        object o = f.GetValue( ctrl );
                        // Only a public property named Text of type String is set; fields of any
                        // other type are skipped without error.
                        var prop = o.GetType().GetProperty("Text");
                        if( prop != null && prop.PropertyType == typeof( String ))
                        {
                            prop.SetValue( o, s, null );
                        }
                    }
                }
            }
        }
    }
}
