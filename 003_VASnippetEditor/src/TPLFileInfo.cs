using System.Text;

namespace VASnippetEditor {
    // This is a container for holding TPL file info
    internal class TPLFileInfo {
        public System.Text.Encoding Encoding { get; set; }
        public string FileName { get; set; }
        public SnippetList Snippets { get; private set; }
        public bool IsWritable { get; set; }
        private bool m_dirty;

        public bool IsDirty {
            get {
                if (m_dirty) { return true; }

                // Determine if snippets are dirty
                m_dirty = SnippetFilter.AnyDirty(Snippets);
                return m_dirty;
            }

            set { m_dirty = value; }
        }

        public TPLFileInfo() {
            Snippets = new SnippetList();
        }
    };
}
