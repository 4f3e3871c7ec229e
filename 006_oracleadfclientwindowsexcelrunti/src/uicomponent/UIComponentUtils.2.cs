/*
 * Looks up a control binding by ID in one binding container and checks that it has a required
 * type, with a separate exception for each way the lookup can fail. The public overload only
 * unwraps the BindingID, and the private overload does the null checks, the lookup and the type
 * test.
 */
using System;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.appcontext;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponentdef;

using RT = oracle.adf.client.windows.excel.runtime;
using MC = oracle.adf.client.windows.excel.common.Constants.MappingsDefinition;

using CollsMgr = oracle.adf.client.windows.excel.runtime.CollectionsManager;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal static class UIComponentUtils
  {
    /// <summary>
    /// Finds a <see cref="ControlBinding"/> of type <paramref name="type"/>
    /// with the fully qualified binding ID <paramref name="id"/>.
    /// </summary>
    /// <param name="bc">The <see cref="BindingContainer"/> to search</param>
    /// <param name="id">The ID of the <see cref="ControlBinding"/></param>
    /// <param name="type">Type of <see cref="ControlBinding"/></param>
    /// <returns>A <see cref="ControlBinding"/> with a matching
    ///          ID and type.
    /// </returns>
    /// <exception cref="ArgumentNullException">If either of the arguments are null</exception>
    /// <exception cref="oracle.adf.client.windows.excel.runtime.res.RTErrors.ComponentsControlBindingNotfoundException">
    /// If a <see cref="ControlBinding"/> with the given ID is not found
    /// </exception>
    /// <exception cref="oracle.adf.client.windows.excel.runtime.res.RTErrors.ComponentsWrongBindingTypeException">
    /// If a <see cref="ControlBinding"/> with the given ID is found but is of a different type
    /// </exception>
    public static ControlBinding FindControlBinding(BindingContainer bc, BindingID id,
                                                    Type type)
    {
      // A null BindingID becomes a null string, so the private overload throws the
      // ArgumentNullException named id.
      return FindControlBinding(bc, id == null ? null : id.ID, type);
    }  

    private static ControlBinding FindControlBinding(BindingContainer bc, string id, Type type)
    {
      if (bc == null) throw new ArgumentNullException("bc");
      if (id == null) throw new ArgumentNullException("id");

      ControlBinding cb = bc.FindControlBinding(id);

      // The not-found error carries both the requested ID and the container's Id.
      if (cb == null)
        throw new RTErrors.ComponentsControlBindingNotfoundException(id, bc.Id);

      // IsInstanceOfType also accepts subclasses of type, so a binding derived from the requested
      // type passes; type itself is not null-checked, so a null type fails at this call.
      if (!type.IsInstanceOfType(cb))
        throw new RTErrors.ComponentsWrongBindingTypeException(cb.GetType(), id, bc.Id);

      return cb;
    }

  }
}
