/*
 * Splits one cell expression part into a part type, a list of particles and a recognized syntax.
 * The constructor stores the raw text, and ParseExpressionPart strips the "#{" and "}" delimiters.
 * It reads the leading word up to the first '.' or '[' to pick the type, then splits the rest with
 * ListFromString or ParseResourceExpression. CheckSyntax then matches the particle count and
 * keywords against the patterns for that type. Parsing must run first because the check reads both
 * the type and the particles, and text without the delimiters becomes a Literal with no particles.
 */
using oracle.adf.client.windows.common;
using System;
using System.Linq;
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.common.expression
{
  public class ExpressionPart
  {
    /// <summary>
    /// Unknown is the default value, so a part whose leading word matches no known type keeps it.
    /// </summary>
    public enum PartType
    {
      Unknown,
      Literal,
      ControlBinding,
      Component,
      ThisComponent,
      Resource,
      Worksheet,
      Workbook
    }
    /// <summary>
    /// Unknown stays set when no pattern matches, which always includes Literal, Resource and
    /// Unknown parts, since CheckSyntax has no branch for them.
    /// </summary>
    public enum SyntaxType
    {
      Unknown,
      ComponentTableRowCount,
      ComponentTableCurrentRowIndex,
      ComponentTableErrors,
      ComponentDegCurrentRowMode,
      ComponentDegColumnReadOnly,
      BindingsValue,
      BindingsLabel,
      BindingsListItemCount,
      BindingsTableRowCount,
      BindingsDynamicColumn,
      BindingsDynamicColumnHint,
      WorksheetErrors,
      BindingsHint,
      BindingsRowValue,
      ComponentReadOnly,
      WorkbookParameter
    }
    /// <summary>
    /// A part is treated as an expression only when it both starts with PatternStart and ends with
    /// PatternEnd.
    /// </summary>
    internal const string PatternStart = "#{";
    internal const string PatternEnd = "}";
    private const char PatternSeparator = '.';
    private const char PatternResourceKeyStart = '[';
    private const char PatternResourceKeyEnd = ']';
    public const char PatternNodeStart = '[';
    public const char PatternNodeEnd = ']';
    public const char PatternPrefixEnd = '*';
    private const string DynamicAttributeWildcard = "*";
    private const string TreeNodeStart = "[";
    private const string TreeNodeEnd = "]";
    private const string ExpressionTypeBindings = "bindings";
    private const string ExpressionTypeComponents = "components";
    private const string ExpressionTypeThisComponent = "this";
    private const string ExpressionTypeWorksheet = "worksheet";
    private const string ExpressionTypeRow = "row";
    private const string ExpressionTypeWorkbook = "workbook";
    public const string ParticleRowCount = "rowCount";
    public const string ParticleCurrentRowIndex = "currentRowIndex";
    public const string ParticleCurrentRowMode = "currentRowMode";
    public const string ParticleErrors = "errors";
    public const string ParticleReadOnly = "readOnly";
    public const string ParticleInputValue = "inputValue";
    public const string ParticleSelectedValue = "selectedValue";
    public const string ParticleLabel = "label";
    public const string ParticleLabels = "labels";
    public const string ParticleItemCount = "itemCount";
    public const string ParticleRow = "row";
    public const string ParticleBindings = "bindings";
    public const string ParticleHints = "hints";
    public const string ParticleParameters = "params";
    public const string ParticleUpdateable = "updateable";
    public const string ParticleMandatory = "mandatory";
    public const string ParticleDataType = "dataType";
    /// <summary>
    /// Either character can end a particle: '.' separates particles, while a '[' at the start of a
    /// segment opens a bracketed run that may itself contain dots.
    /// </summary>
    private static readonly char[] SplitChars = new char[]
		{
			'[',
			'.'
		};
    /// <summary>
    /// IsSupportedHint checks these case-insensitively against the last particle of four- and
    /// five-particle hint expressions.
    /// </summary>
    private static readonly string[] SupportedHints = new string[]
		{
			ParticleLabel,
			ParticleUpdateable,
			ParticleMandatory,
            ParticleDataType,
			ParticleReadOnly
		};
    private ExpressionPart.PartType m_partType;
    private ExpressionPart.SyntaxType m_syntaxType;
    /// <summary>
    /// This is never null once the public constructor finishes; literals and unparsed parts get an
    /// empty array.
    /// </summary>
    private string[] m_particles;
    private string m_part;
    private Expression m_parent;
    /// <summary>
    /// Type has a public setter, but Syntax is computed only once, in the constructor, so changing
    /// Type later does not recompute it.
    /// </summary>
    public ExpressionPart.PartType Type
    {
      get
      {
        return this.m_partType;
      }
      set
      {
        this.m_partType = value;
      }
    }
    public Expression Parent
    {
      get
      {
        return this.m_parent;
      }
    }
    public string[] Particles
    {
      get
      {
        return this.m_particles;
      }
    }
    public string Value
    {
      get
      {
        return this.m_part;
      }
    }
    public ExpressionPart.SyntaxType Syntax
    {
      get
      {
        return this.m_syntaxType;
      }
    }
    protected ExpressionPart()
    {
    }
    /// <summary>
    /// Fields are copied one by one, and the particles array is the same instance as the source's,
    /// so changing an element through either object is seen by both.
    /// </summary>
    protected ExpressionPart(ExpressionPart copy)
    {
      this.m_partType = copy.m_partType;
      this.m_syntaxType = copy.m_syntaxType;
      this.m_part = copy.m_part;
      this.m_particles = copy.m_particles;
      this.m_parent = copy.m_parent;
    }
    /// <summary>
    /// Parsing must come before the check, which would otherwise match patterns against the default
    /// type and null particles.
    /// </summary>
    public ExpressionPart(Expression parent, string part)
    {
      this.m_parent = parent;
      this.m_part = part;
      this.ParseExpressionPart();
      this.CheckSyntax();
    }
    /// <summary>
    /// Component particles begin with the component name: "#{components.Table1.rowCount}" gives
    /// ["Table1","rowCount"], so the keyword sits at index 1. Keywords compare case-insensitively,
    /// and any other count or word leaves Syntax Unknown.
    /// </summary>
    private void CheckComponentSyntax()
    {
      switch (this.Particles.Length)
      {
        case 2:
          {
            if (this.m_particles[1].Equals(ParticleRowCount, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentTableRowCount;
              return;
            }
            if (this.m_particles[1].Equals(ParticleCurrentRowIndex, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentTableCurrentRowIndex;
              return;
            }
            if (this.m_particles[1].Equals(ParticleCurrentRowMode, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentDegCurrentRowMode;
              return;
            }
            if (this.m_particles[1].Equals(ParticleErrors, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentTableErrors;
              return;
            }
            if (this.m_particles[1].Equals(ParticleReadOnly, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentReadOnly;
              return;
            }
            break;
          }
        // With three particles only a trailing readOnly is recognized, as in
        // ["Table1","Col","readOnly"].
        case 3:
          {
            if (this.m_particles[2].Equals(ParticleReadOnly, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentDegColumnReadOnly;
              return;
            }
            break;
          }
      }
    }
    /// <summary>
    /// "this" leaves out the component name, so keywords sit one index lower than for components;
    /// "#{this.rowCount}" yields ["rowCount"]. Here a lone readOnly maps to
    /// ComponentDegColumnReadOnly, not ComponentReadOnly.
    /// </summary>
    private void CheckThisComponentSyntax()
    {
        switch (this.Particles.Length)
      {
        case 1:
          {
            if (this.m_particles[0].Equals(ParticleRowCount, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentTableRowCount;
              return;
            }
            if (this.m_particles[0].Equals(ParticleCurrentRowIndex, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentTableCurrentRowIndex;
              return;
            }
            if (this.m_particles[0].Equals(ParticleCurrentRowMode, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentDegCurrentRowMode;
              return;
            }
            if (this.m_particles[0].Equals(ParticleErrors, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentTableErrors;
              return;
            }
            if (this.m_particles[0].Equals(ParticleReadOnly, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentDegColumnReadOnly;
              return;
            }
            break;
          }
        case 2:
          {
            if (this.m_particles[1].Equals(ParticleReadOnly, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.ComponentDegColumnReadOnly;
              return;
            }
            break;
          }
      }
    }
    /// <summary>
    /// The particles hold what followed "bindings" or "row". A first particle equal to "bindings"
    /// marks the row form, which CheckRowSyntax handles on its own.
    /// </summary>
    private void CheckBindingSyntax()
    {
      if (this.m_particles.Length > 0 && this.m_particles[0].Equals(ExpressionPart.ExpressionTypeBindings, StringComparison.OrdinalIgnoreCase))
      {
        this.CheckRowSyntax();
        return;
      }
      switch (this.Particles.Length)
      {
        // A bare binding name, as in "#{bindings.Name}", stands for its value.
        case 1:
          {
            this.m_syntaxType = ExpressionPart.SyntaxType.BindingsValue;
            return;
          }
        case 2:
          {
            if (this.m_particles[1].Equals(ParticleInputValue, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.BindingsValue;
              return;
            }
            if (this.m_particles[1].Equals(ParticleSelectedValue, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.BindingsValue;
              return;
            }
            if (this.m_particles[1].Equals(ParticleLabel, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.BindingsLabel;
              return;
            }
            if (this.m_particles[1].Equals(ParticleItemCount, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.BindingsListItemCount;
              return;
            }
            if (this.m_particles[1].Equals(ParticleRowCount, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.BindingsTableRowCount;
              return;
            }
            // A trailing "*" on the second particle marks a dynamic column; any other unrecognized
            // second particle still counts as a value.
            if (this.m_particles[1].EndsWith("*"))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.BindingsDynamicColumn;
              return;
            }
            this.m_syntaxType = ExpressionPart.SyntaxType.BindingsValue;
            return;
          }
        // Three particles cover labels or hints with a name or a wildcard, and inputValue on a
        // plain or wildcard attribute. They also cover ["Tbl","[Node]","Attr*"], where a bracketed
        // node must come before the wildcard.
        case 3:
          {
            if (this.m_particles[1].Equals(ParticleLabels, StringComparison.OrdinalIgnoreCase))
            {
              if (this.m_particles[2].EndsWith("*"))
              {
                this.m_syntaxType = ExpressionPart.SyntaxType.BindingsDynamicColumnHint;
                return;
              }
              this.m_syntaxType = ExpressionPart.SyntaxType.BindingsLabel;
              return;
            }
            else
            {
              if (this.m_particles[2].Equals(ParticleInputValue, StringComparison.OrdinalIgnoreCase))
              {
                if (this.m_particles[1].EndsWith("*"))
                {
                  this.m_syntaxType = ExpressionPart.SyntaxType.BindingsDynamicColumn;
                  return;
                }
                this.m_syntaxType = ExpressionPart.SyntaxType.BindingsValue;
                return;
              }
              else
              {
                if (this.m_particles[1].Equals(ParticleHints, StringComparison.OrdinalIgnoreCase))
                {
                  if (this.m_particles[2].EndsWith("*"))
                  {
                    this.m_syntaxType = ExpressionPart.SyntaxType.BindingsDynamicColumnHint;
                    return;
                  }
                  this.m_syntaxType = ExpressionPart.SyntaxType.BindingsHint;
                  return;
                }
                else
                {
                  if (this.m_particles[2].EndsWith("*") && (this.m_particles[1].StartsWith("[") && this.m_particles[1].EndsWith("]")))
                  {
                    this.m_syntaxType = ExpressionPart.SyntaxType.BindingsDynamicColumn;
                    return;
                  }
                  break;
                }
              }
            }
          }
        // ["Tbl","hints","Attr","label"] becomes BindingsHint, or BindingsDynamicColumnHint when
        // the attribute ends in "*", but only if the last particle is in SupportedHints. A
        // bracketed node second, hints third and a wildcard fourth also make a dynamic column
        // hint.
        case 4:
          {
            if (this.m_particles[1].Equals(ParticleHints, StringComparison.OrdinalIgnoreCase))
            {
              if (this.IsSupportedHint(this.m_particles[3]))
              {
                if (this.m_particles[2].EndsWith("*"))
                {
                  this.m_syntaxType = ExpressionPart.SyntaxType.BindingsDynamicColumnHint;
                  return;
                }
                this.m_syntaxType = ExpressionPart.SyntaxType.BindingsHint;
                return;
              }
            }
            else
            {
              if (this.m_particles[2].Equals(ParticleHints, StringComparison.OrdinalIgnoreCase) && this.m_particles[1].StartsWith("[") && this.m_particles[1].EndsWith("]") && this.m_particles[3].EndsWith("*"))
              {
                this.m_syntaxType = ExpressionPart.SyntaxType.BindingsDynamicColumnHint;
                return;
              }
              // Unlike the other keywords, inputValue is compared case-sensitively here.
              if (this.m_particles[3].Equals(ParticleInputValue) && this.m_particles[1].StartsWith("[") && this.m_particles[1].EndsWith("]") && this.m_particles[2].EndsWith("*"))
              {
                this.m_syntaxType = ExpressionPart.SyntaxType.BindingsDynamicColumn;
                return;
              }
            }
            break;
          }
        // Five particles take the bracketed-node hint form, such as
        // ["Tbl","[Node]","hints","Attr*","label"], and the last particle must also be a supported
        // hint.
        case 5:
          {
            if (this.m_particles[2].Equals(ParticleHints, StringComparison.OrdinalIgnoreCase) && this.IsSupportedHint(this.m_particles[4]) && this.m_particles[1].StartsWith("[") && this.m_particles[1].EndsWith("]") && this.m_particles[3].EndsWith("*"))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.BindingsDynamicColumnHint;
              return;
            }
            break;
          }
      }
    }
    /// <summary>
    /// This is a case-insensitive membership test against SupportedHints.
    /// </summary>
    private bool IsSupportedHint(string hint)
    {
      string[] supportedHints = ExpressionPart.SupportedHints;
      for (int i = 0; i < supportedHints.Length; i++)
      {
        string supportedHint = supportedHints[i];
        if (hint.Equals(supportedHint, StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Only the single particle "errors", as in "#{worksheet.errors}", is recognized.
    /// </summary>
    private void CheckWorksheetPartSyntax()
    {
      if (this.Particles.Length != 1)
      {
        return;
      }
      if (this.m_particles[0].Equals(ParticleErrors, StringComparison.OrdinalIgnoreCase))
      {
        this.m_syntaxType = ExpressionPart.SyntaxType.WorksheetErrors;
        return;
      }
    }
    /// <summary>
    /// Exactly two particles whose first is "params", as in "#{workbook.params.P1}", make a
    /// workbook parameter; the parameter name itself is not checked.
    /// </summary>
    private void CheckWorkbookPartSyntax()
    {
      if (Particles.Length != 2)
      {
        return;
      }
      if (this.m_particles[0].Equals(ParticleParameters, StringComparison.OrdinalIgnoreCase))
      {
        this.m_syntaxType = ExpressionPart.SyntaxType.WorkbookParameter;
        return;
      }
    }
    /// <summary>
    /// This handles "#{row.bindings.Attr}", whose particles are ["bindings","Attr"]. Two particles
    /// are a row value, and three are one only when the third is inputValue.
    /// </summary>
    private void CheckRowSyntax()
    {
      int particleCount = this.Particles.Length;
      if (particleCount < 2 || !this.m_particles[0].Equals(ExpressionPart.ExpressionTypeBindings, StringComparison.OrdinalIgnoreCase))
      {
        return;
      }
      switch (particleCount)
      {
        case 2:
          {
            this.m_syntaxType = ExpressionPart.SyntaxType.BindingsRowValue;
            return;
          }
        case 3:
          {
            if (this.m_particles[2].Equals(ParticleInputValue, StringComparison.OrdinalIgnoreCase))
            {
              this.m_syntaxType = ExpressionPart.SyntaxType.BindingsRowValue;
            }
            return;
          }
        default:
          {
            return;
          }
      }
    }
    private void CheckSyntax()
    {
      if (this.Type == ExpressionPart.PartType.Component)
      {
        this.CheckComponentSyntax();
        return;
      }
      if (this.Type == ExpressionPart.PartType.ThisComponent)
      {
        this.CheckThisComponentSyntax();
        return;
      }
      if (this.Type == ExpressionPart.PartType.ControlBinding)
      {
        this.CheckBindingSyntax();
        return;
      }
      if (this.Type == ExpressionPart.PartType.Worksheet)
      {
        this.CheckWorksheetPartSyntax();
        return;
      }
      if (this.Type == ExpressionPart.PartType.Workbook)
      {
        this.CheckWorkbookPartSyntax();
      }
    }
    /// <summary>
    /// This takes the alias before '[' and the text after it, which must end in ']'. Single quotes
    /// around the key are stripped: "'KEY']" has last index 5, lastIndex drops to 4, both ends are
    /// quotes, so Substring(1, 3) gives "KEY". Unquoted "KEY]" gives Substring(0, 3). Empty text, a
    /// missing ']' or empty quotes return false, which leaves the type Unknown.
    /// </summary>
    private bool ParseResourceExpression(string alias, string expression)
    {
      if (string.IsNullOrEmpty(expression))
      {
        return false;
      }
      int lastIndex = expression.Length - 1;
      // lastIndex is decremented after the read, so from here on it indexes the character just
      // before ']'.
      if (expression[lastIndex--] != ']')
      {
        return false;
      }
      // This covers a one-character key such as "X]"; a lone quote cannot form a quoted key, so it
      // fails.
      if (lastIndex == 0)
      {
        if (expression[lastIndex] == '\'')
        {
          return false;
        }
        this.m_particles = new string[]
				{
					alias,
					expression.Substring(0, 1)
				};
      }
      if (expression[0] == '\'' && expression[lastIndex] == '\'')
      {
        expression = expression.Substring(1, lastIndex - 1);
        if (string.IsNullOrEmpty(expression))
        {
          return false;
        }
      }
      else
      {
        expression = expression.Substring(0, lastIndex + 1);
      }
      this.m_particles = new string[]
			{
				alias,
				expression
			};
      return true;
    }
    /// <summary>
    /// For example, "#{bindings.Name.label}" has the inner text "bindings.Name.label". The first
    /// '.' ends the leading word "bindings", which sets the type to ControlBinding, and
    /// "Name.label" splits into ["Name","label"].
    /// </summary>
    private void ParseExpressionPart()
    {
      if (!this.m_part.StartsWith(ExpressionPart.PatternStart) || !this.m_part.EndsWith(ExpressionPart.PatternEnd))
      {
        this.m_partType = ExpressionPart.PartType.Literal;
        this.m_particles = new string[0];
        return;
      }
      // Two characters come off the front and one off the end, so "#{}" yields an empty inner
      // text.
      string text = this.m_part.Substring(ExpressionPart.PatternStart.Length, this.m_part.Length - (ExpressionPart.PatternStart.Length + ExpressionPart.PatternEnd.Length));
      int separatorIndex = text.IndexOfAny(SplitChars);
      string leadingWord;
      bool isResourcePart = false;
      // With no separator the whole inner text is the leading word and the rest becomes empty, so
      // ListFromString returns a single empty particle.
      if (-1 == separatorIndex)
      {
        leadingWord = text;
        text = string.Empty;
      }
      else
      {
        // Only a '[' directly after the leading word selects the resource path; a later '[' is
        // handled inside ListFromString.
        isResourcePart = (text[separatorIndex] == '[');
        leadingWord = text.Substring(0, separatorIndex);
        text = text.Substring(separatorIndex + 1);
      }
      if (isResourcePart)
      {
        if (this.ParseResourceExpression(leadingWord, text))
        {
          this.m_partType = ExpressionPart.PartType.Resource;
        }
      }
      else
      {
        if (leadingWord.Equals(ExpressionPart.ExpressionTypeBindings, StringComparison.OrdinalIgnoreCase))
        {
          this.m_partType = ExpressionPart.PartType.ControlBinding;
          this.m_particles = ListFromString(text);
        }
        else
        {
          if (leadingWord.Equals(ExpressionPart.ExpressionTypeComponents, StringComparison.OrdinalIgnoreCase))
          {
            this.m_partType = ExpressionPart.PartType.Component;
            this.m_particles = ListFromString(text);
          }
          else
          {
            if (leadingWord.Equals(ExpressionPart.ExpressionTypeThisComponent, StringComparison.OrdinalIgnoreCase))
            {
              this.m_partType = ExpressionPart.PartType.ThisComponent;
              this.m_particles = ListFromString(text);
            }
            else
            {
              if (leadingWord.Equals(ExpressionPart.ExpressionTypeWorksheet, StringComparison.OrdinalIgnoreCase))
              {
                this.m_partType = ExpressionPart.PartType.Worksheet;
                this.m_particles = ListFromString(text);
              }
              else
              {
                if (leadingWord.Equals(ExpressionPart.ExpressionTypeWorkbook, StringComparison.OrdinalIgnoreCase))
                {
                  this.m_partType = ExpressionPart.PartType.Workbook;
                  this.m_particles = ListFromString(text);
                }
                else
                {
                  // A "row" prefix is treated as a binding; when its first particle is "bindings",
                  // CheckBindingSyntax passes it to CheckRowSyntax.
                  if (leadingWord.Equals(ExpressionPart.ExpressionTypeRow, StringComparison.OrdinalIgnoreCase))
                  {
                    this.m_partType = ExpressionPart.PartType.ControlBinding;
                    this.m_particles = ListFromString(text);
                  }
                }
              }
            }
          }
        }
      }
      // Particles are still null here when the leading word is unrecognized or resource parsing
      // failed before setting them.
      if (this.m_particles == null)
      {
        this.m_particles = new string[0];
      }
    }
    /// <summary>
    /// Splits on '.', but a segment that begins with '[' is kept whole up to its ']'. For
    /// "t.[a.b].c": the '.' at 1 adds "t", and the '[' at 2 finds ']' at 6. The '.' at 7 then adds
    /// "[a.b]", and the final Add takes "c", giving ["t","[a.b]","c"]. Empty input gives [""], and
    /// two dots in a row give an empty particle.
    /// </summary>
    private static string[] ListFromString(string value)
    {
      List<string> particles = new List<string>();
      int separatorIndex;
      int segmentStart = 0;
      int searchStart = 0;
      while ((separatorIndex = value.IndexOfAny(SplitChars, searchStart)) != -1)
      {
        if (value[separatorIndex] == '.')
        {
          particles.Add(value.Substring(segmentStart, separatorIndex - segmentStart));
          segmentStart = (searchStart = separatorIndex + 1);
        }
        else
        {
          // A '[' inside a segment, as in "a[0].b", is stepped over and stays part of that
          // segment.
          if (separatorIndex != segmentStart)
          {
            searchStart = separatorIndex + 1;
          }
          else
          {
            searchStart = separatorIndex + 1;
            separatorIndex = value.IndexOf(']', searchStart);
            if (separatorIndex != -1)
            {
              separatorIndex++;
              // A ']' that ends the input stops the loop, and the final Add takes the bracketed
              // segment.
              if (separatorIndex == value.Length)
              {
                break;
              }
              // When ']' is followed by something other than '.', scanning resumes there, so the
              // segment runs on to the next '.'.
              if (separatorIndex < value.Length && value[separatorIndex] != '.')
              {
                searchStart = separatorIndex;
              }
              else
              {
                particles.Add(value.Substring(segmentStart, separatorIndex - segmentStart));
                segmentStart = (searchStart = separatorIndex + 1);
              }
            }
          }
        }
      }
      particles.Add(value.Substring(segmentStart));
      return particles.ToArray();
    }
    /// <summary>
    /// The base part carries no dynamic column data and returns null; derived types can override
    /// this.
    /// </summary>
    public virtual DynamicColumnProperties GetDynamicColumnProperties()
    {
      return null;
    }
  }
  public class DynamicColumnProperties
  {
    public string tableId;
    public string nodeId;
    public string prefix;
    public string attributeId;
    public DynamicColumnProperties(string t, string n, string p, string a)
    {
      this.tableId = t;
      this.nodeId = n;
      this.prefix = p;
      this.attributeId = a;
    }
    /// <summary>
    /// Compares table, node and prefix case-insensitively through CommonUtils.AreNullOrEqual.
    /// attributeId is not compared, so two columns that differ only in attribute match.
    /// </summary>
    public bool BaseMatches(DynamicColumnProperties props)
    {
      return CommonUtils.AreNullOrEqual(this.tableId, props.tableId, StringComparison.OrdinalIgnoreCase) && CommonUtils.AreNullOrEqual(this.nodeId, props.nodeId, StringComparison.OrdinalIgnoreCase) && CommonUtils.AreNullOrEqual(this.prefix, props.prefix, StringComparison.OrdinalIgnoreCase);
    }
  }
}
