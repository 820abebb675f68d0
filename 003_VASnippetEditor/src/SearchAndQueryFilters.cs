/*
 * Holds two snippet filters and a small versioned-value holder. SF_Searching compiles a plain or
 * regex search with case and whole-word options into one Regex and tests it against chosen snippet
 * fields; GetMatch and GetNextMatch walk the matches in one string under a one-second timeout,
 * GetValidMatches collects every match per field, and AppliesTo reports whether any field matches.
 * SF_Query parses a query expression, then for each snippet it sets itself as the expression's
 * symbol provider so that variables resolve to that snippet while it evaluates. Both filters keep
 * the message of their last failure in LastError instead of throwing. Versioned hands back its
 * value only to a caller asking for the version it was stored with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using ExprParser;
using System.Threading.Tasks;

namespace VASnippetEditor
{
  #region Filters

  // SF_Searching
  //
  internal class SF_Searching: SnippetFilter
  {
    /// <summary>
    /// Equal means the arguments match the last accepted ones, so the compiled regex and targets
    /// are kept as they are.
    /// </summary>
    internal enum SetFilterResult { OK, Error, Equal };
    internal enum Target { Code, Description, Shortcut, SpecialShortcut, Title };

    /// <summary>
    /// Matches one word character; it is used to test the characters at and beside the ends of a
    /// match for whole-word searches.
    /// </summary>
    static Regex m_word_regex = new Regex(@"\w", RegexOptions.Compiled);

    internal string CurrentExpr { get { return m_expr; } }

    private Regex m_regex = null;
    private string m_last_error = null;
    /// <summary>
    /// Fields the regex is run against. It is emptied at the start of every change, so
    /// IsTargetInUse returns false for all fields until a search compiles.
    /// </summary>
    private Target[] m_targets = new Target[0];

    /// <summary>
    /// m_expr and m_target are set only on success. After a failed call they stay null, so
    /// repeating the same arguments is compared against null and recompiles instead of reporting
    /// Equal.
    /// </summary>
    private string m_expr = null;
    private string m_target = null;
    private bool m_whole_word = false;
    private bool m_use_regex = false;
    private bool m_match_case = false;
    
    private bool m_is_preset = false;
    public bool IsPreset { 
      get { return m_is_preset; } 
      set { m_is_preset = value; } 
    }

    internal SetFilterResult SetFilter(string target, string expr, bool match_case, bool use_regex, bool whole_word, bool is_preset, out Exception out_ex)
    {
      out_ex = null;
      // Stored before the equality test, so the preset flag changes even when the result is Equal.
      m_is_preset = is_preset;

      // I suppose user may use this method just to set is_preset prop from false to true.
      if (m_target == target && m_expr == expr && m_match_case == match_case && m_use_regex == use_regex && m_whole_word == whole_word) 
        return SetFilterResult.Equal;

      // The previous regex and targets are dropped before compiling, so any failure below leaves
      // the filter with IsValidToApply false.
      m_regex = null;
      m_targets = new Target[0];

      m_whole_word = whole_word;
      m_use_regex = use_regex;
      m_match_case = match_case;
      m_expr = null;
      m_target = null;

      try
      {
        if (!string.IsNullOrEmpty(expr))
        {
          // Multiline lets ^ and $ match at each line break of multi-line snippet code;
          // ExplicitCapture makes unnamed groups non-capturing.
          RegexOptions regex_opt = RegexOptions.Multiline | 
                                   RegexOptions.ExplicitCapture | 
                                   RegexOptions.Compiled;
          if (!match_case)
            regex_opt |= RegexOptions.IgnoreCase;
          // Without use_regex the text is escaped, so "a.b" matches only the literal "a.b" and not
          // "axb".
          m_regex = new Regex(!use_regex ? Regex.Escape(expr) : expr, regex_opt);
        }
        else // if is empty == query for all
        {
          // An empty expression returns OK without a regex, so IsValidToApply is false and
          // AppliesTo returns false for every snippet.
          m_expr = expr;
          m_target = target;
          return SetFilterResult.OK;
        }
      }
      catch (Exception ex)
      {
        // An invalid pattern lands here; m_regex stays null, no targets are set and the method
        // returns Error with the exception handed back to the caller.
        out_ex = ex;
      }

      if (m_regex != null)
        switch (target)
        {
          case "Code": m_targets = new Target[]{Target.Code}; break;
          case "Description": m_targets = new Target[]{Target.Description}; break;
          // A shortcut search covers both the ordinary and the special shortcut field.
          case "Shortcut": m_targets = new Target[]{Target.Shortcut, Target.SpecialShortcut}; break;
          case "Title": m_targets = new Target[]{Target.Title}; break;
          // Any other target name, null included, searches all five fields.
          default: m_targets = new Target[]{Target.Code, Target.Description, Target.Shortcut, Target.SpecialShortcut, Target.Title}; break;
        }

      if (out_ex == null && m_regex != null && m_targets != null)
      {
        m_expr = expr;
        m_target = target;
        return SetFilterResult.OK;
      }
      return SetFilterResult.Error;

    } // SetFilter()

    internal bool IsTargetInUse(Target target) { return m_targets != null && m_targets.Length > 0 && (Array.IndexOf(m_targets, target) >= 0); }
    internal override bool IsValidToApply { get { return m_regex != null && m_targets != null; } }
    internal override string Name { get { return "Search..."; } }
    /// <summary>
    /// The same instance compares as 0 and null sorts before any snippet; all other pairs use the
    /// save order.
    /// </summary>
    public override int Compare(Snippet left, Snippet right) { return object.ReferenceEquals(left, right) ? 0 : right == null ? 1 : left == null ? -1 : SnippetComparers.ForSave.Compare(left, right); }
    internal override string GetPrimaryString(Snippet snippet) { return snippet.TitleStringNumbered; }
    internal override string GetSecondaryString(Snippet snippet) { return snippet.ShortcutStr; }

    // true if the character at index exists and is a word character.
    private static bool IsWordCharAt(string str, int index)
    {
      if (index < 0 || index >= str.Length)
        return false;
      return m_word_regex.IsMatch(str.Substring(index, 1));
    }

    /// <summary>
    /// Only a match end that is itself a word character needs a non-word neighbour. In "foo_bar
    /// baz" the match "bar" at index 4 fails because index 3 holds '_', while "baz" at index 8
    /// passes because index 7 is a space and index 11 is past the end. Empty matches never count.
    /// </summary>
    internal static bool IsWholeWordMatch(string i_str, Match m)
    {
      if (m.Length > 0)
      {
        int prev_index = m.Index - 1;
        int next_index = m.Index + m.Length;
        bool first_is_word = m_word_regex.IsMatch(m.Value.Substring(0, 1));
        bool last_is_word = m_word_regex.IsMatch(m.Value.Substring(m.Length - 1, 1));
        if (first_is_word)
          first_is_word = IsWordCharAt(i_str, prev_index);
        if (last_is_word)
          last_is_word = IsWordCharAt(i_str, next_index);
        return !first_is_word && !last_is_word;
      }
      return false;
    }

    // otherwise finalizer thread can get stuck on pattern matching.
    static T ExecTimeout<T>(Func<T> func, TimeSpan timeout)
    {
      bool timed_out = false;
      Thread thr = null;
      Func<T> func_wrapper = () => { thr = Thread.CurrentThread; return func(); };
      using (var task = Task.Factory.StartNew(func_wrapper))
      {
        try
        {
          while (!task.Wait(timeout))
          {
            if (thr == null)
              break;
            thr.Abort();
            thr = null;
            timed_out = true;
          }
        }
        catch (AggregateException ae)
        {
          // The abort arrives wrapped in an AggregateException; Handle swallows
          // ThreadAbortException and rethrows any other inner exception.
          ae.Handle(e => e is ThreadAbortException);
        }
        // A timed-out search yields null for a Match, which the callers treat as no match.
        return timed_out ? default(T) : task.Result;
      }
    }

    private Match GetMatchTimeout(string i_str, int start_index) { return ExecTimeout(() => m_regex.Match(i_str, start_index), TimeSpan.FromSeconds(1)); }
    private Match GetNextMatchTimeout(Match match) { return ExecTimeout(() => match.NextMatch(), TimeSpan.FromSeconds(1)); }

    /// <summary>
    /// Continues from a match taken from this filter's regex; i_str is used only for the whole-word
    /// test, so it must be the string that match came from. Returns null when nothing further
    /// matches, on timeout, or on an exception, whose message goes to LastError.
    /// </summary>
    internal Match GetNextMatch(string i_str, Match start_match)
    {
      m_last_error = null;
      if (i_str == null)
        return null;

      try
      {
        if (m_regex != null)
          if (!m_whole_word)
          {
            Match m = GetNextMatchTimeout(start_match);
            if (m != null && m.Success)
              return m;
          }
          else
          {
            // Whole-word mode keeps stepping past matches that fail the boundary test until one
            // passes or the matches run out.
            Match m = GetNextMatchTimeout(start_match);
            while (m != null && m.Success)
            {
              if (IsWholeWordMatch(i_str, m))
                return m;
              m = GetNextMatchTimeout(m);
            }
          }
      }
      catch (Exception xe)
      {
        m_last_error = xe.Message;
      }
      return null;

    } // GetNextMatch()

    /// <summary>
    /// Same search as GetNextMatch but starting at start_index in i_str; a null string returns null
    /// without touching the regex.
    /// </summary>
    internal Match GetMatch(string i_str, int start_index)
    {
      m_last_error = null;
      if (i_str == null)
        return null;

      try
      {
        if (m_regex != null)
          if (!m_whole_word)
          {
            Match m = GetMatchTimeout(i_str, start_index);
            if (m != null && m.Success)
              return m;
            return null;
          }
          else
          {
            Match m = GetMatchTimeout(i_str, start_index);
            while (m != null && m.Success)
            {
              if (IsWholeWordMatch(i_str, m))
                return m;
              m = GetNextMatchTimeout(m);
            }
            return null;
          }
      }
      catch (Exception xe)
      {
        m_last_error = xe.Message;
      }

      return null;

    } // GetMatch()

    // can be used externally for highlighting.
    internal Dictionary<Target, Match[]> GetValidMatches(Snippet snippet)
    {
      // Every field in m_targets gets an array of its matches, possibly empty. These searches run
      // without the timeout wrapper. If one throws, the message goes to LastError and the fields
      // filled so far are returned.
      Dictionary<Target, Match[]> targets_and_matches = new Dictionary<Target, Match[]>();
      m_last_error = null;
      if (snippet == null)
        return targets_and_matches;
      
      try
      {
        if (m_targets != null && m_regex != null)
        {
          string s_target = null;
          foreach (Target target in m_targets)
          {
            switch (target)
            {
              case Target.Code: s_target = snippet.Code; break;
              case Target.Description: s_target = snippet.Description; break;
              case Target.Shortcut: s_target = snippet.Shortcut; break;
              case Target.SpecialShortcut: s_target = snippet.SpecialShortcut; break;
              case Target.Title: s_target = snippet.Title; break;
              default: continue;
            }
            if (!m_whole_word)
            {
              MatchCollection mm = m_regex.Matches(s_target);
              Match[] match_arr = new Match[mm.Count];
              if (mm.Count > 0)
                mm.CopyTo(match_arr, 0);
              targets_and_matches[target] = match_arr; // yep, overwriting since iterating over m_targets set.
            }
            else
            {
              List<Match> whole_word_only = new List<Match>();
              foreach (Match mtch in m_regex.Matches(s_target))
              {
                // Applies the same edge rules as IsWholeWordMatch to each match of the field.
                if (mtch.Length == 0)
                  continue;
                int prev_index = mtch.Index - 1;
                int next_index = mtch.Index + mtch.Length;
                bool first_is_word = m_word_regex.IsMatch(mtch.Value.Substring(0, 1));
                bool last_is_word = m_word_regex.IsMatch(mtch.Value.Substring(mtch.Length - 1, 1));
                if (first_is_word)
                  first_is_word = IsWordCharAt(s_target, prev_index);
                if (last_is_word)
                  last_is_word = IsWordCharAt(s_target, next_index);
                if (!first_is_word && !last_is_word)
                  whole_word_only.Add(mtch);
              } // end foreach
              targets_and_matches[target] = whole_word_only.ToArray(); // yep, overwriting since iterating over m_targets set.
            }
          } // foreach (target...
        }
      }
      catch (Exception xe)
      {
        m_last_error = xe.Message;
      }
      return targets_and_matches;
    } // GetValidMatches()

    /// <summary>
    /// True at the first field with a match. It goes through GetMatch, so the timeout and
    /// whole-word rules apply, and a null field simply counts as no match.
    /// </summary>
    internal override bool AppliesTo(Snippet snippet, bool ignore_new = true)
    {
      if (snippet == null)
        return false;
      m_last_error = null;

      try
      {
        if (m_targets != null && m_regex != null)
        {
          string s_target = null;
          foreach (Target target in m_targets)
          {
            switch (target)
            {
              case Target.Code: s_target = snippet.Code; break;
              case Target.Description: s_target = snippet.Description; break;
              case Target.Shortcut: s_target = snippet.Shortcut; break;
              case Target.SpecialShortcut: s_target = snippet.SpecialShortcut; break;
              case Target.Title: s_target = snippet.Title; break;
              default: continue;
            }
            Match m = GetMatch(s_target, 0);
            if (m != null && m.Success)
              return true;
          }
        }
      }
      catch (Exception xe)
      {
        m_last_error = xe.Message;
      }
      return false;

    } // AppliesTo()

    internal override void ClearLastError() { m_last_error = null; }
    internal override string LastError { get { return m_last_error; } }

  } // class SF_Searching


  // SF_Query
  //
  internal class SF_Query: SnippetFilter, ExprParser.ISymbolProvider
  {
    /// <summary>
    /// Set only when parsing succeeds, so after a failed SetExpression it still holds the last
    /// accepted expression.
    /// </summary>
    internal string CurrentExpr { get; private set; }

    private ExprParser.Expression m_exp = null;
    private Snippet m_snipp = null;
    private string m_last_error = null;

    /// <summary>
    /// The parser reports errors by writing to the given writer; any text written counts as
    /// failure, and the text becomes error_msg. The finally block detaches the writer, which is
    /// disposed on leaving the using block.
    /// </summary>
    internal bool SetExpression(string expr, out string error_msg)
    {
      StringBuilder sb = new StringBuilder();
      try
      {
        using (TextWriter twr = new StringWriter(sb))
        {
          m_exp = new ExprParser.Expression(expr, twr);
          twr.Flush();
          if (sb.Length > 0)
          {
            error_msg = sb.ToString();
            m_exp = null;
            return false;
          }
          CurrentExpr = expr;
        }
      }
      catch (System.Exception ex) { error_msg = ex.Message; m_exp = null; return false; }
      finally       { if (m_exp != null) m_exp.ErrOut = null; }

      error_msg = null;
      return true;

    } // SetExpression()

    #region ExprParser.ISymbolProvider

    /// <summary>
    /// "any", "none" and "each" give an array of Title, Shortcut, Description and Code tagged with
    /// that quantifier; "computedtitle" gives the numbered title. Other names resolve by reflection
    /// to a non-public instance property of the current snippet, ignoring case.
    /// </summary>
    public bool GetVariable(string name, out object obj)
    {
      if (m_snipp != null)
      {
        string lc_name = name.ToLower();
        switch (lc_name)
        {
          case "any":  obj = new ExprParser.Expression.ArrayType(ExprParser.Expression.ArrayMembers.any,  m_snipp.Title, m_snipp.Shortcut, m_snipp.Description, m_snipp.Code); return true;
          case "none": obj = new ExprParser.Expression.ArrayType(ExprParser.Expression.ArrayMembers.none, m_snipp.Title, m_snipp.Shortcut, m_snipp.Description, m_snipp.Code); return true;
          case "each": obj = new ExprParser.Expression.ArrayType(ExprParser.Expression.ArrayMembers.each, m_snipp.Title, m_snipp.Shortcut, m_snipp.Description, m_snipp.Code); return true;
          case "computedtitle": obj = m_snipp.TitleStringNumbered; return true;
        }
        System.Reflection.PropertyInfo pi = m_snipp.GetType().GetProperty(name, 
          System.Reflection.BindingFlags.IgnoreCase |
          System.Reflection.BindingFlags.Instance|
          System.Reflection.BindingFlags.NonPublic);
        if (pi != null)
        {
          obj = pi.GetValue(m_snipp, null);
          return true;
        }
      }
      // Reached for an unknown name or when no snippet is being evaluated.
      obj = null;
      return false;
    }

    // no functions are provided in snippet context.
    public bool GetFunction(string name, List<object> args, out Func<List<object>, object> fnc)
    {
      fnc = null;
      return false;
    }

    #endregion

    override internal string Name { get { return "Query"; } }
    public override int Compare(Snippet left, Snippet right)
    {
      return object.ReferenceEquals(left, right) ? 0 : right == null ? 1 : left == null ? -1 : SnippetComparers.ForSave.Compare(left, right);
    }
    override internal string GetPrimaryString(Snippet snippet) { return snippet.TitleStringNumbered; }
    override internal string GetSecondaryString(Snippet snippet) { return snippet.ShortcutStr; }

    /// <summary>
    /// Needs m_exp and m_snipp set. The provider and an error writer are attached only for this one
    /// evaluation and detached in finally. Error text is kept in LastError, but the result is still
    /// cast to bool and returned.
    /// </summary>
    private bool Evaluate()
    {
      try
      {
        m_exp.SymbolProvider = this;
        StringBuilder sb = new StringBuilder();
        using (TextWriter twr = new StringWriter(sb))
        {
          m_exp.ErrOut = twr;
          object obj = m_exp.Evaluate();
          if (sb.Length > 0)
            m_last_error = sb.ToString();
          return ExprParser.Expression.CastToBool(obj);
        }
      }
      finally
      { 
        m_exp.ErrOut = null;
        m_exp.SymbolProvider = null;
      }

    } // Evaluate()

    /// <summary>
    /// m_snipp holds the snippet only for the duration of this call, which is what GetVariable
    /// reads. Exceptions from the evaluation are not caught here.
    /// </summary>
    override internal bool AppliesTo(Snippet snippet, bool ignore_new = true)
    {
      m_last_error = null;
      if (m_exp == null)
        return false;
      try
      {
        m_snipp = snippet;
        return Evaluate();
      }
      finally
      {
        m_snipp = null;
      }
    }

    override internal void ClearLastError() { m_last_error = null; }
    override internal string LastError { get { return m_last_error; } }

  } // class SF_Query

  #endregion //Filters

  #region Undo

  /// <summary>
  /// Pairs a value with a version number. After SetValue(3, x), TryGetValue(3) returns x and true,
  /// while TryGetValue(4) returns the default and false; after Reset, only version 0 succeeds.
  /// </summary>
  internal class Versioned<TObj>
  {
    public uint Version { get; private set; }
    private TObj m_value;

    public void Reset() { Version = 0; m_value = default(TObj); }
    public void SetValue(uint version, TObj val) { Version = version; m_value = val; }
    public bool TryGetValue(uint version, out TObj val)
    {
      if (version == Version)
      {
        val = m_value;
        return true;
      }
      val = default(TObj);
      return false;
    }
  }

  #endregion //Undo
}
