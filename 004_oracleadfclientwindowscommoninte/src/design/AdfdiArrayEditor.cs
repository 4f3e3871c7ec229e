/*
 * Customizes the designer's array editor. The inner property grid shows its help pane, the title
 * names the edited property, and the dialog is sized to the screen. Cancelling returns a deep copy
 * of the array taken before editing. CreateCollectionForm stores the dialog in m_form, and
 * EditValue reads it after the base editor returns to learn whether the user cancelled. The base
 * editor must therefore have obtained its dialog through CreateCollectionForm before EditValue
 * checks it.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common_internal.res;

namespace oracle.adf.client.windows.common_internal.design
{
    /// <summary>
    ///     Adds a help button to the collection editor dialog and configures the inner
    ///     property grid to display help text at the bottom
    /// </summary>
    public class AdfdiArrayEditor : ArrayEditor
    {
        /// <summary>
        /// The dialog most recently produced by CreateCollectionForm, shared between that method
        /// and EditValue.
        /// </summary>
        private CollectionForm m_form;

        /// <inheritdoc/>
        public AdfdiArrayEditor(Type type)
            : base(type)
        {
        }

        /// <inheritdoc/>
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context,
                                         IServiceProvider provider, object value)
        {
            // create a deep copy of the original array so that we can restore it if the
            // user presses the Cancel button
            var clone = DeepCloneArray((object[]) value);
            // The clone is taken first because the dialog edits the element objects in place, so
            // after a cancel the original objects may already be changed. Returning the clone
            // undoes those edits.
            var result = base.EditValue(context, provider, value);
            if (m_form.DialogResult == DialogResult.Cancel)
                return clone;

            return result;
        }

        /// <inheritdoc/>
        protected override System.ComponentModel.Design.CollectionEditor.CollectionForm CreateCollectionForm()
        {
            m_form = base.CreateCollectionForm();
            // The title-bar help button is turned off while the grid's own help pane is turned on
            // below.
            m_form.HelpButton = false;
            // Mono's OK button only closes the form, which then reports Cancel to EditValue.
            m_form.AcceptButton.DialogResult = DialogResult.OK;

            var pg = FindPropertyGrid(m_form.Controls);
            if (pg != null)
            {
                pg.HelpVisible = true;
            }
            // Context.PropertyDescriptor has to be non-null here, because its DisplayName fills
            // the title.
            m_form.Text = StringHelper.SafeFormat(
                              CommonInternalDesignResources.CollectionEditorTitle,
                              Context.PropertyDescriptor.DisplayName);

            var workingWidth = Screen.GetWorkingArea(m_form).Width;
            // Worked sizes: a 1920-wide working area gives 900 by 540, an 800-wide one gives 720
            // by 432, and a 150-wide one is raised to 200 by 120.
            if (workingWidth >= 1000)
            {
                // a 50" 1920x1080 screen leaves the dialog too tall relative to the width
                // so clamp it to a width something that fits the designer
                m_form.Width = 900;
            }
            else
            {
                // make sure the dialog isn't too small
                m_form.Width = Math.Max((workingWidth * 9) / 10, 200);
            }

            // keep the frame at a 3:5 ratio to ensure the property grid resizes evenly
            m_form.Height = (m_form.Width / 5) * 3;
            return m_form;
        }

        /// <summary>
        ///     Finds the property grid nested inside the specified control collection
        /// </summary>
        /// <param name="cc">
        ///     the control collection to look in
        /// </param>
        /// <returns>
        ///     the property grid if found, <c>null</c> otherwise.
        /// </returns>
        private static PropertyGrid FindPropertyGrid(Control.ControlCollection cc)
        {
            foreach (Control c in cc)
            {
                // Depth-first search: each control's children are searched before its later
                // siblings, and the first grid found is returned.
                if (c is PropertyGrid) return (PropertyGrid) c;

                var first = FindPropertyGrid(c.Controls);
                if (first != null) return first;
            }

            return null;
        }

        /// <summary>
        ///     Create a deep copy of an array. Assumes the contents of the array are
        ///     serializable objects, that instances of the same type only differ in the serialized
        ///     content, and without any circular references.
        /// </summary>
        /// <param name="source">
        ///     the source array. May be <c>null</c>. May not contain <c>null</c> entries.
        /// </param>
        /// <returns>
        ///     the new array, or <c>null</c> if <paramref name="source"/> was <c>null</c>.
        /// </returns>
        private static object[] DeepCloneArray(object[] source)
        {
            if (source == null)
                return null;

            var size = source.Length;
            var elementType = source.GetType().GetElementType();
            // Array.CreateInstance keeps the source's element type, so a typed array stays that
            // type rather than becoming a plain object[].
            var target = (object[]) Array.CreateInstance(elementType, size);
            for (var i = 0; i < size; i++)
            {
                // we define "deep clone" as a serialization/deserialization round trip
                if (source[i] == null)
                    continue;

                var type = source[i].GetType();
                // Each element round-trips with its own runtime type, so derived-type elements
                // come back as that type; a null element stays null.
                var xml = XmlHelper.SerializeXmlFragment(source[i]);

                target[i] = XmlHelper.DeserializeXmlFragment(xml, type);
            }

            return target;
        }
    }
}
