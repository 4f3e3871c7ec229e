/*
 * Exercises the configuration validation framework by building annotated objects, handing them to
 * ValidationObject and checking the failures it collects. Failures turns each collected rule into
 * one key made of full path, exception type name and severity, so a test can compare the whole set
 * at once. ToDictionary would throw if two failures produced the same key. The model classes carry
 * the rule attributes, and Custom adds rules that throw an arbitrary exception, a skip exception,
 * or a warning with its severity overridden. The last test works on ValidationException directly
 * to check how wrapping carries overrides and how messages are formatted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.common_internal.validation.attribute;
using Xunit;

// the validation framework only looks at types of assemblies that opt in
[assembly: SupportsConfigValidation]

namespace Tests.Part004
{
    /// <summary>
    /// Item type of Config.Servers; the duplicate and null checks in RulesReportPathAndSeverity are
    /// reported against its Url.
    /// </summary>
    [SupportsConfigValidation]
    public class Server
    {
        [NonNull] public string Url { get; set; }
    }

    /// <summary>
    /// Validated only while Enabled is true: with the default false,
    /// ConditionalSupportFollowsEnabled expects the null Name to go unreported.
    /// </summary>
    [SupportsConfigValidationIfEnabled]
    public class Feature
    {
        public bool Enabled { get; set; }
        [NonNull] public string Name { get; set; }
    }

    /// <summary>
    /// The defaults of Count, Mode, Servers and Feature already satisfy their rules, so a valid
    /// object only needs Name set and Code kept within five characters.
    /// </summary>
    [SupportsConfigValidation]
    public class Config
    {
        [NonNull] public string Name { get; set; }
        [MaxLength(5)] public string Code { get; set; }
        [MinimumValue(1)] public int Count { get; set; } = 1;
        [ExpectedValue("on")] public string Mode { get; set; } = "on";
        /// <summary>
        /// NoDuplicates compares items by their Url; with items a, b, a the test expects the repeat
        /// to be reported on the third item, index 2.
        /// </summary>
        [NonNull, NoDuplicates("Url")] public Server[] Servers { get; set; } = { new Server { Url = "a" } };
        /// <summary>
        /// Opting the property out means its null value is not reported despite NonNull, and no
        /// expected key mentions Config.Ignored.
        /// </summary>
        [SupportsConfigValidation(false), NonNull] public string Ignored { get; set; }
        public Feature Feature { get; set; } = new Feature();
    }

    public class ThrowingRuleAttribute : ValidationRuleAttribute
    {
        private readonly Exception m_ex;
        /// <summary>
        /// The exception is created once, from the type's parameterless constructor, and the same
        /// instance is thrown on every Validate call.
        /// </summary>
        public ThrowingRuleAttribute(Type exType) { m_ex = (Exception)Activator.CreateInstance(exType); }
        protected override void Validate(ValidationContext ctx) { throw m_ex; }
    }

    public class WarnRuleAttribute : ValidationRuleAttribute
    {
        protected override void Validate(ValidationContext ctx)
        {
            // DisplayValue fills {0}; for Custom.C, which holds 7, the expected message is "7 is
            // odd".
            var ex = new ValidationException("{0} is odd", ctx.DisplayValue);
            ex.OverrideSeverity = ValidationSeverity.Warning;
            throw ex;
        }
    }

    [SupportsConfigValidation]
    public class Custom
    {
        [ThrowingRule(typeof(InvalidOperationException))] public string A { get; set; }
        /// <summary>
        /// Throwing SkipValidationException leaves no failure for B, so the test counts only A and
        /// C.
        /// </summary>
        [ThrowingRule(typeof(SkipValidationException))] public string B { get; set; }
        [WarnRule] public int C { get; set; } = 7;
    }

    public class ValidationTests
    {
        private static Dictionary<string, ValidationRule> Failures(object o)
        {
            return new ValidationObject(o).Failures.ToDictionary(r => r.Context.FullPath + ":" + r.Exception.GetType().Name + ":" + r.Severity);
        }

        [Fact]
        public void ValidConfigHasNoFailures()
        {
            Assert.Empty(Failures(new Config { Name = "n", Code = "abc" }));
        }

        [Fact]
        public void RulesReportPathAndSeverity()
        {
            // Every rule is broken except those on Ignored and Feature: Code has seven characters
            // against a limit of five, Count 0 is below 1, Mode differs from on, Name stays null,
            // and Servers holds a repeated Url and a null one.
            var cfg = new Config
            {
                Code = "toolong",
                Count = 0,
                Mode = "off",
                Servers = new[] { new Server { Url = "a" }, new Server { Url = "b" }, new Server { Url = "a" }, new Server() },
            };
            var failures = Failures(cfg);

            // Only Mode's mismatch is expected as a Warning, the rest as Error; ordinal sorting
            // makes the comparison independent of dictionary order.
            Assert.Equal(new[]
            {
                "Config.Code:ValidationException:Error",
                "Config.Count:ValidationException:Error",
                "Config.Mode:ValidationException:Warning",
                "Config.Name:ValidationException:Error",
                // the duplicate is reported against the third item's Url, the null Url against the fourth
                "Config.Servers[2].Url:ValidationException:Error",
                "Config.Servers[3].Url:ValidationException:Error",
            }, failures.Keys.OrderBy(k => k, StringComparer.Ordinal));
            // The Code failure's message is expected to name the limit.
            Assert.Contains("5", failures["Config.Code:ValidationException:Error"].Exception.Message);
        }

        [Fact]
        public void ConditionalSupportFollowsEnabled()
        {
            // A null Servers breaks its NonNull rule, while the disabled Feature keeps its null
            // Name out, leaving exactly one key.
            var cfg = new Config { Name = "n", Servers = null };
            Assert.Equal(new[] { "Config.Servers:ValidationException:Error" }, Failures(cfg).Keys);

            // Enabling the feature brings it under validation, so its null Name now shows up under
            // the nested path.
            cfg.Feature.Enabled = true;
            Assert.Contains("Config.Feature.Name:ValidationException:Error", Failures(cfg).Keys);
        }

        [Fact]
        public void UnexpectedSkippedAndOverriddenRules()
        {
            var failures = new ValidationObject(new Custom()).Failures;

            Assert.Equal(2, failures.Count);
            // An exception that is not a ValidationException is expected to be wrapped into an
            // Error failure whose InnerException is the original and whose message is not empty.
            var unexpected = failures.Single(f => f.Context.PropertyName == "A");
            Assert.Equal(ValidationSeverity.Error, unexpected.Severity);
            Assert.IsType<InvalidOperationException>(unexpected.Exception.InnerException);
            Assert.False(string.IsNullOrEmpty(unexpected.Exception.Message));

            var warn = failures.Single(f => f.Context.PropertyName == "C");
            Assert.Equal(ValidationSeverity.Warning, warn.Severity);
            Assert.Equal("7 is odd", warn.Exception.Message);
        }

        [Fact]
        public void WrappingKeepsOverridesAndSingleTextIsNotFormatted()
        {
            var ctx = new ValidationContext(typeof(Config));
            // The text is the bare string {0}, and since no arguments are given it is expected to
            // stay unformatted.
            var inner = new ValidationException("{0}") { OverrideContext = ctx, OverrideSeverity = ValidationSeverity.Warning };
            inner.SetDetailText("{0} of {1}", 1, 2);

            // Wrapping is expected to copy the inner exception's context, severity and detail text
            // to the outer one, while the outer text is formatted with x into "outer x".
            var outer = new ValidationException(inner, "outer {0}", "x");

            Assert.Equal("{0}", inner.Message);
            Assert.Equal("outer x", outer.Message);
            Assert.Same(ctx, outer.OverrideContext);
            Assert.Equal(ValidationSeverity.Warning, outer.OverrideSeverity);
            Assert.Equal("1 of 2", outer.DetailText);
        }
    }
}
