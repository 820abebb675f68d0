/*
 * Declares a two-member snippet filter enum and a struct holding five int fields and one byte
 * field.
 */
namespace VASnippetEditor
{
    internal enum VA_SnippetFilter
    {
        /// <summary>
        /// Zero is the enum default, so an uninitialized filter reads as Unspecified.
        /// </summary>
        Unspecified = 0,
        Refactor,
    }

    struct VA_RS_Struct
    {
        internal int
        	lpStrType			;
        internal int
        	lpStrSubType		;
        internal byte
        	ModifiersCase		;
        internal int
        	lpStrModifiers		;
        internal int
        	lpStrKeyWord		;
        internal int
        	lpStrDescription	;
    }
}
