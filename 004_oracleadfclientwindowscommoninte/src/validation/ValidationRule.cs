/*
 * Holds one validation rule together with the context it runs against, runs the rule, and keeps
 * any failure it reports. ExecuteRule clears the old failure, calls the rule's check, and stores
 * any ValidationException, or wraps any other exception, as the new failure. A
 * SkipValidationException leaves no failure. Storing a failure through the private setter logs it
 * straight away as an error or a warning. The log line uses the context path and the severity, and
 * the exception may override either one.
 */
using System;
using oracle.adf.client.windows.common_internal.res;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal.validation.attribute;

namespace oracle.adf.client.windows.common_internal.validation
{
 #region ValidationRule Class
 /// <summary>
 /// Represents a class that describes the state of a particular rule, if it has been run
 /// </summary>
 /// <remarks>This class is passed as part of each <see cref="ValidationResult"/></remarks>
 public sealed class ValidationRule
 {

  #region Public properties

  /// <summary>
  /// The context the rule was running against. Rules can run against values that are not at only the same context level, so this property allows notification to know the path to properly report and highlight the error
  /// </summary>
  /// <remarks>This will return the overridden context if the rule overrode the actual running context</remarks>
  public ValidationContext Context
  {
   get
   {
    // m_ex is null before the rule has run or after it passed, so then the context given to the
    // constructor is returned.
    if (m_ex != null)
    {
     if (m_ex.OverrideContext != null)
      return m_ex.OverrideContext;
    }
    return m_ctx;
   }
  }

  /// <summary>
  /// The severity to be used for reporting the error if one occurred
  /// </summary>
  /// <remarks>This will return the overridden severity if the rule overrode the actual severity</remarks>
  public ValidationSeverity Severity
  {
   get
   {
    if (m_ex != null)
    {
     // None means no override, so a rule with ErrorSeverity Error whose exception sets
     // OverrideSeverity to Warning reports as Warning.
     if (m_ex.OverrideSeverity != ValidationSeverity.None)
      return m_ex.OverrideSeverity;
    }
    return m_rule.ErrorSeverity;
   }
  }

  /// <summary>
  /// The exception if the rule failed.
  /// </summary>
  public ValidationException Exception
  {
   get
   {
    return m_ex;
   }
   private set
   {
    // The field must be set before Severity and Context are read, since both look at m_ex for
    // overrides.
    m_ex = value;
    var sev = Severity;
    if (sev == ValidationSeverity.Error)
    {
     if (Logger.CommonLogger.IsError)
     {
      // Context.FullPath already reflects any override context, so the log names the setting that
      // actually failed.
      var msg = CommonInternalErrors.ConfigurationValidationError.GetMessage(Context.FullPath, m_ex.Message);
      Logger.CommonLogger.LogError(msg);
     }
    }
    else if (sev == ValidationSeverity.Warning)
    {
     if (Logger.CommonLogger.IsWarning)
     {
      var msg = CommonInternalErrors.ConfigurationValidationWarning.GetMessage(Context.FullPath, m_ex.Message);
      Logger.CommonLogger.LogWarning(msg);
     }
    }
   }
  }

  #endregion Public properties

  #region Private Members

  ValidationContext m_ctx;
  ValidationRuleAttribute m_rule;
  ValidationException m_ex;

  #endregion Private Members

  #region Constructors

  /// <summary>
  /// Creates a new instance of ValidationRule
  /// </summary>
  /// <param name="ctx">The context for which validation is being run against. At rule execution time, <see cref="ValidationContext"/> may contain an override with a different context path.</param>
  /// <param name="rule">The rule about to be executed</param>
  public ValidationRule(ValidationContext ctx, ValidationRuleAttribute rule)
  {
   m_ctx = ctx;
   m_rule = rule;
  }
  #endregion Constructors

  #region Public Methods

  /// <summary>
  /// Executes the rule and saves all relevant error information. The rule is also allowed to tweak the initial context / severity that was passed in as defaults.
  /// </summary>
  internal void ExecuteRule()
  {
   // The field is cleared directly rather than through the setter, so a rerun starts clean without
   // logging anything.
   this.m_ex = null;
   try
   {
    // A SkipValidationException leaves m_ex null, so the rule counts as passed.
    this.m_rule.InternalExecuteValidation(m_ctx);
   }
   catch (SkipValidationException)
   {
   }
   catch (ValidationException vex)
   {
    this.Exception = vex;
   }
   catch (Exception ex)
   {
    // A non-validation exception is wrapped with an unexpected-error message so it is stored and
    // logged like any other failure.
    this.Exception = new ValidationException(ex, CommonValidationResources.UnexpectedError);
   }
  }
  #endregion Public Methods
 }
 #endregion ValidationRule Class

 #region ValidationSeverity Enumeration
 /// <summary>
 /// Represents different levels of errors
 /// </summary>
 public enum ValidationSeverity
 {
  /// <summary>
  /// No error is represented by this severity level
  /// </summary>
  None = 0,
  
  /// <summary>
  /// Error which prevents processing
  /// </summary>
  Error = 1,
  
  /// <summary>
  /// Warning which can be ignored if either a filter is applied at end-user view, or if validation rules opt to ignore warnings
  /// </summary>
  Warning = 2
 }
 #endregion ValidationSeverity Enumeration
}
