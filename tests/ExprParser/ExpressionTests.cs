/*
 * Tests the expression parser through Expression.Evaluate, with the test class itself as symbol
 * provider. In it, x is 5.0 and title is a string, and any ArrayMembers name gives an ArrayType
 * over "abc" and "xyz"; no functions are supplied. Evaluates runs each case under German culture
 * and expects no error text, while ReportsErrors expects null and the message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ExprParser;
using Xunit;

namespace Tests.ExprParser
{
    public class ExpressionTests : ISymbolProvider
    {
        public bool GetVariable(string name, out object obj)
        {
            Expression.ArrayMembers m;
            obj = name == "x" ? 5.0 : name == "title" ? "Hello World" : Enum.TryParse(name, out m) ? new Expression.ArrayType(m, "abc", "xyz") : null;
            return obj != null;
        }

        public bool GetFunction(string name, List<object> args, out Func<List<object>, object> fnc) { fnc = null; return false; }

        static object Eval(string text, TextWriter err) { return new Expression(text, err) { SymbolProvider = new ExpressionTests() }.Evaluate(); }

        /// <summary>
        /// The first case gives 4 only if ^ binds tighter than %: 1 + 6 - (8 % 5 = 3).
        /// </summary>
        [Theory]
        [InlineData("1+2*3 - 2^3 % 5", 4.0)]
        [InlineData("(-2+3) * -x", -5.0)]
        [InlineData("1 <= 2 && 2 >= 3 == false && 1 <> 2", true)]
        [InlineData("!(x > 4) || not (x <= 5)", false)]
        [InlineData("'abc' starts 'a' and 'abc' not iends 'C' or 'abc' vblike 'b*'", false)]
        [InlineData("title like '%world' && title idiffers 'hello world'", false)]
        [InlineData("'abcd' like 'b%' || !('ab\\ncd' like 'a%d')", false)]
        [InlineData("number('2.5') * 2", 5.0)]
        [InlineData("any like '%b%' && none equals 'q' && !(each contains 'b')", true)]
        [InlineData("CASE x WHEN 4 THEN 'four' ELSE 'other' END", "other")]
        [InlineData("CASE WHEN x > 9 THEN 'big' WHEN x > 3 THEN 'mid' ELSE 'small' END", "mid")]
        [InlineData("CASE x WHEN 5 THEN 1 ELSE 0 END + CASE WHEN x > 9 THEN 1 ELSE 2 END", 3.0)]
        public void Evaluates(string text, object expected)
        {
            var err = new StringWriter();
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma for the decimal point
            try { Assert.Equal(expected, Eval(text, err)); }
            finally { CultureInfo.CurrentCulture = culture; }
            // Any text written to the error writer fails the case, even when the value is right.
            Assert.Equal("", err.ToString());
        }

        [Theory]
        [InlineData("y + 1", "Unknown symbol: y")]
        [InlineData("format(1)", "Wrong use of identifier FORMAT")]
        [InlineData("'abc' regex '(a{'", "Internal error: ")]
        public void ReportsErrors(string text, string message)
        {
            var err = new StringWriter();
            // A failed evaluation gives null, and its message, after "Query error: ", lands in the
            // writer.
            Assert.Null(Eval(text, err));
            Assert.Contains("Query error: " + message, err.ToString());
        }
    }
}
