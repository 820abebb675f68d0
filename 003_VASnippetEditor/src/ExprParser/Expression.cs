/*
 * Evaluates a text expression against built-in functions, caller-set variables and optional
 * external hooks, and returns the result as an object. The constructor first rewrites any CASE ...
 * END into a case(...) call. It then splits the text into tokens with one regex and folds
 * "!"/"not" into the identifier that follows. Evaluate walks those tokens by recursive descent:
 * Expr covers one precedence level per ops_arrs entry, and Factor handles names, numbers, quoted
 * text and parentheses. Each operator is computed as soon as it is parsed, so no tree is built.
 * Every parsing method shares the single token cursor advanced by MoveNext, and a null CurrText
 * marks the end of input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using System.IO;
using Microsoft.VisualBasic;

namespace ExprParser
{
	public partial class Expression
	{
		/// <summary>
		/// Quantifier carried by an ArrayType: each, any and none decide how CastToBool, Compare
		/// and IsMatch fold per-element results; a plain array falls through those loops to false.
		/// </summary>
		public enum ArrayMembers { each, any, none, array }

		// terminals are quoted strings, identifiers, 
		// e.g. "abc"  'abc'  _xyz  _12  12.3 
		private static readonly string p_dq_text = @"(?:""""|""[^""\\]*(?:\\.[^""\\]*)*"")";
		private static readonly string p_sq_text = @"(?:''|'[^'\\]*(?:\\.[^'\\]*)*')";
		/// <summary>
		/// An optional leading '!' followed by either '_' plus word characters, or a first word
		/// character that is neither an ASCII digit nor '_' (.NET class subtraction) plus word
		/// characters.
		/// </summary>
		private static readonly string p_identifier = @"(?:!?_\w+|!?[\w-[0-9_]]\w*)";
		/// <summary>
		/// Two-character operators come before the one-character set in the combined pattern, so
		/// "&lt;=" is taken whole rather than as "&lt;" and "=".
		/// </summary>
		private static readonly string p_two_char_op = @"(?:\!\=|\=\=|\<\=|\>\=|\<\>|\|\||\&\&)";
		private static readonly string p_one_char_op = @"(?:[\|\&\-\+\*\/\%\!\(\)])";
		private static readonly string p_number = @"(?:\d+(?:\.\d+)?)";
		/// <summary>
		/// Catch-all for any other single non-space character; this is how '&lt;', '&gt;', ',', ')'
		/// and '^' become tokens.
		/// </summary>
		private static readonly string p_other_char = @"(?:\S)";

		/// <summary>
		/// Each match is one token in group 1 with its surrounding whitespace consumed;
		/// alternatives are tried in order: quoted text, identifier, two-char operator, one-char
		/// operator, number, any other character.
		/// </summary>
		private static Regex m_parser = new Regex(
			string.Format(@"\s*({0}|{1}|{2}|{3}|{4}|{5}|{6})\s*", p_dq_text, p_sq_text, p_identifier, p_two_char_op, p_one_char_op, p_number, p_other_char),
			RegexOptions.Compiled
		);
		/// <summary>
		/// Finds a CASE ... END span (lazy, so it stops at the first END) for the constructor to
		/// rewrite as a case(...) call.
		/// </summary>
		private static Regex m_case_regex = new Regex(@"(?<=(\W|^\W*))\bCASE\b\s.*?\s\bEND\b(?=(\W|\W*$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Strips the leading CASE and an optional WHEN that directly follows it, leaving "case("
		/// in their place.
		/// </summary>
		private static Regex m_case_regex_replace_case = new Regex(@"^\bCASE\b\s+(WHEN\s)?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static Regex m_case_regex_replace_end = new Regex(@"\s\bEND\b$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Each space-delimited WHEN, THEN or ELSE becomes a comma separating case(...) arguments.
		/// </summary>
		private static Regex m_case_regex_replace_else = new Regex(@"\s\b(WHEN|THEN|ELSE)\b\s", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Raised for misuse the evaluator detects itself; Evaluate catches it and reports its
		/// message through OnError.
		/// </summary>
		private class EvalException : Exception
		{
			public EvalException(string format, params object[] args) : base(string.Format(format, args)) { }
		}

		private class WrongUseOfIdentifierException : EvalException
		{
			public WrongUseOfIdentifierException(string identifier) : base("Wrong use of identifier {0}", identifier) { }
		}

		/// <summary>
		/// Name/value pair passed to the constructor and stored through SetVar.
		/// </summary>
		public class Var
		{
			public string Name;
			public object Value;
		}

		/// <summary>
		/// Lets a left operand supply its own result for an operator; EvalOpObj asks it first and
		/// uses its result only when Eval returns true.
		/// </summary>
		private interface IEvaluable
		{
			bool Eval(string op, object a, object b,out object result);
		}

		/// <summary>
		/// One lexical unit; Start and Length refer to the expression text after the CASE rewrite,
		/// and Type is inferred from the text unless a constructor is given one.
		/// </summary>
		public class Token {
			public string Text;
			public int Start;
			public int Length;
			public TType Type;

			public enum TType {
				Empty,
				Operator,
				Identifier,
				NegatedIdentifier,
				Number,
				Text,
				NestedExpression,
			}

			/// <summary>
			/// Reads group 1 so the token excludes the whitespace the parser regex consumes around
			/// it.
			/// </summary>
			public Token(Match m) {
				var grp = m.Groups[1];
				Text = grp.Value;
				Start = grp.Index;
				Length = grp.Length;
				Type = GetTokenType(Text);
			}
			public Token(string text, int pos) {
				Text = text;
				Start = pos;
				Length = text.Length;

				Type = GetTokenType(Text);
			}
			public Token(string text, int pos, TType type) {
				Text = text;
				Start = pos;
				Type = type;
				Length = text.Length;
			}
			public Token(string text, int pos, int length) {
				Text = text;
				Start = pos;
				Length = length;

				Type = GetTokenType(Text);
			}
			public Token(string text, int pos, int length, TType type) {
				Text = text;
				Start = pos;
				Type = type;
				Length = length;
			}


			/// <summary>
			/// Uses invariant-culture comparison so "NOT" and "not" match regardless of the current
			/// culture.
			/// </summary>
			public bool TextEquals(string str, bool ignore_case)
			{
				return string.Equals(str, Text, ignore_case ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture);
			}

			public bool IsEmpty { get { return Type == TType.Empty; } }
			public bool IsOperator { get { return Type == TType.Operator; } }
			public bool IsIdentifier { get { return Type == TType.Identifier; } }
			public bool IsNegatedIdentifier { get { return Type == TType.NegatedIdentifier; } }
			public bool IsNumber { get { return Type == TType.Number; } }
			public bool IsText { get { return Type == TType.Text; } }
			public bool IsNestedExpression { get { return Type == TType.NestedExpression; } }

			/// <summary>
			/// Digits are accepted only when start is false, i.e. after the first character.
			/// </summary>
			public static bool isIdentifierChar(char ch, bool start = true)
			{
				if(ch=='_' || char.IsLetter(ch))
					return true;

				if(false == start)
					return char.IsDigit(ch);

				return false;
			}
			/// <summary>
			/// Classifies by the first one or two characters only. For example "12" is Number, "_x"
			/// Identifier, "!x" NegatedIdentifier, "!=" Operator (the '=' is not an identifier
			/// char), "'a'" Text and "(" NestedExpression, while ")" and "," fall to Operator.
			/// </summary>
			internal static TType GetTokenType(string s)
			{
				if (string.IsNullOrEmpty(s)) 
					return TType.Empty;

				char ch = s[0];
				char ch2 = s.Length<2?'\0': s[1] ;
				if (char.IsDigit(ch)) 
					return TType.Number;

				if(isIdentifierChar(ch))
					return TType.Identifier;

				if (ch == '!' && isIdentifierChar(ch2))
					return TType.NegatedIdentifier;

				if (ch == '\'' || ch == '"') 
					return TType.Text;

				if (ch == '(') 
					return TType.NestedExpression;

				return TType.Operator;
			}
		}
		/// <summary>
		/// Self-contained cursor over a token list, used by PreprocessTokens; the evaluator itself
		/// moves through m_tokens_index instead.
		/// </summary>
		private class TokenList : List<Token> {
			private int m_index = -1;

			public bool IsValidIndex(int index) { return index >= 0 && index < Count; }
			public Token SafeAt(int index) { return IsValidIndex(index) ? this[index] : null; }
			public int PrevId { get { return m_index - 1; } }
			public int CurrId { get { return m_index; } }
			public int NextId { get { return m_index + 1; } }
			public bool PrevIsValid { get { return IsValidIndex(m_index - 1); } }
			public bool CurrIsValid { get { return IsValidIndex(m_index); } }
			public bool NextIsValid { get { return IsValidIndex(m_index + 1); } }
			public Token Prev { get { return SafeAt(m_index - 1); } }
			public Token Curr { get { return SafeAt(m_index); } }
			public Token Next { get { return SafeAt(m_index + 1); } }
			/// <summary>
			/// Stepping past the end resets the index to -1, which makes Done() true and
			/// Prev/Curr/Next return null.
			/// </summary>
			public bool MoveNext() { if (++m_index < Count) return true; m_index = -1; return false; }
			public bool Done() { return !IsValidIndex(m_index); }
			public bool Start() { m_index = -1; return MoveNext(); }
		}

		// hook for externally provided evaluator
		public IEvaluator Evaluator { get; set; }

		// hook for externally provided symbol evaluator
		public ISymbolProvider SymbolProvider { get; set; }

		// default object
		public object DefaultObject { get; set; }

		/// <summary>
		/// Unwraps IVal values and invokes Func&lt;object&gt; results repeatedly until the value is
		/// neither, so a Func returning an IVal is fully resolved.
		/// </summary>
		private object ResolveObj(object obj)
		{
			if (obj is IVal)
				obj = (obj as IVal).Value;
			if (obj is Func<object>)
				obj = (obj as Func<object>)();

			if (obj is IVal || obj is Func<object>)
				return ResolveObj(obj);

			return obj;
		}

		/// <summary>
		/// Resolves a name in three tiers: the Evaluator hook, then the SymbolProvider (a variable
		/// when args is null, a function otherwise), then the built-in table. A null args means the
		/// name appeared without parentheses, while an empty list means "name()".
		/// </summary>
		private object Eval(string name, List<object> args)
		{
			object result;
			string error_msg;
			if (Evaluator != null)
			{
				if (Evaluator.Evaluate(name, args, out result, out error_msg))
				{
					return ResolveObj( result);
				}
				else
				{
					// A failed Evaluator call with an error message stops the lookup; with an
					// empty message the lookup continues to the next tier.
					if (string.IsNullOrEmpty(error_msg) == false)
					{
						OnError(error_msg);
						return null;
					}
				}
			}

			if (SymbolProvider != null)
			{
				if (args == null)
				{
					if (SymbolProvider.GetVariable(name, out result))
					{
						return ResolveObj(  result);
					}
				}
				else
				{
					Func<List<object>, object> op;
					if (SymbolProvider.GetFunction(name, args, out op))
						return op==null?null:ResolveObj(op(args));
				}
			}

			// Built-in keys carry the argument count: Round with two arguments looks up
			// "Round(2)". If that is absent it tries "Round(*)" for variadic entries, then the
			// bare name. A variable set through SetVar is therefore also found when called with
			// parentheses.
			string sym = (args != null) ? string.Format("{0}({1})", name, args.Count) : name;
			Func<List<object>, object> fnc;
			if (m_bltin_symbols.TryGetValue(sym, out fnc) || m_bltin_symbols.TryGetValue(name + "(*)", out fnc) || m_bltin_symbols.TryGetValue(name, out fnc))
			{
				var result2= fnc(args);
				// Built-in results get one level of IVal or Func unwrapping here, unlike the hook
				// results, which go through ResolveObj.
				if(result2 is IVal)
					return (result2 as IVal).Value;
				if (result2 is Func<object>)
					result2 = (result2 as Func<object>)();
				return result2;
			}

			OnError("Unknown symbol: {0}", sym);
			return null;
		}

		/// <summary>
		/// Convenience form used for operators, so "a + b" looks up "+(2)" and unary minus looks up
		/// "-(1)".
		/// </summary>
		private object Eval(string name, params object[] args)
		{
			return Eval(name, new List<object>(args));
		}

		/// <summary>
		/// Stores a constant under the bare name in the case-insensitive built-in table,
		/// overwriting any entry of that name such as "true". Evaluator and SymbolProvider are
		/// still consulted before it.
		/// </summary>
		public void SetVar(string name, object val)
		{
			if (m_bltin_symbols.ContainsKey(name))
				m_bltin_symbols[name] = a => val;
			else
				m_bltin_symbols.Add(name, a => val);
		}

		/// <summary>
		/// String operators: "+" concatenates, || and &amp;&amp; treat non-empty as true, and
		/// ordering uses string.Compare with the current culture. Any other operator returns null.
		/// </summary>
		private static object EvalOp(string op, string a, string b)
		{
			switch (op)
			{
				case "+": return a + b;
				case "||": return !string.IsNullOrEmpty(a) || !string.IsNullOrEmpty(b);
				case "&&": return !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b);
				case "==": return string.Equals(a,b);
				case "!=": return !string.Equals(a, b);
				case "<=": return string.Compare(a,b) <= 0;
				case ">=": return string.Compare(a,b) >= 0;
				case "<": return string.Compare(a, b) < 0;
				case ">": return string.Compare(a,b) > 0;
			}
			return null;
		}

		/// <summary>
		/// Numeric operators on doubles; division or modulo by zero gives infinity or NaN rather
		/// than an exception.
		/// </summary>
		private static object EvalOp(string op, double a, double b)
		{
			switch (op)
			{
				case "+": return a + b;
				case "-": return a - b;
				case "*": return a * b;
				case "/": return a / b;
				case "%": return a % b;
				case "^": return Math.Pow(a, b);

				case "||": return a != 0 || b != 0;
				case "&&": return a != 0 && b != 0;
				case "==": return a == b;
				case "!=": return a != b;
				case "<=": return a <= b;
				case ">=": return a >= b;
				case "<": return a < b;
				case ">": return a > b;
			}
			return null;
		}

		/// <summary>
		/// Boolean operators; arithmetic and ordering operators are not defined here and yield
		/// null.
		/// </summary>
		private static object EvalOp(string op, bool a, bool b)
		{
			switch (op)
			{
				case "|": return a | b;
				case "&": return a & b;

				case "||": return a || b;
				case "&&": return a && b;
				case "==": return a == b;
				case "!=": return a != b;
			}
			return null;
		}

		/// <summary>
		/// Numbers and numeric strings convert, and anything else becomes 0. For example "1,000.5"
		/// gives 1000.5 because thousands separators are allowed, while "abc" gives 0.
		/// </summary>
		public static double CastToDouble(object obj) {
			double d;
			if (GetNumber(obj, out d))
				return d;
			return 0;
		}

		/// <summary>
		/// An ArrayType becomes its elements one per line. Other values are formatted with
		/// invariant number formatting, and Convert.ToString turns null into an empty string.
		/// </summary>
		public static string CastToString(object obj) {

			if (obj is string)
				return obj as string;

			if (obj is ArrayType)
			{
				return (obj as ArrayType).ToString();
			}

			return Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}

		/// <summary>
		/// Truthiness rules shared by !, iif, case and the word operators.
		/// </summary>
		public static bool CastToBool(object obj) {
			

			if (obj == null) 
				return false;

			// A string is tried as a boolean first ("False" gives false), then as a number ("0"
			// gives false), and otherwise is true when non-empty, so "no" is true.
			if (obj is string)
			{
				string s = obj as string;
				bool b;
				if (bool.TryParse(s, out b))
				{
					return b;
				}

				double d;
				if (double.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out d))
				{
					return d != 0.0d;
				}

				return !string.IsNullOrEmpty(s);
			}

			// Quantified arrays: any is true if some element is true, none if no element is, each
			// if all are. An empty each gives true and an empty any gives false, and a plain list
			// always gives false.
			if (obj is ArrayType)
			{
				var arr = (obj as ArrayType);
				foreach (var el in arr.args)
				{
					var b = CastToBool(el);
					if (b && arr.members == ArrayMembers.any)
						return true;
					if (b && arr.members == ArrayMembers.none)
						return false;
					if (b == false && arr.members == ArrayMembers.each)
						return false;
				}
				if (arr.members == ArrayMembers.any)
					return false;
				if (arr.members == ArrayMembers.none)
					return true;
				if (arr.members == ArrayMembers.each)
					return true;
				return false;
			}
			if (obj is IConvertible)
				return (obj as IConvertible).ToBoolean(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

			return obj != null;
		}

		/// <summary>
		/// Chooses the operator family by operand types in this order: self-evaluating left
		/// operand, both bool, both string, both numeric as double. Any other mix is compared as
		/// booleans, so 'abc' == 1 becomes true == true.
		/// </summary>
		private static object EvalOpObj(string op, object a, object b)
		{
			object result;
			if (a is IEvaluable && (a as IEvaluable).Eval(op, a, b, out result))
				return result;
			if (a is bool && b is bool)
				return EvalOp(op, (bool)a, (bool)b);
			if (a is string && b is string)
				return EvalOp(op, a as string, b as string);
			if (IsNumber(a) && IsNumber(b))
				return EvalOp(op, Convert.ToDouble(a), Convert.ToDouble(b));

			return EvalOp(op, CastToBool(a), CastToBool(b));
		}

		/// <summary>
		/// Builds a date from its arguments: none gives now, one DateTime or parseable string gives
		/// that value, and 3, 6 or 7 integers give y/m/d, then h/m/s, then milliseconds. Any other
		/// shape also returns now.
		/// </summary>
		private static DateTime GetDateTime(List<object> args)
		{
			if (args == null || args.Count == 0) 
				return DateTime.Now;

			if (args.Count == 1 && args[0] is DateTime)
				return (DateTime)args[0];

			DateTime date;
			if (args.Count == 1 && args[0] is string && DateTime.TryParse(args[0] as string, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, DateTimeStyles.None, out date))
				return date;

			if (args.Count == 3)
				return new DateTime(Convert.ToInt32(args[0]), Convert.ToInt32(args[1]), Convert.ToInt32(args[2]));

			if (args.Count == 6)
				return new DateTime(
					Convert.ToInt32(args[0]), Convert.ToInt32(args[1]), Convert.ToInt32(args[2]),
					Convert.ToInt32(args[3]), Convert.ToInt32(args[4]), Convert.ToInt32(args[5]));

			if (args.Count == 7)
				return new DateTime(
					Convert.ToInt32(args[0]), Convert.ToInt32(args[1]), Convert.ToInt32(args[2]),
					Convert.ToInt32(args[3]), Convert.ToInt32(args[4]), Convert.ToInt32(args[5]), Convert.ToInt32(args[6]));

			return DateTime.Now;
		}

		/// <summary>
		/// Holds the argument list of list(), each(), any() or none(); members selects how the
		/// collection is folded when compared, matched or cast to bool.
		/// </summary>
		public class ArrayType
		{
			public ArrayMembers members;
			public List<object> args;
			public ArrayType(params object[] args)
			{
				this.args = new List<object>(args);
				members = ArrayMembers.array;
			}
			public ArrayType(ArrayMembers members, params object[] args)
			{
				this.args = new List<object>(args);
				this.members = members;
			}

			/// <summary>
			/// Each element goes through CastToString and AppendLine, so the result ends with a
			/// line break.
			/// </summary>
			public override string ToString()
			{
				if (args == null)
					return null;
				var sb = new System.Text.StringBuilder();
				foreach (var arg in args)
				{
					sb.AppendLine(CastToString(arg));
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Case-insensitive equality for strings and object.Equals for everything else; used by
		/// icontains on plain lists.
		/// </summary>
		private class ObjEqComparerICase : IEqualityComparer<object>
		{
			public static ObjEqComparerICase Instance = new Expression.ObjEqComparerICase();
			bool IEqualityComparer<object>.Equals(object x, object y)
			{
				if (x == y) return true;
				var xs = x as string;
				var ys = y as string;
				if (xs != null && ys != null)
					return string.Compare(xs, ys, true) == 0;

				return object.Equals(x, y);
			}

			int IEqualityComparer<object>.GetHashCode(object obj)
			{
				return obj.GetHashCode();
			}
		}

		// convertion helper function

		internal static bool IsNumber(object value)
		{
			// Only boxed primitive numeric types qualify, so numeric strings are not numbers here.
			return value is sbyte
					|| value is byte
					|| value is short
					|| value is ushort
					|| value is int
					|| value is uint
					|| value is long
					|| value is ulong
					|| value is float
					|| value is double
					|| value is decimal;
		}

		/// <summary>
		/// Accepts numeric types directly and strings parsed with invariant culture, float syntax
		/// and thousands separators.
		/// </summary>
		private static bool GetNumber(object value, out double number)
		{
			if (IsNumber(value))
			{
				number = Convert.ToDouble(value);
				return true;
			}

			if (value is string)
				return double.TryParse(value as string, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number);

			number = 0;
			return false;
		}

		/// <summary>
		/// Reduces a comparison to an int passed to fnc: strings use string.Compare with the case
		/// flag, and numbers compare as doubles. Values of other or mixed types are checked only
		/// with Object.Equals; if equal fnc sees 0, otherwise the result is false whatever fnc
		/// tests.
		/// </summary>
		private static bool Compare(object a, object b, bool ignore_case, Func<int, bool> fnc)
		{
			if(a as string !=null && b as string !=null)
				return fnc(string.Compare(a as string, b as string, ignore_case));

			if (IsNumber(a) && IsNumber(b))
				return fnc(Convert.ToDouble(a).CompareTo(Convert.ToDouble(b)));

			// When either side is an ArrayType, each element is compared with the other operand
			// and folded by the array's quantifier. For example any(1,5) greater 3 is true at the
			// second element.
			if(a as ArrayType !=null || b as ArrayType !=null)
			{
				object other;
				ArrayType arr;
				bool arr_first=false;
				if(a as ArrayType !=null)
				{
					arr =(a as ArrayType);
					other=b;
					arr_first=true;
				}
				else
				{
					arr =(b as ArrayType);
					other=a;
				}

				foreach (var el in arr.args)
				{
					// Operand order is kept so greater and smaller still read left to right when
					// the array is on the right.
					bool inter= Compare(arr_first?el:other, arr_first?other:el,ignore_case,fnc);
					if(inter && arr.members == ArrayMembers.any)
						return true;
					if(inter && arr.members == ArrayMembers.none)
						return false;
					if(inter == false && arr.members == ArrayMembers.each)
						return false;
				}

				if(arr.members == ArrayMembers.any)
					return false;
				if(arr.members == ArrayMembers.none)
					return true;
				if(arr.members == ArrayMembers.each)
					return true;

				return false;
			}

			if (Object.Equals(a, b))
				return fnc(0);

			return false;
		}

		/// <summary>
		/// Applies a text predicate fnc(input, pattern) with array quantifiers. An array input
		/// tests each element against the pattern, an array pattern tests the input against each
		/// element, and the input array's quantifier decides the result.
		/// </summary>
		private static bool IsMatch(object input, object pattern, Func<string, string, bool> fnc)
		{
			// When both sides are arrays, each input element recurses and reaches the
			// array-pattern branch, so the pattern's quantifier applies per element and the
			// input's quantifier folds those results.
			if(input as ArrayType !=null && pattern as ArrayType !=null){

				var input_as = (input as ArrayType);
				foreach(var pattern_el in input_as.args){
					bool inter = IsMatch(pattern_el,pattern,fnc);
					if(inter && input_as.members == ArrayMembers.any)
						return true;
					if(inter && input_as.members == ArrayMembers.none)
						return false;
					if(inter == false && input_as.members == ArrayMembers.each)
						return false;
				}
				if(input_as.members == ArrayMembers.any)
					return false;
				if(input_as.members == ArrayMembers.none)
					return true;
				if(input_as.members == ArrayMembers.each)
					return true;
				return false;

			}
			if(input as ArrayType !=null){

				var input_as = (input as ArrayType);
				var pattern_txt = CastToString(pattern);
				foreach(var pattern_el in input_as.args){
					var txt = CastToString(pattern_el);
					bool inter = (txt!=null && pattern_txt!=null) ? fnc(txt,pattern_txt) : false;
					if(inter && input_as.members == ArrayMembers.any)
						return true;
					if(inter && input_as.members == ArrayMembers.none)
						return false;
					if(inter == false && input_as.members == ArrayMembers.each)
						return false;
				}
				if(input_as.members == ArrayMembers.any)
					return false;
				if(input_as.members == ArrayMembers.none)
					return true;
				if(input_as.members == ArrayMembers.each)
					return true;
				return false;

			}
			if(pattern as ArrayType !=null){

				var pattern_as = (pattern as ArrayType);
				var input_txt = CastToString(input);
				foreach(var pattern_el in pattern_as.args){
					var txt = CastToString(pattern_el);
					bool inter = (txt!=null && input_txt!=null) ? fnc(input_txt,txt) : false;
					if(inter && pattern_as.members == ArrayMembers.any)
						return true;
					if(inter && pattern_as.members == ArrayMembers.none)
						return false;
					if(inter == false && pattern_as.members == ArrayMembers.each)
						return false;
				}
				if(pattern_as.members == ArrayMembers.any)
					return false;
				if(pattern_as.members == ArrayMembers.none)
					return true;
				if(pattern_as.members == ArrayMembers.each)
					return true;
				return false;
			}

			// Neither side is an array; both are turned into text and the predicate decides
			// directly.
			var as_input = CastToString(input);
			var as_pattern = CastToString(pattern);
			return fnc(as_input,as_pattern);
		}

		/// <summary>
		/// Backs contains/icontains and, with invert, within/iwithin, which swap operands so "a
		/// within b" means "b contains a". It throws unless exactly two arguments are given.
		/// </summary>
		private static bool Contains(List<object> a,bool case_sensitive=true, bool invert=false)
		{
			bool TextContains(string inp, string pat)
			{
				return case_sensitive ? inp.Contains(pat) : inp.IndexOf(pat, StringComparison.CurrentCultureIgnoreCase) >= 0;
			}

			if (a == null || a.Count != 2) 
				throw new WrongUseOfIdentifierException("CONTAINS");

			object o1;
			object o2;
			if (invert==false)
			{
				o1 = a[0];
				o2 = a[1];
			}
			else
			{
				o1 = a[1];
				o2 = a[0];
			}

			ArrayType ar;
			// A plain list() is a membership test on whole values: list(1,2) contains 2 is true
			// because both are parsed as the double 2. Quantified arrays go to IsMatch as
			// substring tests.
			if(o1 as ArrayType != null)
			{
				ar = o1 as ArrayType;
				if(ar.members == ArrayMembers.array)
				{
					if (case_sensitive)
						return ar.args.Contains(o2) ;
					else
						return ar.args.Contains(o2, ObjEqComparerICase.Instance);
				}
			}
			return IsMatch(o1, o2, TextContains);
		}	



		private static bool ICaseEqual(string a, string b)
		{
			return 0 == string.Compare(a, b, true);
		}

		/// <summary>
		/// The first argument must be a string and is used as a .NET format string for the rest.
		/// For example Format('{0}-{1}', 1, 2) gives "1-2". With only the format argument it is
		/// returned unchanged, without brace processing.
		/// </summary>
		private static string StringFormat(List<object> args)
		{
			if (args == null || args.Count == 0 || (args[0] is string) == false) 
				throw new WrongUseOfIdentifierException("FORMAT");

			string fmt = CastToString(args[0]);

			if (args.Count > 1)
			{
				object[] fmt_args = new object[args.Count - 1];
				args.CopyTo(1, fmt_args, 0, fmt_args.Length);
				return string.Format(fmt, fmt_args);
			}
			else
			{
				return fmt ;
			}
		}

		/// <summary>
		/// Receives every parse and evaluation message; when null, errors are dropped silently and
		/// only the null result remains.
		/// </summary>
		public TextWriter ErrOut { get; set; }

		/// <summary>
		/// Resets the shared cursor to the first token; Evaluate calls it so one Expression can be
		/// evaluated more than once.
		/// </summary>
		private bool Start()
		{
			if (m_tokens == null)
				return false;

			m_tokens_index = -1;

			if (!MoveNext())
				return false;
			return true;
		}

		private bool CanMoveNext()
		{
			if (m_tokens == null)
				return false;

			return (m_tokens_index + 1 < m_tokens.Count );
		}

		/// <summary>
		/// Advances the shared cursor and caches the current and lookahead tokens.
		/// </summary>
		private bool MoveNext()
		{
			if (m_tokens == null)
				return false;

			if (++m_tokens_index < m_tokens.Count)
			{
				m_token_curr = m_tokens[m_tokens_index];

				m_token_next = m_tokens_index + 1 < m_tokens.Count ? 
								m_tokens[m_tokens_index + 1] : null;

				return true;
			}
			else
			{
				// Past the end, curr and next become null, which makes CurrText null; that is the
				// end-of-input condition every parsing loop checks.
				m_tokens_index = -1;
				m_token_curr = null;
				m_token_next = null;

				return false;
			}
		}

		Token CurrToken { get { return m_token_curr; } }

		string CurrText { get { return CurrToken == null ? null : CurrToken.Text; } }
		string NextText { get { return NextToken == null ? null : NextToken.Text; } }

		Token NextToken { get { return m_token_next; } }

		Token.TType CurrType { get { return CurrToken == null ? Token.TType.Empty : CurrToken.Type; } }
		Token.TType NextType { get { return NextToken == null ? Token.TType.Empty : NextToken.Type; } }

		int CurrPos { get { return CurrToken == null ? 0 : CurrToken.Start; } }
		int NextPos { get { return NextToken == null ? 0 : NextToken.Start; } }

		/// <summary>
		/// The message is formatted only when arguments are given, so exception text containing
		/// braces passes through unchanged; the position comes from the current token.
		/// </summary>
		private void OnError(string msg, params object[] args)
		{
			if (ErrOut != null)
			{
				ErrOut.Write("Query error: " + (args.Length == 0 ? msg : string.Format(msg, args)));
				ErrOut.WriteLine(" (at {0}: '{1}')", CurrPos , CurrText ?? "");
			}
		}

		/// <summary>
		/// Takes an explicit position and text for use before the evaluation cursor exists, as in
		/// PreprocessTokens.
		/// </summary>
		private void OnError(int pos, string text, string msg, params object[] args)
		{
			if (ErrOut != null)
			{
				ErrOut.Write("Query error: " + msg, args);
				ErrOut.WriteLine(" (at {0}: '{1}')", pos, text ?? "");
			}
		}

		/// <summary>
		/// Rewrites the token list so negation is attached to names. For example "a not like 'x%'"
		/// becomes a, !like, 'x%', which Expr treats as a negated word operator.
		/// </summary>
		private void PreprocessTokens()
		{
			TokenList tokens = m_tokens;
			TokenList new_tokens = new TokenList();
			tokens.Start();
			for (;!tokens.Done();)
			{
				var pr = tokens.Prev;
				var cu = tokens.Curr;
				var nx = tokens.Next;

				if (cu.Text == "!" || cu.TextEquals("not",true))
				{

					// A negation followed by nothing, a number or an operator is reported, and the
					// method returns without replacing the token list.
					if (nx == null || nx.IsNumber || nx.IsOperator)
					{
						OnError(cu.Start, cu.Text, "Operator '!' can be followed only by identifier or parentheses.");
						return;
					}
					else if (nx.Type == Token.TType.Identifier)
					{
						// "not name" becomes one NegatedIdentifier "!name" at the position of the
						// negation.
						new_tokens.Add(new Token("!" + nx.Text, cu.Start, Token.TType.NegatedIdentifier));
						tokens.MoveNext();
					}
					else if (nx.Type == Token.TType.NegatedIdentifier)
					{
						// A double negation cancels: "not !x" becomes the plain identifier x.
						new_tokens.Add(new Token(nx.Text.Substring(1), cu.Start, Token.TType.Identifier));
						tokens.MoveNext();
					}
					else
					{
						// Before text or '(' the negation stays a separate "!" token, typed
						// Operator, which Factor applies as unary not; "not" is normalized to "!"
						// here.
						new_tokens.Add(new Token("!", cu.Start));
					}
				}
				else
				{
					new_tokens.Add(cu);
				}
				tokens.MoveNext();
			}

			m_tokens = new_tokens;
		}

		/// <summary>
		/// Word operators listed by precedence level: str_ops0 shares level 0 with || and
		/// &amp;&amp;, and str_ops1 shares level 1 with the comparison operators.
		/// </summary>
		private static string[] str_ops0 = new string[] { @"or", "and" };
		private static string[] str_ops1 = new string[] { @"like", "regex", "iregex", "contains", "icontains", "within", "iwithin" , "equals","iequals", "greater","igreater","smaller","ismaller", "differs", "idiffers", "starts", "istarts", "ends", "iends", "vblike" };
		private string[][] str_ops_arrs;

		// Arithmetic and other operators, by precedence level
		private static string[] ops0 = new string[] { "||", "&&" };
		/// <summary>
		/// Index in ops_arrs is precedence, and higher binds tighter. Operators in one array have
		/// equal precedence and associate left, so "a || b &amp;&amp; c" is (a || b) &amp;&amp; c.
		/// </summary>
		private static string[] ops1 = new string[] { "==", "!=", "<=", ">=", "<>", "<", ">"};
		private static string[] ops2 = new string[] { "+", "-" };
		private static string[] ops3 = new string[] { "*", "/", "%", "^" };

		private string[][] ops_arrs;

		/// <summary>
		/// Case-insensitive function table keyed "name(count)", "name(*)" for any count, or a bare
		/// name; keys starting with "§" are reached only through the word-operator path.
		/// </summary>
		Dictionary<string, Func<List<object>, Object>> m_bltin_symbols;

		/// <summary>
		/// State of the evaluation cursor shared by Start, MoveNext and every parsing method.
		/// </summary>
		private TokenList m_tokens;
		private Token m_token_curr;
		private Token m_token_next;
		private int m_tokens_index;

		public Expression(string expr, TextWriter error_writer, params Var[] vars)
		{
			// Symbol operators map to EvalOpObj, with "<>" treated as "!=". Word operators map to
			// Compare, IsMatch or Contains, the remaining entries are callable functions, and
			// Round uses .NET banker's rounding, so Round(2.5) gives 2.
			m_bltin_symbols = new Dictionary<string, Func<List<object>, object>>(StringComparer.InvariantCultureIgnoreCase)
			{
				{"+(2)" , a => EvalOpObj("+", a[0], a[1])},
				{"-(2)" , a => EvalOpObj("-", a[0], a[1]) },
				{"*(2)" , a => EvalOpObj("*", a[0], a[1]) },
				{"/(2)" , a => EvalOpObj("/", a[0], a[1]) },
				{"%(2)" , a => EvalOpObj("%", a[0], a[1]) },
				{"^(2)" , a => EvalOpObj("^", a[0], a[1]) },
				{"&&(2)" , a => EvalOpObj("&&", a[0], a[1]) },
				{"||(2)" , a => EvalOpObj("||", a[0], a[1]) },
				{"==(2)" , a => EvalOpObj("==", a[0], a[1]) },
				{"!=(2)" , a => EvalOpObj("!=", a[0], a[1]) },
				{"<>(2)" , a => EvalOpObj("!=", a[0], a[1]) },
				{"<=(2)" , a => EvalOpObj("<=", a[0], a[1]) },
				{">=(2)" , a => EvalOpObj(">=", a[0], a[1]) },
				{"<(2)" , a => EvalOpObj("<", a[0], a[1]) },
				{">(2)" , a => EvalOpObj(">", a[0], a[1]) },

				{"§or(2)" , a => EvalOpObj("||", a[0], a[1]) },
				{"§and(2)" , a => EvalOpObj("&&", a[0], a[1]) },


				{"§regex(2)" , a => IsMatch(a[0], a[1],Regex.IsMatch) },
				{"§iregex(2)" , a => IsMatch(a[0], a[1],(inp,pat)=> Regex.IsMatch(inp, pat, RegexOptions.IgnoreCase)) },
				{"§vblike(2)" , a => IsMatch(a[0], a[1],(inp,pat)=> Microsoft.VisualBasic.CompilerServices.LikeOperator.LikeString(inp,pat,CompareMethod.Text)) },
				{"§like(2)" , a => { string like_pattern = null; string like_source = null; System.Func<string, string,bool> fnc2 = (inp,pat)=>{

						// The converted pattern is cached in this closure and rebuilt only when
						// the pattern text changes, which saves work when one pattern is matched
						// against every element of an array input.
						if (like_pattern == null || like_source != pat)
						{
							like_source = pat;
							// Escaping then anchoring makes the whole input match literally,
							// except for the wildcards converted next.
							like_pattern = "^" + Regex.Escape(pat) + "$";
							like_pattern = like_pattern.Replace("%", ".*?");
							like_pattern = like_pattern.Replace("_", ".");
							// Undoes the escaping of '[', ']' and '^' so character classes pass
							// through to the regex. For example 'a_c%' becomes "^a.c.*?$".
							like_pattern = like_pattern.Replace(@"\[", "[").Replace(@"\]", "]").Replace(@"\^", "^");
						}

						// Matching ignores case, and Singleline lets '%' span line breaks.
						return Regex.IsMatch(inp, like_pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
				}; return IsMatch(a[0], a[1], fnc2); } },


				{"§equals(2)" , a => Compare(a[0],a[1],ignore_case:false, fnc:(cmp)=>{ return cmp==0;} ) },
				{"§iequals(2)" , a => Compare(a[0],a[1],ignore_case:true, fnc:(cmp)=>{ return cmp==0;} ) },
				{"§differs(2)" , a => Compare(a[0],a[1],ignore_case:false, fnc:(cmp)=>{ return cmp !=0;} ) },
				{"§idiffers(2)" , a => Compare(a[0],a[1],ignore_case:true, fnc:(cmp)=>{ return cmp !=0;} ) },
				{"§greater(2)" , a => Compare(a[0],a[1],ignore_case:false, fnc:(cmp)=>{ return cmp >0;} ) },
				{"§igreater(2)" , a => Compare(a[0],a[1],ignore_case:true, fnc:(cmp)=>{ return cmp >0;} ) },
				{"§smaller(2)" , a => Compare(a[0],a[1],ignore_case:false, fnc:(cmp)=>{ return cmp <0;} ) },
				{"§ismaller(2)" , a => Compare(a[0],a[1],ignore_case:true, fnc:(cmp)=>{ return cmp <0;} ) },

				{"§contains(2)" , a => Contains(a,case_sensitive:true,invert:false) },
				{"§icontains(2)" , a => Contains(a,case_sensitive:false,invert:false) },
				{"§starts(2)" , a => IsMatch(a[0], a[1],(inp,part)=> inp.StartsWith(part)) },
				{"§istarts(2)" , a => IsMatch(a[0], a[1],(inp,part)=> inp.StartsWith(part,StringComparison.CurrentCultureIgnoreCase)) },
				{"§ends(2)" , a => IsMatch(a[0], a[1],(inp,part)=> inp.EndsWith(part)) },
				{"§iends(2)" , a => IsMatch(a[0], a[1],(inp,part)=> inp.EndsWith(part,StringComparison.CurrentCultureIgnoreCase)) },
				{"§within(2)" , a => Contains(a,case_sensitive:true,invert:true) },
				{"§iwithin(2)" , a => Contains(a,case_sensitive:false,invert:true) },
				{"case(*)" , a =>{ int i; if(a.Count%2==0){ var val=a[0]; for(i=1;i+1<a.Count;i+=2){ if(Object.Equals( val, a[i])) return a[i+1];} if(i<a.Count) return a[i]; } else{ for(i=0;i+1<a.Count;i+=2){ if( CastToBool(a[i])) return a[i+1]; } if(i<a.Count) return a[i]; } return null; }},

				{"list(*)" , a => new ArrayType() { args = a, members = ArrayMembers.array}},
				{"each(*)" , a => new ArrayType() { args = a, members = ArrayMembers.each}},

				{"none(*)" , a => new ArrayType() { args = a, members = ArrayMembers.none}},
				{"any(*)" , a => new ArrayType() { args = a, members = ArrayMembers.any}},

				{"lcase(1)"	, a =>  CastToString(a[0]).ToLower()},
				{"ucase(1)"	, a =>  CastToString(a[0]).ToUpper()},
				{"text(1)"	, a =>  CastToString(a[0])},
				{"bool(1)"	, a =>  CastToBool(a[0])},
				{"number(1)"	, a =>  CastToDouble(a[0])},
				{"(1)"	, a =>  a[0]},
				{"true"	, a =>  true},
				{"false", a =>  false},

				{"iif(3)"	, a =>  CastToBool(a[0]) ? a[1] : a[2]},
				{"Environ(1)" , a => IsNumber(a[0]) ? Interaction.Environ(Convert.ToInt32(a[0])) : Interaction.Environ(CastToString(a[0]))},
				{"Format(*)"	, a =>  StringFormat(a)},
				{"Round(1)"		, a => Math.Round(CastToDouble(a[0]))},
				{"Round(2)"		, a => Math.Round(CastToDouble(a[0]), (int)CastToDouble(a[1]))},
				{"Len(1)"		, a =>  Strings.Len(CastToString(a[0]))},
				{"IsEmpty(1)"	, a => 0 == Strings.Len(CastToString(a[0])) },
				{"!(1)"			, a =>  !CastToBool(a[0])},
				{"-(1)"			, a =>  -CastToDouble(a[0])},
			};

			{
				string[][] arrs= new string[][]{ 
					str_ops0,
					str_ops1
				};
				str_ops_arrs = arrs;
			}

			{
				string[][] arrs= new string[][]{ 
					ops0,
					ops1,
					ops2,
					ops3,
				};
				ops_arrs = arrs;
			}

			// Turns CASE syntax into a call. "CASE x WHEN 1 THEN 'a' ELSE 'b' END" becomes
			// case(x,1,'a','b'); with an even count, case(*) compares x to each WHEN value via
			// Object.Equals and returns the last argument as default. "CASE WHEN c THEN 'a' ELSE
			// 'b' END" becomes case(c,'a','b'); with an odd count, each condition goes through
			// CastToBool.
			expr = m_case_regex.Replace(expr, m =>
			{
				var res = m.Value;

				res = m_case_regex_replace_case.Replace(res, "case(");
				res = m_case_regex_replace_else.Replace(res, ",");
				res = m_case_regex_replace_end.Replace(res, ")");

				return res;
			});

			// Set before tokenizing so PreprocessTokens can already report errors.
			ErrOut = error_writer;
			m_tokens = new TokenList();

			foreach (Match m in m_parser.Matches(expr))
			{
				m_tokens.Add(new Token(m));
			}

			// Runs before SetVar, and negation folding depends only on token types, not on
			// variable values.
			PreprocessTokens();

			// Set builtin variables
			foreach (var v in vars)
			{
				// Variables are stored last, so they replace built-ins of the same name such as
				// true or false.
				SetVar(v.Name, v.Value);
			}
		}

		// Evaluate query, return result
		public object Evaluate()
		{
			try
			{
				if (Start())
				{
					// Parses and evaluates in one pass from the lowest precedence level; empty
					// input skips this and returns null.
					return Expr(0);
				}
			}
			catch (EvalException ex)
			{
				OnError(ex.Message);
			}
			catch (Exception ex)
			{
				// Any other exception, for example from string.Format or a bad argument count in a
				// built-in, is reported as an internal error and the result is null.
				OnError("Internal error: " + ex.Message);
			}
			return null;
		}


		/// <summary>
		/// Returns 1 for a word operator, -1 for its negated "!word" form and 0 otherwise. A
		/// priority of -1 searches all levels; any other priority checks only that level, and
		/// levels beyond str_ops_arrs find nothing.
		/// </summary>
		int isStrOp(string op,int priority)
		{
			if (op != null && str_ops_arrs.Length > priority)
			{
				bool negate_op = op[0] == '!';
				if (negate_op)
					op = op.Substring(1);

				if(priority == -1)
				{
					foreach (var arr in str_ops_arrs)
					{
						
						if(str_ops_arrs[++priority].Contains(op,StringComparer.InvariantCultureIgnoreCase))
						{
							return negate_op ? -1 : 1;

						}

					}
				}
				else
				{
					if (str_ops_arrs[priority].Contains(op, StringComparer.InvariantCultureIgnoreCase))
					{
						return negate_op ? -1 : 1;
					}
				}
			}
			return 0;
		}


		/// <summary>
		/// Maps a name to its lookup key: a word operator gains the "§" prefix, so like('abc','a%')
		/// can also be called as a function. A leading '!' is stripped, and negate_output tells the
		/// caller to invert the result.
		/// </summary>
		private string ResolveSymbol(string op, out bool negate_output)
		{

			int negate_type = isStrOp(op,-1);
			if (negate_type != 0)
			{
				negate_output = negate_type < 0;
				return ("§" + (!negate_output ? op : op.Substring(1)));
			}

			if (op.Length > 0 && op[0] == '!')
			{
				negate_output = true;
				return op.Substring(1);
			}

			negate_output = false;
			return op;
		}

		/// <summary>
		/// Parses the left operand one level up, then folds each operator of this level with the
		/// next operand. For example "1 + 2 * 3" reaches level 3 for "2 * 3" = 6 before level 2
		/// computes 1 + 6 = 7.
		/// </summary>
		private object Expr(int priority = 0) {
			if (priority >= ops_arrs.Length)
			{
				return Factor(CurrToken);
			}

			string[] ops_arr = ops_arrs[priority];

			int negate_sys_type = 0;
			string op;

			var result = Expr(priority + 1);

			// The operator is consumed only when a token follows it, so a trailing operator ends
			// the loop.
			while ((op = CurrText) != null
				&& (ops_arr.Contains(op)
						|| ((negate_sys_type = isStrOp(op, priority)) != 0))
				&& MoveNext())
			{
				if (negate_sys_type != 0)
				{
					if (negate_sys_type == -1)
						op = op.Substring(1);

					// Word operators are looked up as "§name(2)", and a negated form such as
					// !contains inverts the truthiness of the result.
					result = Eval("§" + op, result, Expr(priority + 1));

					if (negate_sys_type == -1)
						result = !CastToBool(result);

					// Reset because the || in the loop condition skips isStrOp when a symbol
					// operator matches, which would otherwise leave a stale value.
					negate_sys_type = 0;
					continue;
				}

				result = Eval(op, result, Expr(priority + 1));
			}
			return result;
		}

		/// <summary>
		/// Handles the highest-precedence items and consumes their tokens. A unary '-' or '!'
		/// applies only to the next factor, so "-2^2" is (-2)^2 = 4.
		/// </summary>
		private object Factor(Token t) {
			Token.TType type = t.Type;

			string txt = t.Text;

			switch (type)
			{
				case Token.TType.NegatedIdentifier:
				case Token.TType.Identifier:
					return ResolveIdentifier(txt);

				case Token.TType.Number:
					return ResolveNumber(txt);

				case Token.TType.Text:
					return ResolveText(txt);

				case Token.TType.NestedExpression:
					return ResolveNestedExpr();

				case Token.TType.Operator when txt == "-" || txt == "!":
					MoveNext(); return Eval(txt, Factor(CurrToken));

				default:
					// An unexpected token is reported and yields null without being consumed.
					OnError("name, number or (...) expected");
					return null;
			}
		}

		/// <summary>
		/// Strips the outer quotes using the opening character and its last occurrence, then
		/// unescapes the quote, \t, \n and \r. For example 'it\'s' gives it's; other backslash
		/// pairs stay as written.
		/// </summary>
		private object ResolveText(string s)
		{
			string quote = s.Substring(0, 1);
			string text = s.Substring(1, s.LastIndexOf(quote) - 1).Replace("\\" + quote, quote)
				.Replace("\\t", "\t").Replace("\\n", "\n").Replace("\\r", "\r");
			
			MoveNext();
			return text;
		}

		/// <summary>
		/// Every numeric literal becomes a double, parsed with the invariant culture, so EvalOpObj
		/// always sees doubles for literals.
		/// </summary>
		private object ResolveNumber(string s)
		{
			double d = double.Parse(s, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

			MoveNext();
			return d;
		}

		private object ResolveIdentifier(string name)
		{
			bool negate_ans;
			name = ResolveSymbol(name, out negate_ans);

			List<object> args = null;

			// A following '(' makes the name a call with an argument list; otherwise args stays
			// null and the name is looked up as a variable.
			if (MoveNext() && CurrText == "(")
			{
				args = GetArgList();
			}

			object res = Eval(name, args);

			return negate_ans ? !CastToBool(res) : res;
		}

		//recusivley add all arguments to a list
		private List<object> GetArgList()
		{
			// Arguments are full expressions parsed from level 0; ',' belongs to no precedence
			// level, so each Expr stops at it. "f()" yields an empty list, so it looks up "f(0)".
			var args = new List<object>();

			if (CurrText != "(") OnError("'(' expected");
			if (MoveNext() && CurrText != ")")
			{
				args.Add(Expr());

				while (CurrText == "," && MoveNext())
				{
					args.Add(Expr());
				}
			}
			// A missing ')' is only reported; the cursor still advances and the collected
			// arguments are returned.
			if (CurrText != ")") OnError("')' expected");
			MoveNext();

			return args;
		}

		/// <summary>
		/// Parses a parenthesized sub-expression from the lowest precedence level; mismatches are
		/// reported but parsing continues.
		/// </summary>
		private object ResolveNestedExpr() {
			if (CurrText != "(") OnError("'(' expected");
			if (MoveNext() == false) OnError("unexpected EOF");
			object c = Expr();
			if (CurrText != ")") OnError("')' expected");
			MoveNext();
			return c;
		}
	}
}
