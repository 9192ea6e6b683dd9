/*
 * Turns the lines of a model file into a Model. Parse walks the lines once, each line starting
 * with "----" choosing a section, and passes rule, pattern and term texts to TermParser, a
 * recursive-descent reader that moves one position forward through its text. All texts share one
 * symbol table and one set of variable ids, so ids follow the order in which names are first met.
 * Failures come out as FormatExceptions that name the 1-based line.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace LANSALOR {

  /// <summary>
  /// Reads a model file: the text that Model.ToString prints, with names where it prints ids.
  /// Each name is added to the model's symbol table; the ids of variables make up its variables.
  /// </summary>
  public static class ModelReader
  {
    /// <summary>
    /// Groups: name, left side, rate text, right side. The left side holds no '-', and the greedy
    /// rate group ends at the last "--&gt;": "Rule = bind : a.b | c --0.5--&gt; a.b.c" gives
    /// "bind", " a.b | c ", "0.5" and " a.b.c".
    /// </summary>
    static readonly Regex ruleLine = new Regex(@"^Rule\s*=\s*([^\s:]+)\s*:([^-]*)--(.*)-->(.*)$");
    /// <summary>
    /// Groups: name, term, source; the term stops at the first '-'.
    /// </summary>
    static readonly Regex patternLine = new Regex(@"^Pattern\s*=\s*([^\s:]+)\s*:([^-]*)-\s*src\s*:(.*)$");

    public static Model Read(string path) {
      return Parse(File.ReadAllLines(path));
    }

    public static Model Parse(string[] lines) {
      SymbolTable symbols = new SymbolTable();
      HashSet<int> variables = new HashSet<int>();
      List<Rule> rules = new List<Rule>();
      List<Pattern> patterns = new List<Pattern>();
      Compartment term = new Compartment(null);
      // Empty until a header is met, so lines before any header, such as a title line, are
      // skipped.
      string section = "";
      for (int i = 0; i < lines.Length; i++) {
        string line = lines[i].Trim();
        if (line.StartsWith("----")) {
          // Spaces are removed, so "----TERM :" and "----TERM:" pick the same section.
          section = line.Replace(" ", "");
          continue;
        }
        try {
          // Checked before the blank-line test, so an empty line right after the header gives an
          // empty term rather than being skipped.
          if (section == "----TERM:") {
            // The term is the line right after its header.
            term = TermParser.Parse(line, symbols, variables);
            // Later lines are ignored until the next header.
            section = "";
          }
          else if (line.Length == 0) {
            continue;
          }
          else if (section == "----RLES:") {
            Match m = fit(ruleLine, line, "a rule");
            // Arguments run left to right, so names on the left side get their ids before those on
            // the right.
            rules.Add(new Rule(m.Groups[1].Value, TermParser.Parse(m.Groups[2].Value, symbols, variables), TermParser.Parse(m.Groups[4].Value, symbols, variables), m.Groups[3].Value.Trim(), symbols));
          }
          else if (section == "----PATTERN:") {
            Match m = fit(patternLine, line, "a pattern");
            patterns.Add(new Pattern(TermParser.Parse(m.Groups[2].Value, symbols, variables), m.Groups[1].Value, m.Groups[3].Value.Trim()));
          }
        }
        catch (Exception e) {
          // Wraps any failure, such as a multiplicity too large for a long, keeping it as the
          // inner exception; index i is line i + 1.
          throw new FormatException("Line " + (i + 1).ToString() + ": " + e.Message, e);
        }
      }
      return new Model(rules.ToArray(), patterns.ToArray(), term, symbols, new FSharpSet<int>(variables), SetModule.Empty<string>());
    }

    static Match fit(Regex form, string line, string what) {
      Match m = form.Match(line);
      if (!m.Success) {
        throw new FormatException("not " + what + ": " + line);
      }
      return m;
    }

    /// <summary>
    /// A term: parts joined by '|', each optionally N*; a part is loop(SEQUENCE) with an optional
    /// [TERM], a term variable $t:name, or a sequence: _ or elements joined by '.', each a name,
    /// $e:name or $s:name.
    /// </summary>
    class TermParser
    {
      /// <summary>
      /// \G anchors each match at the position passed to Match, so after optional spaces a match
      /// must start exactly at pos.
      /// </summary>
      static readonly Regex multiplicity = new Regex(@"\G\s*(\d+)\s*\*");
      static readonly Regex loopStart = new Regex(@"\G\s*loop\s*\(");
      static readonly Regex element = new Regex(@"\G\s*(\$[est]:)?([A-Za-z0-9_]+)");

      readonly string text;
      int pos;
      readonly SymbolTable symbols;
      readonly HashSet<int> variables;

      TermParser(string text, SymbolTable symbols, HashSet<int> variables) {
        this.text = text;
        this.symbols = symbols;
        this.variables = variables;
      }

      /// <summary>
      /// Text left over after the compartment is an error, such as ".a" after "_".
      /// </summary>
      internal static Compartment Parse(string text, SymbolTable symbols, HashSet<int> variables) {
        TermParser parser = new TermParser(text, symbols, variables);
        Compartment term = parser.compartment();
        if (!parser.atEnd()) {
          throw parser.unexpected();
        }
        return term;
      }

      Compartment compartment() {
        Compartment c = new Compartment(null);
        if (atEnd() || text[pos] == ']') {
          return c;
        }
        do {
          long count = 1;
          Match m = multiplicity.Match(text, pos);
          if (m.Success) {
            count = long.Parse(m.Groups[1].Value);
            pos = pos + m.Length;
          }
          // AddChild merges equal parts, so "a | a" gives a with multiplicity 2.
          c.AddChild(new Tuple<Node, long, bool>(part(), count, true));
        } while (accept('|'));
        return c;
      }

      Node part() {
        Match m = loopStart.Match(text, pos);
        if (m.Success) {
          pos = pos + m.Length;
          LoopingSequence membrane = new LoopingSequence(FSharpOption<List<Element>>.Some(elements()), null);
          expect(')');
          Compartment content = new Compartment(null);
          if (accept('[')) {
            content = compartment();
            expect(']');
          }
          return new Loop(membrane, content, null);
        }
        m = element.Match(text, pos);
        // A term variable can only be a whole part; elements refuses it.
        if (m.Success && m.Groups[1].Value == "$t:") {
          pos = pos + m.Length;
          return new TermVariable(variable(m.Groups[2].Value));
        }
        return new Sequence(FSharpOption<List<Element>>.Some(elements()), null);
      }

      List<Element> elements() {
        List<Element> list = new List<Element>();
        do {
          Match m = element.Match(text, pos);
          if (!m.Success || m.Groups[1].Value == "$t:") {
            throw unexpected();
          }
          pos = pos + m.Length;
          string name = m.Groups[2].Value;
          if (m.Groups[1].Value == "$e:") {
            list.Add(new ElementVariable(variable(name)));
          }
          else if (m.Groups[1].Value == "$s:") {
            list.Add(new SequenceVariable(variable(name)));
          }
          else if (name == "_" && list.Count == 0) {
            // "_" is the empty sequence.
            return list;
          }
          else {
            // "_" also matches the name pattern; only as the first element is it the empty
            // sequence, so "a._" reads "_" as a constant name.
            list.Add(new ConstantElement(symbols.add(name)));
          }
        } while (accept('.'));
        return list;
      }

      /// <summary>
      /// Variables share the symbol table with constants; the id also joins the shared set of
      /// variable ids.
      /// </summary>
      int variable(string name) {
        int id = symbols.add(name);
        variables.Add(id);
        return id;
      }

      /// <summary>
      /// Skips whitespace as a side effect, so accept, expect and unexpected all see the next
      /// non-space character.
      /// </summary>
      bool atEnd() {
        while (pos < text.Length && Char.IsWhiteSpace(text[pos])) {
          pos = pos + 1;
        }
        return pos == text.Length;
      }

      bool accept(char c) {
        if (!atEnd() && text[pos] == c) {
          pos = pos + 1;
          return true;
        }
        return false;
      }

      void expect(char c) {
        if (!accept(c)) {
          throw unexpected();
        }
      }

      /// <summary>
      /// Since atEnd has moved past spaces, "loop(a]" gives "cannot read the term at ']'".
      /// </summary>
      Exception unexpected() {
        return new FormatException(atEnd() ? "the term ends too early: " + text : "cannot read the term at '" + text.Substring(pos) + "'");
      }
    }
  }

}
