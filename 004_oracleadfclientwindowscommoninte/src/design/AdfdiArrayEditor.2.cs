/*
 * Extends the Windows Forms array editor so that cancelling the dialog hands back a copy of the
 * elements taken before editing, not whatever the editor produced. CreateCollectionForm stores the
 * form it builds in a field, and EditValue reads that form's DialogResult once the base editor
 * returns. A static per-type table of factory functions, filled through
 * RegisterCreateInstanceFunction and shared by every instance, overrides how new elements are
 * created.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using oracle.adf.client.windows.common;

using oracle.adf.client.windows.common_internal.res;

namespace oracle.adf.client.windows.common_internal.design
{
    public class AdfdiArrayEditor : ArrayEditor
    {
        private CollectionForm m_form = null;
        private static Dictionary<Type, Func<object>> s_MapTypesToCreateInstanceActions;

        public AdfdiArrayEditor(Type type)
            : base(type)
        {
        }

        #region OVERRIDES

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context,
                                         System.IServiceProvider provider, object value)
        {
            // The copy is taken before the base editor runs, so on cancel the returned array
            // reflects the state before editing; the cast requires the value to be an object array
            // or null.
            object[] editCopy = DeepCloneArray((object[])value);

            object newValue = base.EditValue(context, provider, value);

            if (m_form.DialogResult == DialogResult.Cancel)
            {
                return editCopy;
            }

            return newValue;
        }

        /// <summary>
        /// Derived from the CollectionEditor, this method creates and configures the editor.
        /// </summary>
        /// <returns>The collection editor.</returns>
        protected override CollectionForm CreateCollectionForm()
        {
            m_form = base.CreateCollectionForm();
            m_form.HelpButton = false;

            PropertyGrid pg = FindPropertyGrid(m_form.Controls);

            if (pg != null)
            {
                pg.HelpVisible = true;

                pg.CategoryForeColor = SystemColors.InactiveCaptionText;
            }

            // The dialog title is a resource format filled with the edited property's display
            // name.
            m_form.Text = CommonInternalDesignResources.CollectionEditorTitle.SafeFormat(this.Context.PropertyDescriptor.DisplayName);

            int width = Screen.GetWorkingArea(m_form).Width;

            if (width >= 1000)
            {
                m_form.Width = 900;
            }
            else
            {
                // A working area 800 wide gives 720, while one 150 wide gives max(135, 200), so
                // 200.
                m_form.Width = Math.Max((width * 9) / 10, 200);
            }

            // Integer division keeps a 5:3 ratio, so a width of 900 gives 540 and 720 gives 432.
            m_form.Height = (m_form.Width / 5) * 3;

            return m_form;
        }

        protected override object CreateInstance(Type itemType)
        {
            if (s_MapTypesToCreateInstanceActions != null)
            {
                Func<object> instanceFunction;
                // Lookup uses the exact item type, so a factory registered for a base type does
                // not apply to derived types.
                bool hasKey = s_MapTypesToCreateInstanceActions.TryGetValue(itemType, out instanceFunction);

                if (hasKey)
                {
                    return instanceFunction();
                }

            }
            return base.CreateInstance(itemType);
        }

        #endregion

        #region PUBLIC METHODS

        public static void RegisterCreateInstanceFunction(Type type, Func<object> createInstanceFunction)
        {
            if (s_MapTypesToCreateInstanceActions == null)
            {
                s_MapTypesToCreateInstanceActions = new Dictionary<Type, Func<object>>();
            }
            // Dictionary.Add throws on a type already registered, so each type can have only one
            // factory.
            s_MapTypesToCreateInstanceActions.Add(type, createInstanceFunction);
        }

        #endregion

        #region PRIVATE METHODS

        private static PropertyGrid FindPropertyGrid(Control.ControlCollection cc)
        {
            foreach (Control c in cc)
            {
                PropertyGrid pg = c as PropertyGrid;
                if (pg != null)
                {
                    return pg;
                }

                // Depth-first search through nested controls, returning the first grid found.
                pg = FindPropertyGrid(c.Controls);

                if (pg != null)
                {
                    return pg;
                }
            }

            return null;
        }

        private static object[] DeepCloneArray(object[] source)
        {
            if (source == null)
                return null;

            int size = source.Length;

            // The new array has the source's runtime element type, and null entries stay null
            // because the loop skips them.
            object[] destination = (object[])Array.CreateInstance(source.GetType().GetElementType(), size);

            for (int position = 0; position < size; position++)
            {

                if (source[position] == null)
                    continue;

                Type type = source[position].GetType();
                // Each element is copied by serializing it with XmlHelper and deserializing the
                // text back into its own runtime type.
                string xml = XmlHelper.SerializeXmlFragment(source[position]);

                destination[position] = XmlHelper.DeserializeXmlFragment(xml, type);
            }

            return destination;
        }
        #endregion
    }
}
