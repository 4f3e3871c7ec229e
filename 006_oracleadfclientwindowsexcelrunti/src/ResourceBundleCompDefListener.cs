using System;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using xml = System.Xml;
using System.Reflection;
using System.Windows.Forms;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common;

using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.expression;
using System.Diagnostics.CodeAnalysis;
using System.Security;


namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary>
  /// Subclasses CompDefTreeWalkListener to search for CompDef property values that contain
  /// localization resource references in the form of #{res[bundle='someBundle',key='someKey']}.
  /// <para>
  /// For each CompDef found that holds a resource reference to a bundle, the bundle's key is 
  /// recorded in a map of the alias-to-keys pairs.
  /// </para>
  /// </summary>
  sealed class ResourceBundleCompDefListener : CompDefTreeWalkListener
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    internal ResourceBundleCompDefListener()
    {
      AliasToKeysMap = new Dictionary<string, HashSet<string>>();
    }

    /// <summary>
    /// Map of bundle alias name to list of keys to obtain from resource bundle for fulfilling
    /// resource expression property values embedded in compdefs
    /// </summary>
    internal Dictionary<string, HashSet<string>> AliasToKeysMap
    {
      get;
      private set;
    }

    /// <summary>
    /// Called upon entering a node in the compdef tree structure.
    /// </summary>
    /// <param name="compDef">compDef of the node</param>
    /// <param name="defType">type of the compDef</param>
    /// <param name="parentDef">parentDef of the compDef</param>
    public override void BeginNode( CompDef compDef, Type defType, CompDef parentDef )
    {
      if (!IsStringExpression(defType))
      {
        return;
      }

      StringExpression stringExpression = compDef as StringExpression;
      if (!Expression.MayHaveResourcePart(stringExpression.Value))
      {
        return;
      }

      FindResourceReferences(stringExpression);
    }

    /// <summary>
    /// Called during the enumeration of simple CompDef properties.
    /// </summary>
    /// <param name="compDef">compDef for the property</param>
    /// <param name="defType">type of the type declaring the property</param>
    /// <param name="propertyInfo">property info</param>
    public override void ProcessSimpleProperty(CompDef compDef, Type defType, PropertyInfo propertyInfo)
    {
      //No need to check property, all we need are strings and those will always have their BeginNode/EndNode invoked
    }

    /// <summary>
    /// Called upon exiting a node in the compdef tree structure.
    /// </summary>
    /// <param name="compDef">compDef of the node</param>
    /// <param name="defType">type of the compDef</param>
    /// <param name="parentDef">parentDef of the compDef</param>
    public override void EndNode( CompDef compDef, Type defType, CompDef parentDef )
    {
    }

    /// <summary>
    /// Checks to see if the type is a StringExpression.
    /// </summary>
    /// <param name="defType">Type to check.</param>
    /// <returns>True if StringExpression, false otherwise.</returns>
    private static bool IsStringExpression(Type defType)
    {
      return typeof( StringExpression ).IsAssignableFrom( defType );
    }

    /// <summary>
    /// Checks the passed in StringExpression and records in the AliasToKeysMap any found resource
    /// references.
    /// </summary>
    /// <param name="exprDef">Expression to test for resource references (resource references
    /// enclosed with #{}).</param>
    private void FindResourceReferences( StringExpression exprDef )
    {
      ExpressionParser exprParser = new ExpressionParser(exprDef);
      // if the expression is just a literal, then it does not contain #{} expressions, no need to continue
      if ( exprParser.IsLiteralExpression )
      {
        return;
      }

      // find the expression parts (those strings between #{ and } that are not interpreted as literal values.
      HashSet<string> keys;
      foreach (ExpressionPart part in exprParser.ExpressionParts)
      {
        // test for ResourceBundle identification of #{res[bundle='resBundle', key='somekey']}
        if (part.Type == ExpressionPart.PartType.ResourceBundleKey)
        {
          // just need the alias and key.  string at offset 0 is the alias, value at 1 is the key
          string alias = part.Particles[0];
          string key = part.Particles[1];
          if ( AliasToKeysMap.TryGetValue( alias, out keys ) )
          {
            keys.Add( key );
          }
          else
          {
            keys = new HashSet<string>();
            keys.Add( key );

            // first time we've seen this alias within the scope of the descent into the CompDef tree, so
            // add it with its first key.
            AliasToKeysMap.Add( alias, keys );
          }
        }
      }
    }

  }
}
