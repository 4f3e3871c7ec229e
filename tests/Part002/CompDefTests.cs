/*
 * Checks two component-definition helpers. Cloning an input into an output subcomponent keeps its
 * value expression and gives the clone its own copy of the action set. The child-folder test
 * rejects a sibling whose path merely begins with the home folder's name.
 */
using System.IO;
using oracle.adf.client.windows.excel.common.compdef;
using Xunit;

namespace Tests.Part002
{
    public class CompDefTests
    {
        [Fact]
        public void SubcomponentChangesTypeWithItsOwnCopyOfTheActions()
        {
            InputText input = XmlComponentUtils.CreateInputText();
            input.Value.Value = "#{bindings.Name.inputValue}";
            input.DoubleClickActionSet = XmlComponentUtils.CreateActionSetWithComponentAction("T1", "Upload", true);

            OutputText output = (OutputText) XmlComponentUtils.CloneSubcomponent(input, typeof(OutputText));

            Assert.Equal("#{bindings.Name.inputValue}", output.Value.Value);
            // NotSame proves the action set was copied rather than shared, while the checks below
            // show its component action kept its target and method.
            Assert.NotSame(input.DoubleClickActionSet, output.DoubleClickActionSet);
            ComponentAction action = (ComponentAction) output.DoubleClickActionSet.Actions[0];
            Assert.Equal("T1", action.ComponentID);
            Assert.Equal("Upload", action.Method);
        }

        [Fact]
        public void ASiblingFolderThatSharesTheHomesNameIsNotInsideTheHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "apps");
            Assert.True(FileUtils.IsChildFolder(home, Path.Combine(home, "web")));
            // home + "Old" gives, for example, .../appsOld, which starts with the same characters
            // as .../apps but is a sibling, not a child.
            Assert.False(FileUtils.IsChildFolder(home, home + "Old"));
        }
    }
}
