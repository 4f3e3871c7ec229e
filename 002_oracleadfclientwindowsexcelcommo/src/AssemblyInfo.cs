/*
 * Assembly attributes. Config validation looks for SupportsConfigValidation on the assembly of
 * each validated type before it reads any class or property rule, so the component definitions
 * and metadata classes here are validated only with it in place. The about box reads the
 * copyright of this assembly.
 */
using System.Reflection;
using oracle.adf.client.windows.common_internal.validation.attribute;

[assembly: SupportsConfigValidation]
[assembly: AssemblyCopyright("Copyright \u00a9 the add-in's authors. All rights reserved.")]
