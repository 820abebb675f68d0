/*
 * Turns a table of native records, reached through VA_RS_Ptr, into reserved-keyword objects and
 * WPF menus. Process_VA_RS walks the records on every call. It reports each change of type name
 * and each keyword entry through two callbacks, and decodes the casing letters of each entry into
 * Casing flags. Groups and FillMenuItems both consume that walk. Groups builds a cached
 * name-to-group dictionary that IsReservedString and Find search, while FillMenuItems builds menu
 * items filtered by a type mask. Each ReservedString expands its flags lazily into keyword and
 * description lists, both built in the same bit order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;

#nullable enable

namespace VASnippetEditor
{
    internal class ReservedString
    {
        /// <summary>
        /// Bits 4 to 7, 8 to 11 and 12 to 15 form three name styles (UPPER_CASE_NAME,
        /// Pascal_Case_Name, lower_case_name), each with one flag per text case. Each case mask
        /// takes the same slot from every style, so UpperCaseMask = 0x1110 covers UPPER, Upper and
        /// upper. ANDing a style with a case mask therefore leaves exactly one bit.
        /// </summary>
        [Flags]
        internal enum Casing
        {
            None      = 0,
            Unused1   = 1 << 0,
            Unused2   = 1 << 1,
            Unused3   = 1 << 2,
            Default   = 1 << 3,
            UPPER     = 1 << 4,
            LOWER     = 1 << 5,
            CAMEL     = 1 << 6,
            PASCAL    = 1 << 7,
            Upper     = 1 << 8,
            Lower     = 1 << 9,
            Camel     = 1 << 10,
            Pascal    = 1 << 11,
            upper     = 1 << 12,
            lower     = 1 << 13,
            camel     = 1 << 14,
            pascal    = 1 << 15,
            /// <summary>
            /// KEYWORD_FIRST and KEYWORD_LAST share their values with Default and pascal, so
            /// Enum.GetName may return either name for those two values.
            /// </summary>
            KEYWORD_FIRST = 1 << 3,
            KEYWORD_LAST  = 1 << 15,
            UPPER_CASE_NAME = UPPER | LOWER | CAMEL | PASCAL,
            Pascal_Case_Name = Upper | Lower | Camel | Pascal,
            lower_case_name = upper | lower | camel | pascal,
            UpperCaseMask = 0x1110,
            LowerCaseMask = 0x2220,
            CamelCaseMask = 0x4440,
            PascalCaseMask = 0x8880,
        };
        private ReservedStringGroup m_category;
        private Casing m_casing;
        private string m_description;
        /// <summary>
        /// Name including one delimiter character at each end, such as "$Date$" as built by Groups;
        /// TrimmedBaseName and Keywords depend on that shape.
        /// </summary>
        private string m_name;
        /// <summary>
        /// Built on the first read of Keywords and reused afterwards.
        /// </summary>
        private List<string> m_keywords;

        /// <summary>
        /// Built on the first read of Descriptions. Entry i describes Keywords[i] as long as no bit
        /// below Default is set, because those bits add a keyword but no description.
        /// </summary>
        private List<string> m_kw_descrs;

        /// <summary>
        /// category may be null, as in the temporary instances FillMenuItems creates; nothing in
        /// this class reads it except the Category property.
        /// </summary>
        internal ReservedString(string name, Casing casing, string description, ReservedStringGroup category)
        {
            m_name = name;
            m_description = description;
            m_category = category;
            m_casing = casing;
        }
        #region instance members
        internal ReservedStringGroup Category => m_category;

        internal Casing CasingModifiers => m_casing;

        internal string DefaultDescription => m_description;
        internal IList<string> Descriptions
        {
            get
            {
                if( m_kw_descrs == null )
                {
                    m_kw_descrs = new List<string>();
                    // The binary text is reversed so that index i is bit i. For example, casing 56
                    // (Default | UPPER | LOWER) gives "111000", reversed to "000111", so bits 3, 4
                    // and 5 yield the plain description, then " in UPPERCASE", then " in
                    // lowercase".
                    char[] bits = Convert.ToString((int)m_casing, 2).ToCharArray();

                    Array.Reverse(bits);

                    for( int i = 0; i < bits.Length; ++i )
                    {
                        if( bits[i] == '1' )
                        {
                            // Bits are visited from low to high, so list order follows flag value,
                            // the same order Keywords uses.
                            Casing casing = (Casing)(1 << i);

                            if( casing == Casing.Default )
                            {
                                m_kw_descrs.Add( m_description );
                            }
                            else if (( casing & Casing.UpperCaseMask ) != 0)
                                m_kw_descrs.Add( m_description + " in UPPERCASE" );
                            else if( ( casing & Casing.LowerCaseMask ) != 0 )
                                m_kw_descrs.Add( m_description + " in lowercase" );
                            else if( ( casing & Casing.CamelCaseMask ) != 0 )
                                m_kw_descrs.Add( m_description + " in camelCase" );
                            else if( ( casing & Casing.PascalCaseMask ) != 0 )
                                m_kw_descrs.Add( m_description + " in PascalCase" );
                        }
                    }
                }
                return m_kw_descrs;
            }
        }

        internal IList<string> Keywords
        {
            get
            {
                if( m_keywords == null )
                {
                    m_keywords = new List<string>();

                    // Drops the first and last character of the name, so "$Date$" becomes "Date".
                    string trimmedName = TrimmedBaseName;

                    // Used by Enum.GetName to turn a single flag into its member name, which
                    // becomes the keyword suffix.
                    Type type = typeof(Casing);
                    char[] bits = Convert.ToString((int)m_casing, 2).ToCharArray();

                    Array.Reverse(bits);

                    for( int i = 0; i < bits.Length; ++i )
                    {
                        if( bits[i] == '1' )
                        {
                            Casing casing = (Casing)(1 << i);

                            if( casing == Casing.Default )
                            {
                                m_keywords.Add($"${trimmedName}$");
                            }
                            else
                            {
                                // pascal is named explicitly because KEYWORD_LAST has the same
                                // value and Enum.GetName could return that name instead. For
                                // example, name "$Date$" with flag Upper yields "$Date_Upper$",
                                // and with flag pascal yields "$Date_pascal$".
                                m_keywords.Add($"${trimmedName}_{(casing == Casing.pascal ? nameof(Casing.pascal) : Enum.GetName(type, casing))}$");
                            }
                        }
                    }
                }
                return m_keywords;
            }
        }

        /// <summary>
        /// Returns -1 when the keyword is not one of this entry's forms; otherwise the index lines
        /// up with Descriptions when no bit below Default is set.
        /// </summary>
        internal int KeywordIndex(string keyword)
        {
            return Keywords.IndexOf(keyword);
        }

        internal string BaseName => m_name;
        /// <summary>
        /// Throws ArgumentOutOfRangeException for names shorter than two characters; "$$" gives an
        /// empty string.
        /// </summary>
        internal string TrimmedBaseName => m_name.Substring(1, m_name.Length - 2);
        #endregion
        #region static members
        /// <summary>
        /// Orders by the full base name using string.CompareTo, which compares by the current
        /// culture.
        /// </summary>
        internal class NameComparer : IComparer<ReservedString>
        {
            public int Compare(ReservedString x, ReservedString y)
            {
                return x.BaseName.CompareTo(y.BaseName);
            }
        }

        /// <summary>
        /// Start of the native record array; while it is zero, Process_VA_RS reports nothing.
        /// Groups and IsReservedString cache their first result, so a pointer set after their first
        /// use is not picked up by them.
        /// </summary>
        internal static IntPtr VA_RS_Ptr = IntPtr.Zero;
        private static Dictionary<string, ReservedStringGroup> m_items;

        /// <summary>
        /// Every keyword form of every group, collected once on the first IsReservedString call.
        /// </summary>
        private static SortedSet<string> m_kw_set;

        internal static bool IsReservedString(string str)
        {
            if( m_kw_set == null )
            {
                m_kw_set = new SortedSet<string>();

                foreach( var kv in Groups )
                {
                    foreach( ReservedString rs in kv.Value)
                    {
                        foreach( string kw in rs.Keywords )
                        {
                            m_kw_set.Add(kw);
                        }
                    }
                }
            }

            return m_kw_set.Contains(str);
        }
        /// <summary>
        /// Linear search over every group in dictionary enumeration order; returns the first entry
        /// that lists the keyword, or null.
        /// </summary>
        internal static ReservedString Find(string str)
        {
            foreach( var kv in Groups )
            {
                foreach( ReservedString rs in kv.Value )
                {
                    if( rs.KeywordIndex(str) >= 0 )
                        return rs;
                }
            }
            return null;
        }

        internal static void FillMenuItems(ItemCollection items, double item_height, RoutedEventHandler item_click,
            ReservedStringGroup.TypeMask types = ReservedStringGroup.TypeMask.Any)
        {
            MenuItem root = null;
            ReservedStringGroup.TypeMask t_mask = ReservedStringGroup.TypeMask.None;


            // Relies on Process_VA_RS calling on_type for each new type name and once more with
            // null after the last record. Each call first adds the menu built so far, so it is the
            // final null call that adds the last type's menu.
            Process_VA_RS( 
                (tName) => 
                {
                        if( root != null )
                            items.Add( root );

                        if( tName != null )
                        {
                            string innerTypeName = tName.Replace("&","");
                            t_mask = ReservedStringGroup.TypeFromCategoryName(innerTypeName);
                            // A type outside the mask sets root to null, which makes the entry
                            // callback skip every entry until the next type.
                            if( types.HasFlag( t_mask ) )
                            {
                                // In WPF headers a single underscore marks the access key and a
                                // double one shows a literal underscore. Underscores are therefore
                                // doubled first, then '&' becomes the access-key marker:
                                // "&Date_Time" gives "_Date__Time", shown as Date_Time with D as
                                // the access key.
                                tName = tName.Replace("_","__").Replace('&', '_');
                                MenuItem mi = new MenuItem();
                                mi.Header = tName;
                                root = mi;
                            }else { 
                                root = null;
                            }
                        }
                },
                (subType, kw, casing, dscr) =>
                {
                    if( root != null )
                    {
                        ReservedStringGroup.TypeMask subType_m = ReservedStringGroup.TypeFromSubType(subType);
                        // The entry is shown only when types contains every bit of both the
                        // group's type and the entry's subtype.
                        ReservedStringGroup.TypeMask m = t_mask | subType_m;
                        if( types.HasFlag( m ) )
                        {
                            // A throwaway instance with no group, built only to expand the casing
                            // flags into keyword forms.
                            ReservedString rs = new ReservedString($"${kw.Replace("&","")}$", casing,
                                            dscr, null);

                            // A single form becomes one leaf in the type menu. Several forms go
                            // into their own submenu when the raw keyword carries an '&' access
                            // key, and are otherwise added directly as siblings.
                            if( rs.Keywords.Count == 1 )
                            {
                                MenuItem mi = new MenuItem();
                                // Underscores are doubled so suffixes such as _UPPER show
                                // literally instead of becoming access keys.
                                mi.Header = rs.Keywords[0].Replace("_","__");
                                mi.FontWeight = FontWeights.SemiBold;
                                mi.Click += item_click;
                                root.Items.Add(mi);
                            }else {
                                // When casing has no bits, Keywords is empty, so an '&' keyword
                                // yields an empty submenu and any other keyword adds nothing.
                                if( kw.Contains("&"))
                                {
                                    MenuItem mi_cat = new MenuItem();
                                    mi_cat.Header = kw.Replace("_","__").Replace('&', '_');
                                    foreach( var keyword in rs.Keywords )
                                    {
                                        MenuItem miItem = new MenuItem();
                                        miItem.Header = keyword.Replace("_","__");
                                        miItem.FontWeight = FontWeights.SemiBold;
                                        miItem.Click += item_click;
                                        mi_cat.Items.Add(miItem);
                                    }
                                    root.Items.Add(mi_cat);

                                }else {
                                    foreach( var keyword in rs.Keywords )
                                    {
                                        MenuItem miItem = new MenuItem();
                                        miItem.Header = keyword.Replace("_","__");
                                        miItem.FontWeight = FontWeights.SemiBold;
                                        miItem.Click += item_click;
                                        root.Items.Add(miItem);
                                    }
                                }

                            }
                        }
                    }

                }
                );
        }

        internal static System.Windows.Controls.ContextMenu GetContextMenu(RoutedEventHandler item_click, ReservedStringGroup.TypeMask types = ReservedStringGroup.TypeMask.Any)
        {
            // The menu's item collection is handed to FillMenuItems, which appends one submenu per
            // accepted type.
            ContextMenu cm = new ContextMenu();
            cm.FontSize = 12;
            FillMenuItems(cm.Items, 18, item_click, types);
            return cm;
        }
        internal static void Process_VA_RS( 
                Action<string?> on_type,
                Action<string, string, Casing, string> on_rs)
        {
            if( VA_RS_Ptr == IntPtr.Zero )
                return;

            // Records are read as a contiguous array; the marshalled size of VA_RS_Struct is the
            // stride from one record to the next.
            VA_RS_Struct rs = new VA_RS_Struct();
            int cbRecord = Marshal.SizeOf( rs );

            IntPtr curr = VA_RS_Ptr;
            int lpStrType = 0;
            string tName = null;
            do {
                rs = (VA_RS_Struct)Marshal.PtrToStructure(curr, 
                                                    typeof(VA_RS_Struct));

                // A zero type pointer ends the table. If any record was seen, on_type(null) tells
                // the caller to finish its last group; a table that starts with the terminator
                // produces no callbacks at all.
                if( rs.lpStrType == 0 )
                {
                    if( lpStrType == 0 )
                        break;
                    else {
                        on_type.Invoke(null);
                        break;
                    }
                }

                // Types are detected by pointer value, not by text, so records of one type must be
                // consecutive and share one name pointer; a type that reappears later triggers
                // on_type again.
                if( lpStrType != rs.lpStrType ) {
                    lpStrType = rs.lpStrType;
                    tName = Marshal.PtrToStringAnsi(new IntPtr(rs.lpStrType));
                    on_type.Invoke(tName);
                }

                string subType = Marshal.PtrToStringAnsi(
                                                    new IntPtr(rs.lpStrSubType));
                string kw = Marshal.PtrToStringAnsi(
                                                    new IntPtr(rs.lpStrKeyWord));
                string dscr = Marshal.PtrToStringAnsi(
                                                    new IntPtr(rs.lpStrDescription));
                Casing casing = Casing.None;
                // rs_casing takes the name style chosen by ModifiersCase; any letter other than L,
                // P or U leaves it None, and then only 'D' can add a flag.
                Casing rs_casing = Casing.None;

                // Name modifiers are set first
                switch( (char)rs.ModifiersCase )
                {
                    case 'L':
                        rs_casing = Casing.lower_case_name;
                        break;
                    case 'P':
                        rs_casing = Casing.Pascal_Case_Name;
                        break;
                    case 'U':
                        rs_casing = Casing.UPPER_CASE_NAME;
                        break;
                    default:
                        break;
                }

                // Each letter of the modifiers text masks the chosen style down to one flag. For
                // example, ModifiersCase 'P' with modifiers "DUL" gives Default | Upper | Lower,
                // which Keywords expands to $kw$, $kw_Upper$ and $kw_Lower$. Letters not listed
                // are ignored.
                string modifiers = Marshal.PtrToStringAnsi(new IntPtr(rs.lpStrModifiers));

                foreach( char ch in modifiers )
                {
                    switch( ch )
                    {
                        case 'C':       // camelCase
                            casing |= rs_casing & Casing.CamelCaseMask;
                            continue;
                        case 'D':       // Default
                            casing |= Casing.Default;
                            continue;
                        case 'L':       // lowercase
                            casing |= rs_casing & Casing.LowerCaseMask;
                            continue;
                        case 'P':       // PascalCase
                            casing |= rs_casing & Casing.PascalCaseMask;
                            continue;
                        case 'U':       // UPPERCASE
                            casing |= rs_casing & Casing.UpperCaseMask;
                            continue;
                    }
                }
                on_rs.Invoke( subType, kw, casing, dscr );
                // Moves to the next record; the loop normally leaves through the break at the
                // terminator.
                curr += cbRecord;
            }while( rs.lpStrType != 0 );
        }

        internal static Dictionary<string, ReservedStringGroup> Groups
        {
            get
            {
                if( m_items == null )
                {
                    // rs_list is the group being filled. On each type change it is stored under
                    // its Name, and the final null call stores the last group. A later group with
                    // the same Name replaces an earlier one, and unlike FillMenuItems no type is
                    // filtered out.
                    ReservedStringGroup rs_list = null;
                    m_items = new Dictionary<string, ReservedStringGroup>();

                    Process_VA_RS( 
                            (tName) => {
                            if( rs_list != null )
                                    m_items[rs_list.Name] = rs_list;
                            if( tName != null )
                                rs_list = new ReservedStringGroup(tName.Replace("&",""));
                            },
                            (subType, kw, casing, dscr) =>
                            {
                               // Entries get the current group as category and a name wrapped in
                               // '$' with any '&' removed.
                               if( rs_list != null )
                                    rs_list.Add( new ReservedString($"${kw.Replace("&","")}$", casing,
                                            dscr, rs_list) );
                            }
                            );
                }
                return m_items;
            }
        }
        #endregion
    }
}
