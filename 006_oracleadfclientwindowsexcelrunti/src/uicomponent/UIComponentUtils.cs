/*
 * Looks up a control binding by ID and checks its runtime type. It throws instead of returning
 * null when the ID is absent or the binding has the wrong type.
 */
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal static class UIComponentUtils {
    /// <summary>
    /// A null BindingID becomes a null string, which the string overload rejects with
    /// ArgumentNullException.
    /// </summary>
    public static ControlBinding FindControlBinding(BindingContainer bc, BindingID id, System.Type type) {
      return FindControlBinding(bc, id != null ? id.ID : null, type);
    }

    public static ControlBinding FindControlBinding(BindingContainer bc, string id, System.Type type) {
      if (bc == null)
        throw new System.ArgumentNullException("bc");

      if (id == null)
        throw new System.ArgumentNullException("id");

      ControlBinding cb = bc.FindControlBinding(id);
      if (cb == null) {
        throw new oracle.adf.client.windows.common.AdfdiException(
          RTErrors.ErrorComponentsControlBindingNotfound.GetMessage(new object[] { id, bc.Id })
        );
      }

      // IsInstanceOfType accepts subclasses, so passing a base binding type matches any derived
      // binding.
      if (!type.IsInstanceOfType(cb))
        throw new RTErrors.ComponentsWrongBindingTypeException(new object[] { cb.GetType(), id, bc.Id });
      return cb;
    }
  }
}
