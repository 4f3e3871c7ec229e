/*
 * Builds a text report of the configuration validation rules on a set of types and shows it in a
 * read-only, fixed-width text box. The constructor wraps each given type in a ValidationContext
 * and renders once. A checkbox change rebuilds the whole report from scratch into one shared
 * StringBuilder. Rendering recurses: an object logs its own rules and then each public property,
 * and each property descends into its own type's rules. Abstract types, and the types of array or
 * list properties, are expanded into their concrete subclasses. Indentation is shared state that
 * each level raises on entry and lowers before it returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.designtime
{
    [ExcludeFromCodeCoverage]
    internal sealed class RulesConsole : Form
    {
        /// <summary>
        /// Shared buffer that every Log method appends to; it is emptied at the start of each
        /// render.
        /// </summary>
        private readonly StringBuilder m_sbLog = new StringBuilder();
        /// <summary>
        /// One context per type passed to the constructor, kept in the same order, which is the
        /// order of the report.
        /// </summary>
        private ValidationContext[] m_valTypes;
        private int m_iIndent;
        /// <summary>
        /// Cached indent text for m_iIndent; null means it must be rebuilt on the next read.
        /// </summary>
        private string m_strIndent;
        private bool m_warnNoRules;
        private bool m_showSkipped;
        private System.ComponentModel.IContainer components;
        private TextBox m_consoleTextBox;
        private Button m_closeButton;
        private CheckBox m_checkBoxShowNoRules;
        private CheckBox m_checkBoxShowIgnored;

        internal RulesConsole(Type[] objTypes)
        {
            InitializeComponent();
            MsgUtils.ConfigureCulture(this);
            // A null array yields zero contexts, so the report is simply empty.
            int objLen = objTypes != null ? objTypes.Length : 0;
            m_valTypes = new ValidationContext[objLen];
            for (int i = 0; i < objLen; i++)
            {
                m_valTypes[i] = new ValidationContext(objTypes[i]);
            }

            // Runs after InitializeComponent because it writes into the text box created there.
            UpdateConsoleTextBox();
        }

        private int IndentLevel
        {
            get { return m_iIndent; }
            set
            {
                // The cache is cleared only on a real change, so setting the same level again
                // keeps the built string.
                if (value != m_iIndent)
                {
                    m_iIndent = value;
                    m_strIndent = null;
                }
            }
        }

        private string StrIndent
        {
            get
            {
                if (m_strIndent == null)
                {
                    // Two spaces per level; for example, level 3 gives six spaces.
                    int level = m_iIndent * 2;
                    StringBuilder sb = new StringBuilder(level);
                    sb.Append(' ', level);
                    m_strIndent = sb.ToString();
                }

                return m_strIndent;
            }
        }

        private void UpdateConsoleTextBox()
        {
            // Setting Length to zero empties the buffer, so each render starts from an empty
            // report.
            m_sbLog.Length = 0;

            foreach (ValidationContext val in m_valTypes)
            {
                // Each root type starts at level zero, whatever level the previous type left
                // behind.
                IndentLevel = 0;
                LogObjectValidationRules(val);
            }

            string consoleText = m_sbLog.ToString();
            m_consoleTextBox.Text = consoleText;
            // Moving the caret to the start and scrolling shows the top of the report after each
            // rebuild.
            m_consoleTextBox.Select(0, 0);
            m_consoleTextBox.ScrollToCaret();
        }

        private void LogObjectValidationRules(ValidationContext objVal)
        {
            // An abstract type logs no header of its own; only its concrete subclasses are listed.
            if (objVal.ObjectType.IsAbstract)
            {
                LogDerivedTypes(objVal.ObjectType);
                return;
            }

            if (objVal.ObjectType.IsEnum)
            {
                return;
            }

            SupportsConfigValidationAttribute objConfigAtt = objVal.ObjectSupportsConfigValidation;
            if (objConfigAtt.IsConditional)
            {
                m_sbLog.AppendLine(string.Format(CultureInfo.CurrentCulture, "{0}[{1}]", StrIndent, objConfigAtt.GetType().Name));
            }

            m_sbLog.Append(string.Format(CultureInfo.CurrentCulture, "{0}Object Type: {1}", StrIndent, objVal.ObjectTypeName));

            // A conditional attribute bypasses the not-supported check, so a conditional type
            // still lists its rules and properties.
            if (!objConfigAtt.IsConditional && !objVal.ObjectSupportsValidation)
            {
                m_sbLog.AppendLine(" [ERROR: validation not supported]");
                m_sbLog.AppendLine();
                return;
            }

            ValidationRuleAttribute[] objRules = objVal.ObjectTypeValidationRules;
            // No rules only adds a warning suffix; the properties are still logged.
            if (objRules.Length == 0)
            {
                m_sbLog.Append(" [WARNING: no object validation rules defined]");
            }

            m_sbLog.AppendLine();
            m_sbLog.AppendLine();

            // Rules and properties sit one level below the object header; the decrement at the end
            // restores the caller's level.
            IndentLevel++;

            LogValidationRules("Object", objRules);

            foreach (PropertyInfo propertyInfo in objVal.PublicProperties)
            {
                // Each property gets a context for its own type, which may lead to further nested
                // objects.
                ValidationContext propVal = objVal.CreatePropertyTypeContext(propertyInfo);
                LogPropertyValidationRules(propVal);
            }

            IndentLevel--;
        }

        private void LogPropertyValidationRules(ValidationContext propVal)
        {
            SupportsConfigValidationAttribute propConfigAtt = propVal.PropertySupportsConfigValidation;
            if (propConfigAtt.IsConditional)
            {
                m_sbLog.AppendLine(string.Format(CultureInfo.CurrentCulture, "{0}[{1}]", StrIndent, propConfigAtt.GetType().Name));
            }

            string propName = propVal.PropertyName;
            string typeName = propVal.ObjectTypeName;
            if (propVal.IsArrayOrListType)
            {
                // For array or list properties the type name gets a "[]" suffix.
                typeName += "[]";
            }

            m_sbLog.Append(string.Format(CultureInfo.CurrentCulture, "{0}Property: {1} ({2})", StrIndent, propName, typeName));

            // A skipped, non-conditional property ends after its header line, with no rules and no
            // descent into its type.
            if (!propConfigAtt.IsConditional && propVal.SkipPropertyValidation)
            {
                m_sbLog.AppendLine(" (ignored)");
                m_sbLog.AppendLine();
                return;
            }

            ValidationRuleAttribute[] propRules = propVal.PropertyValidationRules;
            if (propRules.Length == 0)
            {
                m_sbLog.Append(" [WARNING: no property validation rules defined]");
            }

            m_sbLog.AppendLine();
            m_sbLog.AppendLine();

            IndentLevel++;

            LogValidationRules("Property", propRules);

            // Together with the increment inside, the property type's header lands two levels
            // below the property line; for example, a property at level 1 puts its type at level
            // 3.
            LogPropertyTypeValidationRules(propVal);

            IndentLevel--;
        }

        private void LogPropertyTypeValidationRules(ValidationContext propTypeValidation)
        {
            // Types whose assembly does not support validation add nothing under the property.
            if (!propTypeValidation.ObjectAssemblySupportsValidation)
            {
                return;
            }

            IndentLevel++;

            LogObjectValidationRules(propTypeValidation);

            // For arrays and lists, the concrete subclasses of the property's type are listed too.
            if (propTypeValidation.ObjectSupportsValidation && propTypeValidation.IsArrayOrListType)
            {
                LogDerivedTypes(propTypeValidation.ObjectType);
            }

            IndentLevel--;
        }

        /// <summary>
        /// The banner lines are not indented, while the derived types themselves use the current
        /// IndentLevel.
        /// </summary>
        private void LogDerivedTypes(Type type)
        {
            Type[] derivedTypes = LookupDerivedTypes(type);

            // With no concrete subclasses, not even the banners are written.
            if (derivedTypes.Length == 0)
            {
                return;
            }

            m_sbLog.AppendLine("***** BEGIN DERIVED CLASSES FOR " + type.Name + " *****");
            m_sbLog.AppendLine();

            foreach (Type derivedType in derivedTypes)
            {
                ValidationContext objVal = new ValidationContext(derivedType);
                LogObjectValidationRules(objVal);
            }

            m_sbLog.AppendLine("***** END DERIVED CLASSES FOR " + type.Name + " *****");
            m_sbLog.AppendLine();
        }

        private static Type[] LookupDerivedTypes(Type type)
        {
            // Only the base type's own assembly is searched. IsSubclassOf excludes the type
            // itself, so only strict, non-abstract subclasses are returned.
            Type[] types = type.Assembly.GetTypes();
            List<Type> derivedTypes = new List<Type>();

            foreach (Type objType in types)
            {
                if (!objType.IsAbstract && objType.IsSubclassOf(type))
                {
                    derivedTypes.Add(objType);
                }
            }

            return derivedTypes.ToArray();
        }

        private void CloseConsole(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(new Action(Close));
        }

        private void CheckBoxShowIgnoredCheckedChanged(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(new Action(delegate
                                           {
                                               // Stores the checkbox state and then rebuilds the
                                               // whole report.
                                               m_showSkipped = m_checkBoxShowIgnored.Checked;
                                               UpdateConsoleTextBox();
                                           }));
        }

        private void CheckBoxShowNoRulesCheckedChanged(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(new Action(delegate
                                           {
                                               m_warnNoRules = m_checkBoxShowNoRules.Checked;
                                               UpdateConsoleTextBox();
                                           }));
        }

        private void LogValidationRules(string type, ValidationRuleAttribute[] rules)
        {
            foreach (ValidationRuleAttribute objRule in rules)
            {
                // One line per rule, from its ToString text, prefixed with "Object" or "Property".
                m_sbLog.AppendLine(string.Format(CultureInfo.CurrentCulture, "{0}{1} validation rule: {2}", StrIndent, type, objRule.ToString()));
            }

            // The blank separator is written only when at least one rule line was, so an empty
            // array adds no output.
            if (rules.Length > 0)
            {
                m_sbLog.AppendLine();
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on explicit disposal, not from the finalizer
            // path.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_consoleTextBox = new System.Windows.Forms.TextBox();
            this.m_closeButton = new System.Windows.Forms.Button();
            this.m_checkBoxShowNoRules = new System.Windows.Forms.CheckBox();
            this.m_checkBoxShowIgnored = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_consoleTextBox
            // 
            this.m_consoleTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_consoleTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.m_consoleTextBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_consoleTextBox.Location = new System.Drawing.Point(0, 0);
            this.m_consoleTextBox.Multiline = true;
            this.m_consoleTextBox.Name = "m_consoleTextBox";
            this.m_consoleTextBox.ReadOnly = true;
            this.m_consoleTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.m_consoleTextBox.Size = new System.Drawing.Size(887, 450);
            this.m_consoleTextBox.TabIndex = 0;
            this.m_consoleTextBox.WordWrap = false;
            // 
            // m_closeButton
            // 
            this.m_closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_closeButton.Location = new System.Drawing.Point(800, 468);
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.Size = new System.Drawing.Size(75, 23);
            this.m_closeButton.TabIndex = 1;
            this.m_closeButton.Text = "Close";
            this.m_closeButton.UseVisualStyleBackColor = true;
            this.m_closeButton.Click += new System.EventHandler(this.CloseConsole);
            // 
            // m_checkBoxShowNoRules
            // 
            this.m_checkBoxShowNoRules.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_checkBoxShowNoRules.AutoSize = true;
            this.m_checkBoxShowNoRules.Checked = true;
            this.m_checkBoxShowNoRules.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_checkBoxShowNoRules.Enabled = false;
            this.m_checkBoxShowNoRules.Location = new System.Drawing.Point(13, 456);
            this.m_checkBoxShowNoRules.Name = "m_checkBoxShowNoRules";
            this.m_checkBoxShowNoRules.Size = new System.Drawing.Size(328, 17);
            this.m_checkBoxShowNoRules.TabIndex = 2;
            this.m_checkBoxShowNoRules.Text = "Show warning for objects/properties that have no rules defined?";
            this.m_checkBoxShowNoRules.UseVisualStyleBackColor = true;
            this.m_checkBoxShowNoRules.CheckedChanged += new System.EventHandler(this.CheckBoxShowNoRulesCheckedChanged);
            // 
            // m_checkBoxShowIgnored
            // 
            this.m_checkBoxShowIgnored.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_checkBoxShowIgnored.AutoSize = true;
            this.m_checkBoxShowIgnored.Checked = true;
            this.m_checkBoxShowIgnored.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_checkBoxShowIgnored.Enabled = false;
            this.m_checkBoxShowIgnored.Location = new System.Drawing.Point(13, 483);
            this.m_checkBoxShowIgnored.Name = "m_checkBoxShowIgnored";
            this.m_checkBoxShowIgnored.Size = new System.Drawing.Size(346, 17);
            this.m_checkBoxShowIgnored.TabIndex = 3;
            this.m_checkBoxShowIgnored.Text = "Show objects/properties that are explicitly ignored during validation?";
            this.m_checkBoxShowIgnored.UseVisualStyleBackColor = true;
            this.m_checkBoxShowIgnored.CheckedChanged += new System.EventHandler(this.CheckBoxShowIgnoredCheckedChanged);
            // 
            // RulesConsole
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(887, 512);
            this.Controls.Add(this.m_checkBoxShowIgnored);
            this.Controls.Add(this.m_checkBoxShowNoRules);
            this.Controls.Add(this.m_closeButton);
            this.Controls.Add(this.m_consoleTextBox);
            this.MinimumSize = new System.Drawing.Size(300, 150);
            this.Name = "RulesConsole";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Config Validation Definitions";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
