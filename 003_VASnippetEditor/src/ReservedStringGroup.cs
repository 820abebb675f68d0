/*
 * Holds a named category of ReservedString entries and derives a TypeMask for it from the category
 * name. TypeMask is a flags enum: each single bit stands for one category, and the combined values
 * let callers test several categories with one bitwise AND. Static helpers map a category name or
 * a sub-type code to a mask.
 */
using System.Collections.Generic;

namespace VASnippetEditor
{
    class ReservedStringGroup : List<ReservedString>
    {
        [System.Flags]
        internal enum TypeMask
        {
            None = 0,
            Date = 1 << 0,
            Time = 1 << 1,
            File = 1 << 2,
            General = 1 << 3,
            SymbolContext = 1 << 4,
            GUID = 1 << 5,
            Refactor_Common = 1 << 6,
            Refactor_FromUsage = 1 << 7,
            ProjectSolution = 1 << 8,//NOTE: not a legitimate "Category" per se
            /// <summary>
            /// The combined masks below are unions of the single bits; test membership with a
            /// bitwise AND against them.
            /// </summary>
            RefactorAll = Refactor_Common | Refactor_FromUsage,
            DateTime = Date | Time,
            Generated = DateTime | File | GUID | ProjectSolution,
            /// <summary>
            /// Every single bit except the two refactoring bits.
            /// </summary>
            NonRefactoring = General | Date | Time | File | SymbolContext | GUID | ProjectSolution,
            /// <summary>
            /// Sets all nine single bits.
            /// </summary>
            Any = DateTime | File | General | SymbolContext | GUID | RefactorAll | ProjectSolution,
        };

        private TypeMask m_type;

        //start
        internal ReservedStringGroup(string name)
        {
            this.Name = name;
            // Fixed at construction; setting Name later does not update Type.
            m_type = TypeFromCategoryName(name);
        }

        //categorize string as a type
        internal static TypeMask TypeFromCategoryName(string strType)
        {
            // Matching is exact and case-sensitive; any unlisted name, including null, falls to
            // default and gives None.
            TypeMask maskType = TypeMask.None;
            switch (strType)
            {
                case "Date":
                    maskType = TypeMask.Date;
                    break;
                case "Time":
                    maskType = TypeMask.Time;
                    break;
                case "File":
                    maskType = TypeMask.File;
                    break;
                case "Project/Solution":
                    maskType = TypeMask.File;
                    break;
                case "General":
                    maskType = TypeMask.General;
                    break;
                case "Symbol Context":
                    maskType = TypeMask.SymbolContext;
                    break;
                case "GUID":
                    maskType = TypeMask.GUID;
                    break;
                case "Refactor":
                    maskType = TypeMask.Refactor_Common;
                    break;
                default:
                    break;
            }
            return maskType;
        }

        /// <summary>
        /// Maps a sub-type code to a refactoring bit; "FU" is the only code recognised, and
        /// anything else gives None.
        /// </summary>
        internal static TypeMask TypeFromSubType(string strSubType)
        {
            TypeMask maskType = TypeMask.None;
            switch (strSubType)
            {
                case "FU":
                    maskType = TypeMask.Refactor_FromUsage;
                    break;
                default:
                    break;
            }
            return maskType;
        }

        internal TypeMask Type { get { return m_type; } }
        internal string Name { get; set; }
    }
}
