/*
 * Keeps plugin settings as an in-memory string dictionary backed by one XML file. The constructor
 * loads the file at once, and Dispose writes the whole dictionary back, so changes persist only
 * when the store is disposed. Keys and values that contain characters XML cannot hold are escaped
 * by EncodeString and stored under separate "encoded" attribute names. Load decodes those
 * attributes, so text round-trips. A failed load sets a flag that keeps Save from replacing the
 * unreadable file with an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;

namespace DradaVia.SourceLinks
{
    sealed class PluginSettingsStore : Dictionary<string, string>, IPluginSettingsStore
    {
        const string RootName = "settings";
        const string EntryName = "item";
        const string KeyName = "key";
        const string ValueName = "value";
        const string KeyEncodedName = "key_encoded";
        const string ValueEncodedName = "value_encoded";

        readonly string _filePath;
        /// <summary>
        /// Set only when Load throws; a missing file is not a failure and leaves the flag clear.
        /// </summary>
        bool _loadFailed; // a file that could not be read is not overwritten with nothing

        public PluginSettingsStore(string filePath)
        {
            _filePath = filePath;
            Load();
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            string result;
            if (TryGetValue(key, out result))
                return result;
            return defaultValue;
        }

        /// <summary>
        /// An enum is parsed from its name or number text; other types go through
        /// Convert.ChangeType. For example, "42" read as int gives 42, while "abc" throws inside
        /// and the default is returned. A missing key also returns the default.
        /// </summary>
        public T GetValueOrDefaultAs<T>(String key, T defaultValue) where T : IConvertible
        {
            String sResult;
            if (TryGetValue(key, out sResult))
            {
                try
                {
                    if (typeof(T).IsEnum)
                        return (T)Enum.Parse(typeof(T), sResult);
                    else
                        return (T)Convert.ChangeType(sResult, typeof(T));
                }
                catch (Exception)
                {
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Saving happens here and nowhere else, so a store that is never disposed loses its
        /// changes.
        /// </summary>
        public void Dispose()
        {
            Save();
        }

        /// <summary>
        /// Clear runs first so a reload never mixes old and new entries.
        /// </summary>
        void Load()
        {
            try
            {
                Clear();
                if (File.Exists(_filePath) == false)
                    return;

                // DTDs are ignored and no resolver is set, so reading the file does not fetch
                // external resources.
                var readerSettings = new XmlReaderSettings()
                {
                    DtdProcessing = DtdProcessing.Ignore,
                    XmlResolver = null,
                };
                XDocument doc;
                using (var reader = XmlReader.Create(_filePath, readerSettings))
                {
                    doc = XDocument.Load(reader);
                }
                // A file whose root element is not "settings" loads as an empty store without
                // setting the failure flag.
                if (RootName == doc?.Root?.Name)
                {
                    foreach (var elm in doc.Root.Elements(EntryName))
                    {
                        // The plain attribute wins over the encoded one; an entry with neither key
                        // attribute is skipped.
                        var aKey = elm.Attribute(KeyName) ?? elm.Attribute(KeyEncodedName);
                        var key = aKey?.Value;
                        if (key == null)
                            continue;
                        if (aKey?.Name == KeyEncodedName)
                            key = XmlConvert.DecodeName(key);

                        // An entry with no value attribute loads with a null value, which is how
                        // Save writes a null value.
                        var aValue = elm.Attribute(ValueName) ?? elm.Attribute(ValueEncodedName);
                        var value = aValue?.Value;
                        if (aValue?.Name == ValueEncodedName)
                            value = XmlConvert.DecodeName(value);

                        // Indexer assignment means a duplicate key later in the file overwrites
                        // the earlier one.
                        this[key] = value;
                    }
                }
            }
            catch (Exception)
            {
                _loadFailed = true;
            }
        }

        void Save()
        {
            // If the load failed but entries were added since, the file is still overwritten with
            // those entries.
            if (_loadFailed && Count == 0)
                return;
            try
            {
                var doc = new XDocument();
                var root = new XElement(RootName);
                doc.Add(root);
                foreach (var item in this)
                {
                    // SetAttributeValue with a null value adds no attribute, so null values are
                    // written as entries without a value.
                    var elm = new XElement(EntryName);
                    string sKey = item.Key;
                    if (EncodeString(ref sKey))
                        elm.SetAttributeValue(KeyEncodedName, sKey);
                    else
                        elm.SetAttributeValue(KeyName, sKey);

                    var sValue = item.Value;
                    if (EncodeString(ref sValue))
                        elm.SetAttributeValue(ValueEncodedName, sValue);
                    else
                        elm.SetAttributeValue(ValueName, sValue);
                    root.Add(elm);
                }
                // Any exception while building or writing the file is swallowed, leaving the
                // previous file as it was.
                doc.Save(_filePath);
            }
            catch (Exception)
            {
            }
        }

/// <summary>
/// Ensures that the string <paramref name="name"/> contains only valid  XML characters. Returns true if 
/// the input string was changed, false otherwise. 
/// 
/// This method is based on information from the following sources:
/// http://www.w3.org/TR/REC-xml/#charsets and http://msdn2.microsoft.com/en-us/library/ms256048(vs.80).aspx
/// </summary>
/// <param name="name">String to encode</param>
/// <returns>Returns true if the input string was changed, false otherwise</returns>
        static bool EncodeString(ref string name)
        {
            // The lazy builder is only allocated once a character actually needs escaping.
            if (string.IsNullOrEmpty(name))
                return false;

            var result = new Lazy<StringBuilder>(() => new StringBuilder());

            /* Prefetch place where we're going to resume matching after an encoding */
            System.Text.RegularExpressions.Match m = null;
            // next holds the index of an underscore that starts a match of the escape pattern, or
            // -1 when there is none.
            int next = -1;
            var firstUnderscore = name.IndexOf('_');
            if (firstUnderscore >= 0)
            {
                // The pattern's lookbehind needs the underscore before the X, so the match index
                // is one past the underscore; next is moved back onto it.
                m = _encRgx.Value.Match(name, firstUnderscore);
                if (m != null && m.Success)
                    next = m.Index - 1;
                else
                    m = null;
            }

            /* Check each character in the input string */
            int length = name.Length;
            int last = 0;
            for (int i = 0; i < length; i++)
            {
                if (XmlConvert.IsXmlChar(name[i]) == false
                    || i == next /* dodge inadvertent XML encoding */)
                {
                    /* 
                     * An underscore that starts text looking like an encoded sequence
                     * is encoded itself, so decoding gives back the original text.
                     * Then look for the next such sequence.
                     */
                    if (i == next && m != null && m.Success)
                    {
                        // Searching restarts after the underscore just escaped, so the closing
                        // underscore of the matched sequence can start the next match.
                        firstUnderscore = name.IndexOf('_', i + 1);
                        if (firstUnderscore >= i)
                        {
                            m = _encRgx.Value.Match(name, firstUnderscore);
                            if (m != null && m.Success)
                                next = m.Index - 1;
                            else
                                m = null;
                        }
                        else
                            m = null;
                    }

                    result.Value.Append(name, last, i - last);
                    result.Value.Append("_x");

                    // A surrogate pair reaching this branch is escaped as one 8-digit code point
                    // and both chars are consumed.
                    if (length > i + 1 && char.IsHighSurrogate(name[i]) && char.IsLowSurrogate(name[i + 1]))
                    {
                        var surrogate = char.ConvertToUtf32(name[i], name[i + 1]);
                        result.Value.Append(surrogate.ToString("X8", CultureInfo.InvariantCulture));
                        last = i + 2;
                        i++;
                    }
                    else
                    {
                        result.Value.Append(((int)name[i])
                            .ToString("X4", CultureInfo.InvariantCulture));
                        last = i + 1;
                    }
                    result.Value.Append("_");
                }
            }

            // last only moves when something is escaped, and an escape at index 0 still sets it to
            // at least 1, so 0 means the input is unchanged.
            if (last == 0)
                return false; /* no changes */
            if (last < length)
                result.Value.Append(name, last, length - last);

            name = result.Value.ToString();
            return true;
        }

        /// <summary>
        /// Matches an X or x escape body of 4 or 8 hex digits ending in "_" that directly follows
        /// an underscore.
        /// </summary>
        static readonly Lazy<Regex> _encRgx = new Lazy<Regex>(() =>
            new Regex("(?<=_)[Xx]([0-9a-fA-F]{4}|[0-9a-fA-F]{8})_", RegexOptions.Compiled));
    }
}
