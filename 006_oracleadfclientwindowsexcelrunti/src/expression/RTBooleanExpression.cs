/*
 * Holds a boolean run-time expression built from a worksheet, an owner and a default value, and
 * Value exposes the evaluated result as a bool.
 */
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.runtime.expression
{
 /// <summary>
 /// Runtime Expression Class to hold runtime evaluated boolean expression.
 /// </summary>
 ///
 internal sealed class RTBooleanExpression: RTExpression
 {
  public RTBooleanExpression(DIWorksheet diSheet, 
                             object owner, 
                             BooleanExpression expression,
                             bool defaultValue) 
     : base (diSheet, owner,expression, defaultValue)
 {
 }
   /// <summary>
   /// Evaluated boolean value of the expression.
   /// </summary>
  public bool Value
  {
   // Unboxing requires EvaluatedValue to hold a bool. A null makes it throw
   // NullReferenceException, and any other type makes it throw InvalidCastException.
   get {return (bool)EvaluatedValue;}
  }
 }
}
