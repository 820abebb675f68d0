/*
 * Resolves a colour by reading a static property, named after the colour, from a platform UI type
 * found at runtime through reflection. It returns the property's value itself rather than a
 * resource key. The type is found once per generic argument and kept in cached_type. Found values
 * are kept per name in cache, which is locked on every read and write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Microsoft.VisualStudio.Shell.Interop;


// for RegisterColor WPF method
using System.Windows;


namespace VaWPFTheming
{
    public class GetColorVS2013<T>
    {
        /// <summary>
        /// Registered on first use as an opaque black resource and reused after that.
        /// </summary>
        protected static object error_color { get { if(_error_color == null) { _error_color = GetColorVS2010<T>.RegisterColor("VAcolor_error", 0, 0, 0, 255); } return _error_color; } }

        public static object GetColor(string name)
        {
            lock (cache)
            {
                if (cache.ContainsKey(name))
                    return cache[name];
            }

            if (cached_type == null)
            {
                try
                {
                    var types = from assembly in AppDomain.CurrentDomain.GetAssemblies()
                                select assembly.GetType("Microsoft.VisualStudio.PlatformUI." + typeof(T).Name);

                    // The first loaded assembly that defines "Microsoft.VisualStudio.PlatformUI."
                    // plus the name of T supplies the type; if none does, the field stays null and
                    // the search repeats on the next uncached call.
                    cached_type = types.FirstOrDefault(type => type != null);
                }
                catch (Exception)
                {
                    return error_color;
                }
            }

            if (cached_type == null)
                return error_color;
            try
            {
                var property = cached_type.GetProperty(name);
                // A missing property leaves property null, so this call throws and the catch
                // returns the error colour; null values and failures are never cached.
                var color = property.GetValue(null, null);

                if (color != null)
                {
                    lock (cache)
                    {
                        cache[name] = color;
                    }
                    return color;
                }
                else
                {
                    return error_color;
                }
            }
            catch (Exception)
            {
                return error_color;
            }
        }

        protected static readonly Dictionary<string, object> cache = new Dictionary<string, object>();
        protected static Type cached_type = null;
        static object _error_color = null;
    }
}
