/*
 * Persists per-user settings as values under HKEY_CURRENT_USER, and uses them to save and restore
 * WPF window placement. SaveSetting and GetSetting open the subkey formed by joining an
 * application path and a section. They write or read one named value and convert between registry
 * value kinds and the requested type. The placement methods and both dialog helpers all go through
 * them. A placement is one string of six comma-separated integers: left, top, right and bottom in
 * device pixels, then a show command and placement flags. LoadWindowPlacement creates the native
 * handle itself with EnsureHandle, so it can be called before the window is shown.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows;

namespace VASnippetEditor
{
    class AppSettings
    {
        #region config directory

        static string m_vax_reg_path;
        public static string VAXRegistryPath
        {
            get { return m_vax_reg_path; }
            set { m_vax_reg_path = value; }
        }

        #endregion

        #region save window placement

        /// <summary>
        /// Returns false without saving when a maximized or minimized window has no native handle
        /// yet or GetWindowPlacement fails; otherwise returns what SaveSetting reports.
        /// </summary>
        public static bool SaveWindowPlacement(Window wnd, string app_name, string section, string key = "WindowPlacement")
        {
            string placement = null;

            // A normal window is saved from its WPF bounds; for a maximized or minimized window
            // the restored rectangle is read from GetWindowPlacement's NormalPosition instead.
            if (wnd.WindowState == WindowState.Normal)
            {
                // TransformToDevice scales device-independent units to pixels: at 144 DPI M11 and
                // M22 are 1.5, so Left 100 and Width 800 give a left of 150 and a right of 1350.
                System.Windows.Media.Matrix to_device = PresentationSource.FromVisual(wnd).CompositionTarget.TransformToDevice;
                // Writes SHOWNORMAL with flags 0, the pair LoadWindowPlacement treats as the plain
                // SetWindowPos case.
                placement = string.Format("{0},{1},{2},{3},{4},{5}", (int)(wnd.Left * to_device.M11), (int)(wnd.Top * to_device.M22),
                    (int)((wnd.Left + wnd.Width) * to_device.M11), (int)((wnd.Top + wnd.Height) * to_device.M22), (int)WinAPI.SHOWWINDOW.SHOWNORMAL, 0);
            }
            else
            {
                WindowInteropHelper wndHelper = new WindowInteropHelper(wnd);
                if (wndHelper.Handle == IntPtr.Zero)
                    return false;

                WinAPI.WINDOWPLACEMENT wp = new WinAPI.WINDOWPLACEMENT();
                // Length is filled in with the structure size before the call, as the Win32
                // WINDOWPLACEMENT contract requires.
                wp.Length = (uint)Marshal.SizeOf(wp);
                if (!WinAPI.GetWindowPlacement(wndHelper.Handle, out wp))
                    return false;

                // NormalPosition is the restored rectangle, so a window saved while maximized
                // reopens maximized but still restores to its last normal size.
                placement = string.Format("{0},{1},{2},{3},{4},{5}", wp.NormalPosition.Left, wp.NormalPosition.Top,
                    wp.NormalPosition.Right, wp.NormalPosition.Bottom, wp.ShowCmd, wp.Flags);
            }

            return AppSettings.SaveSetting(app_name, section, key, placement);
        }

        #endregion

        #region load window placement

        /// <summary>
        /// Returns true and centers on the owner when nothing is stored or the string has fewer
        /// than six fields. Returns false if the handle cannot be created, a field fails to parse
        /// (caught below), or the Win32 call fails.
        /// </summary>
        public static bool LoadWindowPlacement(Window wnd, string app_name, string section, string key = "WindowPlacement")
        {
            try
            {
                string placement = AppSettings.GetSetting<string>(app_name, section, key, "");

                if (String.IsNullOrEmpty(placement))
                {
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    return true;
                }

                WindowInteropHelper wndHelper = new WindowInteropHelper(wnd);
                // EnsureHandle creates the native window without showing it, so SetWindowPos or
                // SetWindowPlacement can act before the first display.
                if (wndHelper.EnsureHandle() == IntPtr.Zero)
                    return false;

                string[] parts = placement.Split(',');

                if (parts.Length < 6)
                {
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    return true;
                }

                WinAPI.RECT r = new WinAPI.RECT();
                r.Left = Convert.ToInt32(parts[0]);
                r.Top = Convert.ToInt32(parts[1]);
                r.Right = Convert.ToInt32(parts[2]);
                r.Bottom = Convert.ToInt32(parts[3]);
                uint show_cmd = Convert.ToUInt32(parts[4]);
                uint flags = Convert.ToUInt32(parts[5]);

                // Screen.FromRectangle picks the monitor holding the largest part of the saved
                // rectangle, or the nearest one when none does, so the placement follows a monitor
                // that is still attached.
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromRectangle(new System.Drawing.Rectangle(r.Left, r.Top, r.Width(), r.Height()));
                if (screen == null)
                    screen = System.Windows.Forms.Screen.PrimaryScreen;

                // Each distance is how much of the window lies inside the working area on that
                // side. For example, a working-area right of 1920 with a saved left of 1800 and
                // width of 600 gives distanceRight 120.
                int distanceRight = screen.WorkingArea.Right - r.Left;
                int distanceBottom = screen.WorkingArea.Bottom - r.Top;
                int distanceLeft = r.Right - screen.WorkingArea.Left;
                int distanceTop = r.Bottom - screen.WorkingArea.Top;
                int widthSwitch = r.Width() / 3;
                int heightSwitch = r.Height() / 3;

                // If less than a third of the width would be visible, the rectangle is offset by
                // the hidden amount. Continuing the example, 120 < 200, so the offset is -(600 -
                // 120) = -480, giving a left of 1320 and a right of 1920.
                if (distanceRight < widthSwitch)
                    r.OffsetX(-(r.Width() - distanceRight));

                if (distanceLeft < widthSwitch)
                    r.OffsetX(r.Width() - distanceLeft);

                // Same rule vertically, with a third of the height as the threshold.
                if (distanceBottom < heightSwitch)
                    r.OffsetY(-(r.Height() - distanceBottom));

                if (distanceTop < heightSwitch)
                    r.OffsetY(r.Height() - distanceTop);

                wnd.WindowStartupLocation = WindowStartupLocation.Manual;

                // SHOWNORMAL with flags 0 is what SaveWindowPlacement writes for a normal window,
                // so that window is restored by size and position only, without activation or a
                // Z-order change.
                if (show_cmd == (uint)WinAPI.SHOWWINDOW.SHOWNORMAL && flags == 0)
                {
                    return WinAPI.SetWindowPos(wndHelper.Handle, IntPtr.Zero,
                        r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top,
                        WinAPI.SWP.NOACTIVATE | WinAPI.SWP.NOZORDER | WinAPI.SWP.NOREPOSITION);
                }
                else
                {
                    WinAPI.WINDOWPLACEMENT wp = new WinAPI.WINDOWPLACEMENT();
                    wp.Length = (uint)Marshal.SizeOf(wp);
                    // The current placement is read first so that fields not assigned below keep
                    // the window's existing values.
                    WinAPI.GetWindowPlacement(wndHelper.Handle, out wp);

                    wp.NormalPosition = r;
                    wp.ShowCmd = show_cmd;
                    wp.Flags = flags;
                    // Length is set again because the out call above replaced the whole structure.
                    wp.Length = (uint)Marshal.SizeOf(wp);

                    return WinAPI.SetWindowPlacement(wndHelper.Handle, ref wp);
                }
            }
            catch
            {
                // Do nothing.
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Creates the HKCU subkey if it is missing. With exceptions false, every failure yields
        /// false; with exceptions true, failures are thrown instead.
        /// </summary>
        public static bool SaveSetting(string AppName, string Section, string Key, object Setting, bool exceptions = false)
        {
            try
            {
                // Path.Combine joins with a backslash, which is also the registry path separator,
                // so "App" and "Section" become "App\Section".
                string path = Path.Combine(AppName, Section);

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                {
                    if (key == null)
                    {
                        if (exceptions)
                        {
                            throw new Exception("Can not create HKCU subkey: " + path);
                        }
                        return false;
                    }

                    if (Setting is string)
                    {
                        key.SetValue(Key, Setting, RegistryValueKind.String);
                    }
                    else if (Setting is bool)
                    {
                        // Booleans are stored as a one-byte binary value, 1 or 0, which GetSetting
                        // turns back into a bool.
                        key.SetValue(Key, new byte[1] { (bool)Setting ? (byte)1 : (byte)0 } );
                    }
                    else
                    {
                        // Other types are left to RegistryKey.SetValue to choose the value kind;
                        // for example, an int becomes a DWORD.
                        key.SetValue(Key, Setting);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (exceptions)
                    throw ex;
            }
            return false;
        }

        /// <summary>
        /// Returns Default when the subkey or value is missing, the value is an empty string, no
        /// conversion applies, or a step throws while exceptions is false. Conversions are tried in
        /// order: string, stored bool bytes, enum, exact type, then type converters.
        /// </summary>
        public static TValue GetSetting<TValue>(string AppName, string Section, string Key, TValue Default = default(TValue), bool exceptions = false)
        {
            try
            {
                string path = Path.Combine(AppName, Section);

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                {
                    if (key == null)
                    {
                        if (exceptions)
                        {
                            throw new Exception("Can not open HKCU subkey: " + path);
                        }
                        return Default;
                    }

                    if (typeof(TValue) == typeof(string))
                    {
                        // For string requests the raw value or Default goes through
                        // Convert.ToString, so a missing value with a null Default comes back as
                        // an empty string rather than null.
                        return (TValue)(object)Convert.ToString(key.GetValue(Key, Default));
                    }

                    object oValue = key.GetValue(Key, Default);
                    if (oValue == null)
                    {
                        return Default;
                    }

                    Type type = typeof(TValue);
                    if (type == typeof(bool) && oValue is byte[])
                    {
                        byte[] val = oValue as byte[];
                        // An empty byte array reads as false; otherwise any nonzero first byte
                        // reads as true.
                        return (TValue)(object)(val.Length > 0 ? val[0] > 0 : false);
                    }

                    if (type.IsEnum)
                    {
                        if (oValue is string)
                        {
                            string val_str = oValue as string;
                            // Enum names are matched case-sensitively; a string that matches no
                            // name falls through to the converters below.
                            foreach (TValue enum_val in Enum.GetValues(type))
                            {
                                if (String.Equals(Enum.GetName(type, enum_val), val_str))
                                    return enum_val;
                            }
                        }
                        else
                        {
                            if (oValue.GetType().IsPrimitive)
                            {
                                // A stored number, such as a DWORD, is cast straight to the enum
                                // type.
                                return (TValue)oValue;
                            }

                            return Default;
                        }
                    }

                    if (oValue is string && string.IsNullOrEmpty(oValue.ToString()))
                    {
                        return Default;
                    }

                    if (oValue.GetType() == typeof(TValue))
                    {
                        return (TValue)oValue;
                    }

                    if (oValue is IConvertible && typeof(TValue).IsSubclassOf(typeof(IConvertible)))
                    {
                        return (TValue)Convert.ChangeType(oValue, typeof(TValue));
                    }

                    // TypeDescriptor converters cover cases such as a stored "True" read as bool
                    // or "42" read as int.
                    TypeConverter converter = TypeDescriptor.GetConverter(typeof(TValue));
                    if (converter != null && converter.CanConvertFrom(oValue.GetType()))
                    {
                        return (TValue)converter.ConvertFrom(oValue);
                    }

                    // As a last attempt, the stored value's own converter is asked to convert it
                    // to TValue.
                    converter = TypeDescriptor.GetConverter(oValue);
                    if (converter != null && converter.CanConvertTo(typeof(TValue)))
                    {
                        return (TValue)converter.ConvertTo(oValue, typeof(TValue));
                    }
                }
            }
            catch (Exception ex)
            {
                if (exceptions)
                    throw ex;
            }
            return Default;
        }

        internal static TValue GetDialogSetting<TValue>(string name, TValue default_value = default(TValue))
        {
            // Both dialog helpers use one fixed application path and the section VATE\Autotext
            // Dialog, so a name saved by SaveDialogSetting is read back here.
            return GetSetting<TValue>("Software\\TelvoVan\\Visual Assist X",
                Path.Combine("VATE", "Autotext Dialog"), name, default_value);
        }

        internal static bool SaveDialogSetting(string name, object value)
        {
            return SaveSetting("Software\\TelvoVan\\Visual Assist X",
                Path.Combine("VATE", "Autotext Dialog"), name, value);
        }
    }
}
