/*
 * Exercises the snippet editor's reserved-string table, delayed actions, placeholder parsing and
 * search filter. The static constructor lays out a native table of VA_RS_Struct records and points
 * ReservedString.VA_RS_Ptr at it before any test runs, so every ReservedString check reads these
 * three rows.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Threading;
using VASnippetEditor;
using Xunit;

namespace Tests.SnippetEditor
{
    public class SnippetEditorTests
    {
        [DllImport("libc")]
        static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

        // The product hands over a table of VA_RS_Struct records with 32-bit string pointers,
        // ended by a record without a type; it is laid out here in the low 2 GB (MAP_32BIT).
        static SnippetEditorTests()
        {
            var rows = new[] {
                new { type = "&Date", kw = "YEAR", mcase = (byte)0, mods = "D", dscr = "Year" },
                new { type = "&File", kw = "FILE_BASE", mcase = (byte)'U', mods = "DUL", dscr = "File base" },
                new { type = "&File", kw = "FILE", mcase = (byte)0, mods = "D", dscr = "File" },
            };
            IntPtr mem = mmap(IntPtr.Zero, (UIntPtr)4096, 3, 0x02 | 0x20 | 0x40, -1, IntPtr.Zero);
            // Records fill the start of the page, and one unwritten slot after them ends the
            // table; strings are packed after that slot, so str starts at four record sizes here.
            int size = Marshal.SizeOf(typeof(VA_RS_Struct)), str = size * (rows.Length + 1);
            // Appends s with a NUL terminator after the previous string and returns its start as
            // the 32-bit value the records store; for example "D" takes two bytes, so the next
            // string begins two bytes later.
            Func<string, int> put = s =>
            {
                byte[] b = Encoding.ASCII.GetBytes(s + "\0");
                Marshal.Copy(b, 0, mem + str, b.Length);
                str += b.Length;
                // str has already moved past the copied bytes, so subtracting b.Length gives the
                // string's own start.
                return (int)mem + str - b.Length;
            };
            var types = rows.Select(r => r.type).Distinct().ToDictionary(t => t, put); // one string per type, as in the product
            for (int i = 0; i < rows.Length; i++)
            {
                // Every record gets an empty subtype and its own modifier, keyword and description
                // strings, while rows of one type share a single type string.
                var rs = new VA_RS_Struct { lpStrType = types[rows[i].type], lpStrSubType = put(""), ModifiersCase = rows[i].mcase,
                    lpStrModifiers = put(rows[i].mods), lpStrKeyWord = put(rows[i].kw), lpStrDescription = put(rows[i].dscr) };
                Marshal.StructureToPtr(rs, mem + i * size, false);
            }
            ReservedString.VA_RS_Ptr = mem;
        }

        [Fact]
        public void ReservedStringTableIsReadIntoGroupsAndKeywords()
        {
            // The leading ampersand is dropped from the group names, and both &File rows land in
            // one group.
            Assert.Equal(new[] { "Date", "File" }, ReservedString.Groups.Keys.OrderBy(k => k));
            Assert.Equal(2, ReservedString.Groups["File"].Count);
            var rs = ReservedString.Find("$FILE_BASE_LOWER$");
            // FILE_BASE with modifiers DUL expands into plain, _UPPER and _LOWER keywords wrapped
            // in dollar signs, and any of them finds the same entry.
            Assert.Equal(new[] { "$FILE_BASE$", "$FILE_BASE_UPPER$", "$FILE_BASE_LOWER$" }, rs.Keywords);
            Assert.Equal("File base in UPPERCASE", rs.Descriptions[1]);
            Assert.True(ReservedString.IsReservedString("$YEAR$"));
            // YEAR carries only the D modifier, so no _UPPER variant is reserved for it.
            Assert.False(ReservedString.IsReservedString("$YEAR_UPPER$"));
        }

        [Fact]
        public void DelayedActionMayScheduleAFollowUp()
        {
            var frame = new DispatcherFrame();
            // The timer ends the nested frame after two seconds, so the test cannot hang if the
            // follow-up never runs.
            new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Normal, (s, e) => frame.Continue = false, Dispatcher.CurrentDispatcher).Start();
            var delayed = new DelayedInvoke();
            bool follow_up = false;
            // The outer action starts a second delayed action from inside its own callback, and
            // only that follow-up sets the flag and ends the frame early.
            delayed.BeginAction(1, () => delayed.BeginAction(1, () => { follow_up = true; frame.Continue = false; }));
            Dispatcher.PushFrame(frame);
            Assert.True(follow_up);
        }

        [Fact]
        public void PlaceholdersSplitIntoLiteralsReservedStringsAndUserKeywords()
        {
            // The input holds a literal $$, a reserved string, a user keyword whose text after =
            // nests $YEAR$, and a user keyword with plain text after =.
            const string code = "a$$b $YEAR$ $name=$YEAR$-x$ $val=1$";
            var all = Placeholder.GetAllDollarEnclosed(code);
            Assert.Equal(new[] { "$$", "$YEAR$", "$name=$YEAR$-x$", "$val=1$" }, all.Select(p => code.Substring(p.Index, p.Length)));
            Assert.Equal(new[] { false, false, true, true }, all.Select(p => p.isUserKW));
            // The nested $YEAR$ is reported in its enclosing match's subItems, with an index into
            // the whole string rather than into the match.
            var sub = all[2].subItems.Single();
            Assert.Equal("$YEAR$", code.Substring(sub.Index, sub.Length));
            Assert.False(sub.isUserKW);
            // a literal $$ alone is no user input
            Assert.Null(Placeholder.FindDollarEnclosed("x $$ y", 0, p => p.isUserKW, false));
        }

        [Fact]
        public void SearchMatchStartsAtTheGivenIndex()
        {
            var filter = new SF_Searching();
            Exception ex;
            filter.SetFilter("Code", "ab", false, false, false, false, out ex);
            // Searching from index 1 skips the "ab" at 0, so the first match found is the one at
            // 3.
            Assert.Equal(3, filter.GetMatch("ab ab", 1).Index);
        }
    }
}
