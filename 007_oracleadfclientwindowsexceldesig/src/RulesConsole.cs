/*
 * Builds a read-only text report of the config validation rules declared for a set of types and
 * shows it in a modal dialog. The constructor wraps each type in a ValidationContext and calls
 * UpdateConsoleTextBox. That method clears one shared StringBuilder and walks every context
 * through LogObjectValidationRules. LogObjectValidationRules and LogPropertyValidationRules
 * recurse into each public property's type and into concrete subclasses, raising and lowering a
 * shared indent level so that each level of nesting shows as two spaces. The two checkbox handlers
 * copy their state into fields and then rebuild the whole report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.common_internal.validation.attribute;
using System.Reflection;

namespace oracle.adf.client.windows.excel.designtime
{
    /// <summary>
    /// A modal dialog showing config validation information defined on given data types.
    /// This classes purpose is for use by the design-time,
    /// allowing a developer visibility into what config validation rules are in effect for the given classes.
    /// </summary>
    internal sealed class RulesConsole : Form
    {
        /// <summary>
        /// Reused for every rebuild; UpdateConsoleTextBox truncates it to zero length first, so
        /// earlier output never accumulates.
        /// </summary>
        private StringBuilder m_sbLog = new StringBuilder();
        /// <summary>
        /// One context per type passed to the constructor, built once; it is an empty array when
        /// the constructor got null, which gives an empty report.
        /// </summary>
        private ValidationContext[] m_valTypes;
        /// <summary>
        /// Current nesting depth. Every increment in the logging methods is paired with a
        /// decrement, so the depth is back to its entry value when each method returns.
        /// </summary>
        private int m_iIndent;
        /// <summary>
        /// Cached run of spaces for m_iIndent; null means StrIndent must rebuild it.
        /// </summary>
        private string m_strIndent;
        /// <summary>
        /// Copied from m_checkBoxShowNoRules in its handler just before the report is rebuilt.
        /// </summary>
        private bool m_warnNoRules;
        /// <summary>
        /// Copied from m_checkBoxShowIgnored in its handler just before the report is rebuilt.
        /// </summary>
        private bool m_showSkipped;

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        internal RulesConsole(Type[] objTypes)
        {
            InitializeComponent();

            // Ensure dialog culture is the same as the Excel application culture
            MsgUtils.ConfigureCulture(this);

            // A null array is treated as empty, so the loop below does nothing.
            int size = objTypes != null ? objTypes.Length : 0;
            m_valTypes = new ValidationContext[size];

            for (int x = 0; x < size; x++)
            {
                m_valTypes[x] = new ValidationContext(objTypes[x]);
            }

            // Update console textbox with validation info
            UpdateConsoleTextBox();
        }

        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Setting a different level discards the cached indent string; setting the same level
        /// keeps it, so repeated resets to 0 rebuild nothing.
        /// </summary>
        private int IndentLevel
        {
            get { return m_iIndent; }
            set
            {
                if (value != m_iIndent)
                {
                    m_iIndent = value;
                    m_strIndent = null;
                }
            }
        }

        /// <summary>
        /// Lookup or build the indent string for current indentation level (2 spaces per indent level)
        /// </summary>
        private string StrIndent
        {
            get
            {
                // Built lazily, and only after the level has changed: level 3 gives 6 spaces, and
                // level 0 gives an empty string.
                if (m_strIndent == null)
                {
                    // Lookup or construct the indent string based on the indent level
                    int size = m_iIndent * 2; // number of spaces
                    StringBuilder strBuild = new StringBuilder(size);
                    strBuild.Append(' ', size);
                    m_strIndent = strBuild.ToString();
                }
                return m_strIndent;
            }
        }

        /// <summary>
        /// Update the textbox with the latest validation rules for each of the given data types
        /// </summary>
        private void UpdateConsoleTextBox()
        {
            // Clearing the buffer lets the checkbox handlers call this again and get a fresh
            // report rather than a doubled one.
            m_sbLog.Length = 0;

            // Log validation definitions for the given types
            foreach (ValidationContext valType in m_valTypes)
            {
                // Each top-level type starts at the left margin, wherever the previous walk ended.
                IndentLevel = 0;
                LogObjectValidationRules(valType);
            }

            // Update the text box control with the new text
            string newText = m_sbLog.ToString();
            // Setting Text replaces the whole report; the caret is then put at 0 and scrolled to,
            // so the view starts at the first type.
            m_consoleTextBox.Text = newText;

            // Reset the selection to the start of the text
            m_consoleTextBox.Select(0, 0);

            // Scroll textbox to start position
            m_consoleTextBox.ScrollToCaret();
        }

        /// <summary>
        /// Append to the log the validation rules for the given data type
        /// </summary>
        private void LogObjectValidationRules(ValidationContext objVal)
        {
            // An abstract type prints no header of its own; only its concrete subclasses from the
            // same assembly are listed, each as a full object entry.
            if (objVal.ObjectType.IsAbstract)
            {
                // Abstract classes (i.e. class-family base classes) cannot be used
                // directly, so we should log any derived classes
                LogDerivedTypes(objVal.ObjectType);
                // Nothing else to do for abstract classes themselves
                return;
            }

            if (objVal.ObjectType.IsEnum)
            {
                // Enums do not need to support validation
                return;
            }

            // Log validation info for the given class type
            SupportsConfigValidationAttribute objSupportsValidation = objVal.ObjectSupportsConfigValidation;

            // For a conditional attribute, the attribute's runtime class name is printed in
            // brackets on its own line, at the current indent, above the entry.
            if (objSupportsValidation.IsConditional)
            {
                // Note if validation definition is conditional based on presence of config resource file itself
                m_sbLog.AppendLine(String.Format("{0}[{1}]", StrIndent, objSupportsValidation.GetType().Name));
            }

            // Log object type name
            m_sbLog.Append(String.Format("{0}Object Type: {1}", StrIndent, objVal.ObjectType.Name));

            // The not-supported check applies only to non-conditional types, so a conditional type
            // lists its rules and properties even when ObjectSupportsValidation is false. On error
            // the entry ends with a blank line, and no properties are walked.
            if (!objSupportsValidation.IsConditional && !objVal.ObjectSupportsValidation)
            {
                // Object does not support validation - log this condition and skip to next
                m_sbLog.AppendLine(" [ERROR: validation not supported]");
                m_sbLog.AppendLine();
                return;
            }

            ValidationRuleAttribute[] objValRules = objVal.ObjectTypeValidationRules;

            // The warning goes on the header line, e.g. "Object Type: Foo [WARNING: no object
            // validation rules defined]" for a type named Foo.
            if (objValRules.Length == 0)
            {
                m_sbLog.Append(" [WARNING: no object validation rules defined]");
            }

            m_sbLog.AppendLine();
            m_sbLog.AppendLine();

            // Rules and properties sit one level (two spaces) deeper than the type header; the
            // level is restored at the end of the method.
            IndentLevel++;

            LogValidationRules("Object", objValRules);

            // Log the property validation rules recursively for properties of this type
            PropertyInfo[] propInfos = objVal.PublicProperties;

            // Each public property gets its own context from the parent, so its name, type and
            // rules can be logged and recursed into.
            foreach (PropertyInfo propInfo in propInfos)
            {
                ValidationContext propVal = objVal.CreatePropertyTypeContext(propInfo);
                LogPropertyValidationRules(propVal);
            }

            IndentLevel--;
        }

        /// <summary>
        /// Append to the log the validation rules for the given object's property
        /// </summary>
        private void LogPropertyValidationRules(ValidationContext propVal)
        {
            SupportsConfigValidationAttribute propSupportsValidation = propVal.PropertySupportsConfigValidation;

            if (propSupportsValidation.IsConditional)
            {
                // Note if validation definition is conditional based on presence of config resource file itself
                m_sbLog.AppendLine(String.Format("{0}[{1}]", StrIndent, propSupportsValidation.GetType().Name));
            }

            // Log property info
            string propName = propVal.PropertyName;
            string propType = propVal.ObjectType.Name;

            // An array property shows its ObjectType name with "[]" appended, e.g. "Property:
            // Items (Foo[])".
            if (propVal.IsArrayType)
            {
                propType += "[]";
            }

            m_sbLog.Append(String.Format("{0}Property: {1} ({2})", StrIndent, propName, propType));

            // A skipped property is still listed and marked "(ignored)", but its rules and type
            // are not walked. As with objects, a conditional attribute bypasses this check.
            if (!propSupportsValidation.IsConditional && propVal.SkipPropertyValidation)
            {
                // Property is skipped - log this condition and skip to next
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

            // A property at level L has its rules at L+1, and LogPropertyTypeValidationRules adds
            // one more level, so its type's header lands at L+2.
            IndentLevel++;

            LogValidationRules("Property", propRules);

            LogPropertyTypeValidationRules(propVal);

            IndentLevel--;
        }

        /// <summary>
        /// Recurses into the property's type only when that type's assembly supports validation, so
        /// types from other assemblies end the walk there.
        /// </summary>
        private void LogPropertyTypeValidationRules(ValidationContext propTypeValidation)
        {
            // Log any property type validation rules recursively
            if (!propTypeValidation.ObjectAssemblySupportsValidation)
            {
                return;
            }

            IndentLevel++;

            // Log object validation rules
            LogObjectValidationRules(propTypeValidation);

            // For a supported array property, the concrete subclasses of its ObjectType are listed
            // after the type itself, at the same indent.
            if (propTypeValidation.ObjectSupportsValidation && propTypeValidation.IsArrayType)
            {
                LogDerivedTypes(propTypeValidation.ObjectType);
            }

            IndentLevel--;
        }

        /// <summary>
        /// Log validation rules for any derived types based on the given class type
        /// </summary>
        /// <param name="type"></param>
        private void LogDerivedTypes(Type type)
        {
            // The BEGIN/END banner lines are not indented, while the derived entries are logged at
            // the caller's current indent.
            Type[] derivedTypes = LookupDerivedTypes(type);

            if (derivedTypes.Length == 0)
            {
                // No derived types - nothing to do
                return;
            }

            // Log all derived types
            m_sbLog.AppendLine("***** BEGIN DERIVED CLASSES FOR " + type.Name + " *****");
            m_sbLog.AppendLine();

            foreach (Type derivedType in derivedTypes)
            {
                ValidationContext derivedTypeVal = new ValidationContext(derivedType);
                LogObjectValidationRules(derivedTypeVal);
            }

            m_sbLog.AppendLine("***** END DERIVED CLASSES FOR " + type.Name + " *****");
            m_sbLog.AppendLine();
        }

        /// <summary>
        /// Determine all derived (non-abstract) types for a given class type
        /// </summary>
        /// <param name="type"></param>
        /// <returns>Array of derived types or empty if none</returns>
        private static Type[] LookupDerivedTypes(Type type)
        {
            List<Type> derivedTypes = new List<Type>();

            // Search all types of the given type's assembly for any derived matches
            Assembly A = Assembly.GetAssembly(type);
            // Only the given type's own assembly is searched, so subclasses defined elsewhere
            // never appear.
            Type[] aTypes = A.GetTypes();

            foreach (Type t in aTypes)
            {
                // IsSubclassOf is false for the type itself and true for indirect descendants, so
                // a concrete grandchild under an abstract intermediate class is included while the
                // intermediate class is not.
                if (t.IsAbstract || !t.IsSubclassOf(type))
                {
                    continue;
                }

                // Add the derived class
                derivedTypes.Add(t);
            }

            // Order follows Assembly.GetTypes; the result is an empty array, not null, when
            // nothing matches.
            return derivedTypes.ToArray();
        }

        #endregion Private Methods


        #region Event Handlers

        private void CloseConsole(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(delegate { Close(); });
        }

        /// <summary>
        /// Rebuilds the full report after copying the checkbox state, so the text reflects the
        /// current fields.
        /// </summary>
        private void CheckBoxShowIgnoredCheckedChanged(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(delegate
                                        {
                                            m_showSkipped = m_checkBoxShowIgnored.Checked;
                                            UpdateConsoleTextBox();
                                        });
        }

        private void CheckBoxShowNoRulesCheckedChanged(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(delegate
                                        {
                                            m_warnNoRules = m_checkBoxShowNoRules.Checked;
                                            UpdateConsoleTextBox();
                                        });
        }

        #endregion // Event Handlers


        #region Log Utilities

        /// <summary>
        /// Writes one line per rule using the rule's ToString, prefixed with the kind label, e.g. "
        /// Property validation rule: ...". The trailing blank line is added only when at least one
        /// rule was written, so an empty array writes nothing.
        /// </summary>
        private void LogValidationRules(string type, ValidationRuleAttribute[] rules)
        {
            foreach (ValidationRuleAttribute rule in rules)
            {
                m_sbLog.AppendLine(String.Format("{0}{1} validation rule: {2}", StrIndent, type, rule.ToString()));
            }

            if (rules.Length > 0)
            {
                // Append an empty line after the rules for better visibility
                m_sbLog.AppendLine();
            }
        }

        #endregion Log Utilities

        // ********************* The following is designer generated code *************************

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here; the form and its child controls are
            // disposed by base.Dispose.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_consoleTextBox = new TextBox();
            m_closeButton = new Button();
            m_checkBoxShowNoRules = new CheckBox();
            m_checkBoxShowIgnored = new CheckBox();
            SuspendLayout();
            // 
            // m_consoleTextBox
            // 
            m_consoleTextBox.Anchor = ((((AnchorStyles.Top | AnchorStyles.Bottom)
                                         | AnchorStyles.Left)
                                        | AnchorStyles.Right));
            m_consoleTextBox.BackColor = SystemColors.Control;
            m_consoleTextBox.Font = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            m_consoleTextBox.Location = new Point(0, 0);
            m_consoleTextBox.Multiline = true;
            m_consoleTextBox.Name = "m_consoleTextBox";
            m_consoleTextBox.ReadOnly = true;
            m_consoleTextBox.ScrollBars = ScrollBars.Both;
            m_consoleTextBox.Size = new Size(887, 450);
            m_consoleTextBox.TabIndex = 0;
            m_consoleTextBox.WordWrap = false;
            // 
            // m_closeButton
            // 
            m_closeButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
            m_closeButton.DialogResult = DialogResult.Cancel;
            m_closeButton.Location = new Point(800, 468);
            m_closeButton.Name = "m_closeButton";
            m_closeButton.Size = new Size(75, 23);
            m_closeButton.TabIndex = 1;
            m_closeButton.Text = "Close";
            m_closeButton.UseVisualStyleBackColor = true;
            m_closeButton.Click += CloseConsole;
            // 
            // m_checkBoxShowNoRules
            // 
            m_checkBoxShowNoRules.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
            m_checkBoxShowNoRules.AutoSize = true;
            m_checkBoxShowNoRules.Checked = true;
            m_checkBoxShowNoRules.CheckState = CheckState.Checked;
            m_checkBoxShowNoRules.Enabled = false;
            m_checkBoxShowNoRules.Location = new Point(13, 456);
            m_checkBoxShowNoRules.Name = "m_checkBoxShowNoRules";
            m_checkBoxShowNoRules.Size = new Size(328, 17);
            m_checkBoxShowNoRules.TabIndex = 2;
            m_checkBoxShowNoRules.Text = "Show warning for objects/properties that have no rules defined?";
            m_checkBoxShowNoRules.UseVisualStyleBackColor = true;
            m_checkBoxShowNoRules.CheckedChanged += CheckBoxShowNoRulesCheckedChanged;
            // 
            // m_checkBoxShowIgnored
            // 
            m_checkBoxShowIgnored.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
            m_checkBoxShowIgnored.AutoSize = true;
            m_checkBoxShowIgnored.Checked = true;
            m_checkBoxShowIgnored.CheckState = CheckState.Checked;
            m_checkBoxShowIgnored.Enabled = false;
            m_checkBoxShowIgnored.Location = new Point(13, 483);
            m_checkBoxShowIgnored.Name = "m_checkBoxShowIgnored";
            m_checkBoxShowIgnored.Size = new Size(346, 17);
            m_checkBoxShowIgnored.TabIndex = 3;
            m_checkBoxShowIgnored.Text = "Show objects/properties that are explicitly ignored during validation?";
            m_checkBoxShowIgnored.UseVisualStyleBackColor = true;
            m_checkBoxShowIgnored.CheckedChanged += CheckBoxShowIgnoredCheckedChanged;
            // 
            // RulesConsole
            // 
            AccessibleRole = AccessibleRole.Dialog;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(887, 512);
            Controls.Add(m_checkBoxShowIgnored);
            Controls.Add(m_checkBoxShowNoRules);
            Controls.Add(m_closeButton);
            Controls.Add(m_consoleTextBox);
            MinimumSize = new Size(300, 150);
            Name = "RulesConsole";
            ShowIcon = false;
            SizeGripStyle = SizeGripStyle.Show;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Config Validation Definitions";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        #region Windows Form Designer Fields

        private TextBox m_consoleTextBox;
        private Button m_closeButton;
        private CheckBox m_checkBoxShowNoRules;
        private CheckBox m_checkBoxShowIgnored;

        #endregion // Windows Form Designer Fields
    }
}
