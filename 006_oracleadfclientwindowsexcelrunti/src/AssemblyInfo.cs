using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

[assembly: SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", Scope = "member", Target = "oracle.adf.client.windows.excel.runtime.uicomponent.BindingComponent.SetManagedProperty(System.String,oracle.adf.client.windows.excel.runtime.uicomponent.table.TableColumn):System.Boolean")]
[assembly: SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Scope = "member", Target = "oracle.adf.client.windows.excel.runtime.uicomponent.BindingComponent.SetManagedProperty(System.String,oracle.adf.client.windows.excel.runtime.uicomponent.table.TableColumn):System.Boolean")]
[assembly: SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Scope = "member", Target = "oracle.adf.client.windows.excel.runtime.uicomponent.AddInRuntime.get_AutoFilterComponents():System.Collections.Generic.IEnumerable`1<oracle.adf.client.windows.excel.runtime.uicomponent.AutoFilterComponent>")]
// The runtime's about box reads the copyright of this assembly.
[assembly: AssemblyCopyright("Copyright \u00a9 the add-in's authors. All rights reserved.")]
