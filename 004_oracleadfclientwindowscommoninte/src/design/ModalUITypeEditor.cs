using System.ComponentModel;
using System.Drawing.Design;

using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.common_internal.design
{
    /// <summary>
    /// Provides an abstract base class for implementing modal property editors in .NET applications.
    /// </summary>
    public abstract class ModalUITypeEditor : UITypeEditor
    {
        #region PUBLIC METHODS

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        #endregion

        #region STATIC HELPERS

        /// <summary>
        /// Method for quick access to the context.PropertyDescriptor.PropertyType
        /// </summary>
        protected static System.Type GetPropertyType(ITypeDescriptorContext context)
        {
            if (context == null || context.PropertyDescriptor == null || context.PropertyDescriptor.PropertyType == null)
                return null;
            return context.PropertyDescriptor.PropertyType;
        }

        /// <summary>
        /// Method for quick access to the context.PropertyDescriptor.DisplayName
        /// </summary>
        protected static string GetPropertyDisplayName(ITypeDescriptorContext context)
        {
            if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.DisplayName != null)
                return context.PropertyDescriptor.DisplayName;
            return string.Empty;
        }

        #endregion
    }
}
