/*
 * Lists the assemblies loaded in the current application domain as name/version pairs, sorted by
 * name, for the versions tab of the About box.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace oracle.adf.client.windows.excel.common.util
{
  /// <summary>
  /// Assembly information utilities.
  /// </summary>
  public static class AssemblyUtils
  {
    /// <summary>
    /// Returns one (simple name, version) pair per assembly loaded in the current application domain.
    /// </summary>
    public static List<Tuple<String, String>> GetAllAssemblyInfo()
    {
      List<Tuple<String, String>> result = new List<Tuple<String, String>>();
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        AssemblyName name = assembly.GetName();
        result.Add(Tuple.Create(name.Name, name.Version != null ? name.Version.ToString() : String.Empty));
      }
      result.Sort((a, b) => String.Compare(a.Item1, b.Item1, StringComparison.OrdinalIgnoreCase));
      return result;
    }
  }
}
