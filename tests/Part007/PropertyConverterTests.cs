/*
 * The converters turn component-definition objects into the summary text the property grid shows
 * and parse typed text back into typed values. A summary prefers the annotation, then the binding
 * id or "component.method", and otherwise the type name; the blank converter showed empty text for
 * a RowLimitGroup. Binding-id text is trimmed and empty text gives a null ID, window sizes parse
 * "width, height" and reject a lone number, and a cell reference is written as an absolute
 * address.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime.propertysheet.converter;
using Xunit;

namespace Tests.Part007
{
    /// <summary>
    /// The property grid shows component-definition values through these converters and reads
    /// typed text back through them.
    /// </summary>
    public class PropertyConverterTests
    {
        /// <summary>
        /// Uses no context and InvariantCulture, so the text does not depend on the machine's
        /// culture.
        /// </summary>
        private static string Show(TypeConverter converter, object value)
        {
            return (string)converter.ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(string));
        }

        [Fact]
        public void SummaryFallsBackFromAnnotationToIdentityToTypeName()
        {
            ActionConverter actions = new ActionConverter();
            Assert.Equal("Save all", Show(actions, new ADFmAction { Annotation = "Save all", ActionID = new ActionBindingID { ID = "Commit" } }));
            Assert.Equal("Commit", Show(actions, new ADFmAction { ActionID = new ActionBindingID { ID = "Commit" } }));
            // Without an annotation, a component action shows "ComponentID.Method".
            Assert.Equal("Table1.Download", Show(actions, new ComponentAction { ComponentID = "Table1", Method = "Download" }));
            // With neither an annotation nor an identity, the type name is shown.
            Assert.Equal("ComponentAction", Show(actions, new ComponentAction()));

            ExpandableAnnotatedConverter annotated = new ExpandableAnnotatedConverter();
            Assert.Equal("totals", Show(annotated, new WorksheetParameter { Annotation = "totals" }));
            Assert.Equal("WorksheetParameter", Show(annotated, new WorksheetParameter()));
            Assert.Equal(string.Empty, Show(new ExpandableBlankConverter(), new RowLimitGroup()));
            Assert.Equal("InputText", Show(new ExpandableSubcomponentConverter(), new InputText()));
        }

        [Fact]
        public void TypedTextBecomesValueOfThePropertyType()
        {
            // The surrounding spaces are trimmed, as the ID below shows.
            object id = new TreeBindingIDConverter().ConvertFrom(null, CultureInfo.InvariantCulture, " EmpView1 ");
            Assert.IsType<TreeBindingID>(id);
            Assert.Equal("EmpView1", ((BindingID)id).ID);
            // Empty text still yields a binding id object, whose ID is null and not an empty
            // string.
            Assert.Null(((BindingID)new ActionBindingIDConverter().ConvertFrom(null, CultureInfo.InvariantCulture, "")).ID);
            Assert.Equal("EmpView1", Show(new TreeBindingIDConverter(), id));

            WindowSizeConverter sizes = new WindowSizeConverter();
            WindowSize size = (WindowSize)sizes.ConvertFrom(null, CultureInfo.InvariantCulture, "640, 480");
            Assert.Equal(640, size.Width);
            Assert.Equal(480, size.Height);
            Assert.Equal("640, 480", Show(sizes, size));
            // "640" has no height and is rejected; the exception type is not pinned down.
            Assert.ThrowsAny<Exception>(() => sizes.ConvertFrom(null, CultureInfo.InvariantCulture, "640"));

            Assert.Equal("$B$7", Show(new PositionConverter(), new CellReference { Column = "B", Row = "7" }));
            // An empty reference shows empty text rather than a bare "$$".
            Assert.Equal(string.Empty, Show(new PositionConverter(), new CellReference()));
        }
    }
}
