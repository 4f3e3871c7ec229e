/*
 * Runs component definitions and action sets through the validation framework and collects the
 * failure messages. The rule set stubs out every check that would need server data. Failures
 * installs that rule set on the static ExcelValidationRules.Instance before each validation, which
 * is why the class joins a named collection: tests in one collection do not run in parallel with
 * each other.
 */
using System.Collections.Generic;
using System.Linq;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.validation;
using Xunit;

namespace Tests.Part002
{
    /// <summary>
    /// Component definitions run through config validation with the common rules; the part that
    /// needs the server's page definitions does nothing here.
    /// </summary>
    [Collection("ExcelValidationRules")]
    public class ValidationRuleTests
    {
        /// <summary>
        /// Each override turns a lookup of a project, page definition, control binding or
        /// page-definition parameter into a no-op, so only rules that need no server data can fail.
        /// </summary>
        private sealed class CommonRules : ExcelCommonValidationRules
        {
            public override void ProjectExists(ValidationContext ctx) { }
            public override void PageDefExists(ValidationContext ctx) { }
            public override void ValidateControlBinding(PageDefFile pageDef, ControlBindingMD controlBinding) { }
            public override void PageDefParamExists(ValidationContext ctx) { }
        }

        private static List<string> Failures(object definition)
        {
            // The rule set is a static shared by all validation, so it is set on every call; each
            // failure is reduced to its exception's message.
            ExcelValidationRules.Instance = new CommonRules();
            return new ValidationObject(definition).Failures.Select(r => r.Exception.Message).ToList();
        }

        [Fact]
        public void ExpressionsAreCheckedAgainstTheirType()
        {
            InputText good = XmlComponentUtils.CreateInputText();
            // A formula built with an ampersand and a quoted string passes the value check, and
            // "True" passes the Boolean check for ReadOnly.
            good.Value.Value = "=A1 & \"x\"";
            good.ReadOnly.Value = "True";
            Assert.Empty(Failures(good));

            InputText bad = XmlComponentUtils.CreateInputText();
            bad.Value.Value = "#{components.T1.rowCount} #{currency.code}";
            // "maybe" is not a Boolean value, so ReadOnly yields the second failure, whose message
            // names the type.
            bad.ReadOnly.Value = "maybe";
            List<string> failures = Failures(bad);
            // Exactly two failures: one for the components token and one for ReadOnly, with none
            // for the currency token that follows.
            Assert.Equal(2, failures.Count);
            // A component reference is legal only inside a worksheet; the loop stops at the first bad part.
            Assert.Contains(failures, m => m.Contains("#{components.T1.rowCount}"));
            Assert.Contains(failures, m => m.Contains("Boolean"));
        }

        [Fact]
        public void ComponentActionOutsideAWorksheetIsRejected()
        {
            ActionSet actions = XmlComponentUtils.CreateActionSetWithComponentAction("T1", "Upload", false);
            // Single throws unless the action set, validated on its own, produces exactly one
            // failure.
            string message = Failures(actions).Single();
            // The message must contain the resource text for a component action that is not in a
            // worksheet.
            Assert.Contains(ExcelValidationResources.ComponentActionNotInWorksheetError, message);
        }
    }
}
