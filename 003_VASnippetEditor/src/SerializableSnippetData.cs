/*
 * Maps snippets to and from an XML form: each SerializableSnippetData holds a snippet's language,
 * title, shortcut, description and code as elements under VA_Snippet, and the list class
 * serializes a collection of them under VA_Snippets_List with an Items array. Copying from a
 * snippet turns null fields into empty strings, and copying back substitutes "Cpp" for a missing
 * language. AddSnippet and GetSnippet wrap these two copies for the list.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace VASnippetEditor
{
    [XmlRoot("VA_Snippet")]
    public class SerializableSnippetData
    {
        /// <summary>
        /// Returns the fallback for null or empty input, e.g. prepare_str(null, "Cpp") yields
        /// "Cpp", while non-empty text comes back unchanged.
        /// </summary>
        static string prepare_str(string str, string default_str = "")
        {
            if (string.IsNullOrEmpty(str))
                return default_str; 
            return str;
        }

        #region Props

        [XmlElement("Language")]
        public string Language { get; set; }

        [XmlElement("Title")]
        public string Title { get; set; }

        [XmlElement("Shortcut")]
        public string Shortcut { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("Code")]
        public string Code { get; set; }

        #endregion

        #region get / set data
        internal void GetSnippetData(Snippet snippet)
        {            
            Language = prepare_str(snippet.LanguageName);
            Title = prepare_str(snippet.FullTitle);
            Shortcut = prepare_str(snippet.FullShortcut);
            Description = prepare_str(snippet.Description);
            Code = prepare_str(snippet.Code);
        }
        internal void SetSnippetData(Snippet snippet)
        {
            // Values go in the order language, description, code, shortcut, title, which differs
            // from the order of the properties above.
            snippet.Set(prepare_str(Language, "Cpp"),
                        prepare_str(Description),
                        prepare_str(Code),
                        prepare_str(Shortcut),
                        prepare_str(Title));
        }
        #endregion
    }

    [XmlRoot("VA_Snippets_List")]
    public class SerializableSnippetDataList : List<SerializableSnippetData>
    {
        /// <summary>
        /// Exposes the list's contents to the serializer: the getter returns a fresh array, and the
        /// setter replaces all existing entries with the given ones.
        /// </summary>
        [XmlArray(ElementName = "Items")]
        public SerializableSnippetData[] Items
        {
            get
            {
                return ToArray();
            }
            set
            {
                this.Clear();
                this.AddRange(value);
            }
        }
        #region add / get snippet
        internal void AddSnippet(Snippet snipp)
        {
            var newItem = new SerializableSnippetData();
            newItem.GetSnippetData(snipp);
            Add(newItem);
        }
        /// <summary>
        /// An out-of-range index returns null instead of throwing; otherwise a new Snippet tied to
        /// parent is filled from the stored data.
        /// </summary>
        internal Snippet GetSnippet(int index, SnippetsManager parent)
        {
            if (index < 0 || index >= Count)
                return null;

            var newItem = new Snippet(parent);
            this[index].SetSnippetData(newItem);
            return newItem;
        }
        #endregion
    }
}
