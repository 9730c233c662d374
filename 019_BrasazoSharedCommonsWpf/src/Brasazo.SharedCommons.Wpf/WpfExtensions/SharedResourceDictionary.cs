/*
 * Shadows ResourceDictionary.Source so a XAML source loads once per process. The first instance to
 * load a URI goes into the static Cache, and later instances with an equal URI merge that instance
 * instead of loading again. In design mode the setter records the relative URI and loads nothing.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Brasazo.SharedCommons.Wpf
{
    public class SharedResourceDictionary : ResourceDictionary
    {
        Uri _sourceUri;
        public static System.Collections.Generic.Dictionary<Uri, ResourceDictionary> Cache = new System.Collections.Generic.Dictionary<Uri, ResourceDictionary>();

        public new Uri Source
        {
            get
            {
                if (!IsInDesignMode)
                    return _sourceUri;

                return base.Source;
            }
            set
            {
                if (IsInDesignMode)
                {
                    try
                    {
                        _sourceUri = new Uri(value.OriginalString, UriKind.Relative);
                    }
                    catch (Exception) { }
                    return;
                }

                try
                {
                    // An absolute URI string makes the relative constructor throw; the error is
                    // ignored and _sourceUri keeps its earlier value.
                    _sourceUri = new Uri(value.OriginalString, UriKind.Relative);
                }
                catch (Exception) { };

                // On a hit base.Source stays unset on this instance, and the cached dictionary is
                // only reached through MergedDictionaries.
                if (Cache.TryGetValue(value, out var cached))
                {
                    MergedDictionaries.Add(cached);
                    return;
                }

                base.Source = value;
                Cache.Add(value, this);
            }
        }

        static bool IsInDesignMode
        {
            get
            {
                // Reads the default metadata of the designer property, which design tools
                // override.
                return (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue;
            }
        }
    }
}
