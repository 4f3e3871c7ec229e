using System.Collections.Generic;
using oracle.adf.client.windows.common_internal.res;
using oracle.adf.client.windows.common_internal.validation.attribute;
using Reflect = System.Reflection;
using System.Text;
using System.ComponentModel;
using System;
using System.Collections;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common_internal.validation {
    /// <summary>
    /// Provides contextual information for a given property about to be validated during the validation process.
    /// This class captures the hierarchical nature of the object graph about to be validated.
    /// </summary>
    public sealed class ValidationContext {
        private ValidationContext m_parent;
        private Reflect.PropertyInfo m_propertyInfo;
        private string m_propertyName;

        private bool m_assemblySupportsValidation;
        private SupportsConfigValidationAttribute m_objectTypeSupportsValidation;
        private bool m_objectSupportsValidation;
        private bool m_objectSupportsValidationSet;
        private Type m_objectType;
        private string m_objectName;
        private bool m_isArrayOrList;
        private SupportsConfigValidationAttribute m_propertySupportsValidation;
        private bool m_validateProperty = true;
        private bool m_validatePropertySet;
        private object m_value;
        private int m_arrayIndex;

        public ValidationContext(Type type) {
            //if type is array or list, get the element type
            if (type.IsArray) {
                this.m_isArrayOrList = true;
                type = type.GetElementType();
            } else if (type.IsGenericType &&
                        type.FullName.StartsWith("System.Collections.Generic.List`1")) {
                //we only need to know it is a list of something, so take the list's item type
                this.m_isArrayOrList = true;
                type = type.GetGenericArguments()[0];

            }
            m_objectType = type;

            //- check if the type's assembly supports validation
            var supportAtt = Attribute.GetCustomAttribute(type.Assembly,
                typeof(SupportsConfigValidationAttribute)) as SupportsConfigValidationAttribute;

            m_assemblySupportsValidation = supportAtt == null ? false : supportAtt.SupportsValidation(null);
            if (!m_assemblySupportsValidation) {
                m_objectSupportsValidation = false;
                m_objectSupportsValidationSet = true;
            }
        }

        internal ValidationContext(object value) : this(value.GetType()) {
            m_value = value;
        }

        private ValidationContext(ValidationContext parent, Reflect.PropertyInfo pInfo, Type type, object value)
            : this(type) {
            m_parent = parent;
            m_propertyInfo = pInfo;
            m_value = value;
        }

        #region Public Properties

        public ValidationContext ParentContext { get { return m_parent; } }

        public bool ObjectAssemblySupportsValidation {
            get {
                return m_assemblySupportsValidation;
            }
        }

        public SupportsConfigValidationAttribute ObjectSupportsConfigValidation {
            get {
                if (m_objectTypeSupportsValidation == null) {
                    if (m_assemblySupportsValidation) {
                        m_objectTypeSupportsValidation =
                            Attribute.GetCustomAttribute(m_objectType,
                            typeof(SupportsConfigValidationAttribute)) as SupportsConfigValidationAttribute;
                    }
                    if (m_objectTypeSupportsValidation == null) {
                        m_objectTypeSupportsValidation = new SupportsConfigValidationAttribute(false);
                    }
                }
                return m_objectTypeSupportsValidation;
            }
        }

        public bool ObjectSupportsValidation {
            get {
                if (!m_objectSupportsValidationSet) {
                    m_objectSupportsValidationSet = true;
                    m_objectSupportsValidation = ObjectSupportsConfigValidation.SupportsValidation(this);
                }
                return m_objectSupportsValidation;
            }
        }

        public SupportsConfigValidationAttribute PropertySupportsConfigValidation {
            get {
                if (m_propertySupportsValidation == null) {
                    //make sure the object is validatable or that this is a conditional
                    //validation attribute
                    if (!m_parent.ObjectSupportsConfigValidation.IsConditional &&
                        !m_parent.ObjectSupportsValidation) {

                        m_propertySupportsValidation = new SupportsConfigValidationAttribute(false);

                    } else {
                        m_propertySupportsValidation =
                            Attribute.GetCustomAttribute(m_propertyInfo,
                            typeof(SupportsConfigValidationAttribute))
                            as SupportsConfigValidationAttribute;

                        if (m_propertySupportsValidation == null) {
                            m_propertySupportsValidation = new SupportsConfigValidationAttribute(true);
                        }
                    }
                }
                return m_propertySupportsValidation;
            }
        }

        public bool SkipPropertyValidation {
            get {
                if (!m_validatePropertySet) {
                    m_validatePropertySet = true;
                    m_validateProperty = PropertySupportsConfigValidation.SupportsValidation(this);
                }
                return !m_validateProperty;
            }
        }

        public bool IsArrayOrListType { get { return m_isArrayOrList; } }

        public int ItemCount {
            get {
                var iList = Value as IList;
                if (iList != null) {
                    return iList.Count;
                }
                return 0;
            }
        }
        public int ArrayIndex { get { return m_arrayIndex; } }

        public Type ObjectType {
            get {
                return m_objectType;
            }
        }

        public object Value { get { return m_value; } }

        public string DisplayValue {
            get {
                //first try to get the string value
                var value = Value;
                if (value == null) {
                    return string.Empty;
                }
                //if array - return the type as a string
                if (IsArrayOrListType) {
                    var count = ItemCount;
                    if (count == 0) {
                        return string.Empty;
                    }
                    var sb = new StringBuilder(ObjectTypeName);
                    sb.Append('[');
                    sb.Append(count.ToString());
                    sb.Append(']');
                    return sb.ToString();
                }

                var str = value as string;
                if (str == null) {
                    try {
                        str = GetTypeConverter().ConvertToString(value);
                    }
                    catch (NotSupportedException) {
                        str = value.ToString();
                    }
                    //if the string is the type name, return the name only
                    if (ObjectType.FullName.Equals(str)) {
                        str = ObjectTypeName;
                    }
                }
                return str;
            }
        }

        /// <summary>
        /// Gets a collection of validation rules that are applicable to the current context.	
        ///	A configuration objects may provide global validation rules associated with its type.
        /// </summary>
        public ValidationRuleAttribute[] ObjectTypeValidationRules {
            get {
                //if assembly does not support validation - early return
                if (!m_assemblySupportsValidation) {
                    return new ValidationRuleAttribute[0];
                }

                //get all rules
                var rules = Attribute.GetCustomAttributes(m_objectType,
                    typeof(ValidationRuleAttribute)) as ValidationRuleAttribute[];

                if (rules == null) {
                    rules = new ValidationRuleAttribute[0];
                }

                return rules;
            }
        }

        /// <summary>
        /// A configuration object may provide per-property validation rules that are
        /// applied when the property is validated during a parent rule's validation.
        /// This property returns an array of all validation rules for this context's property.
        /// </summary>
        public ValidationRuleAttribute[] PropertyValidationRules {
            get {
                if (m_parent == null) {
                    return new ValidationRuleAttribute[0];
                }

                //get all rules
                var rules = Attribute.GetCustomAttributes(m_propertyInfo,
                    typeof(ValidationRuleAttribute)) as ValidationRuleAttribute[];

                if (rules == null) {
                    return new ValidationRuleAttribute[0];
                }

                return rules;
            }
        }
        /// <summary>
        /// Returns all of the public properties for the current object.
        /// </summary>
        public Reflect.PropertyInfo[] PublicProperties {
            get {
                //get all properties and loop through
                return ObjectType.GetProperties();
            }
        }

        /// <summary>
        /// The name of the current object's property.  Returns null if this context is the root.
        /// </summary>
        public string PropertyName {
            get {
                if (m_propertyInfo == null) {
                    return null;
                }
                if (m_propertyName == null) {
                    var att = Attribute.GetCustomAttribute(m_propertyInfo, typeof(DisplayNameAttribute)) as DisplayNameAttribute;
                    if (att != null) {
                        var dname = att.DisplayName;
                        if (!string.IsNullOrEmpty(dname)) {
                            m_propertyName = dname;
                        }
                    }
                    if (m_propertyName == null) {
                        m_propertyName = m_propertyInfo.Name;
                    }
                }
                return m_propertyName;
            }
        }		

        /// <summary>
        /// The name of the parent object holding the current property, 
        /// or null if the current context is the root.
        /// </summary>
        public string ParentObjectName {
            get {
                if (m_parent != null) {
                    return m_parent.ObjectTypeName;
                }
                return null;
            }
        }

        /// <summary>
        /// The display name of the type of the object currently about to be validated,
        /// or the type name if no display name is defined.
        /// </summary>
        public string ObjectTypeName {
            get {
                if (m_objectName == null) {
                    var att = (Attribute.GetCustomAttribute(m_objectType, typeof(DisplayNameAttribute)) as DisplayNameAttribute);
                    if (att != null) {
                        var val = att.DisplayName;
                        if (!string.IsNullOrEmpty(val)) {
                            m_objectName = val;
                        }
                    }
                    if (m_objectName == null) {
                        m_objectName = m_objectType.Name;
                    }
                }
                return m_objectName;
            }
        }

        internal string FullPath {
            get {
                return GetPropertyPath(this);
            }
        }

        #endregion  PublicProperties

        #region Create Child Context
        /// <summary>
        /// Creates a new context derived from the current context for the give property info.
        /// </summary>
        /// <param name="pInfo">The property this context should represent</param>
        /// <returns>The new child context.</returns>
        public ValidationContext CreatePropertyTypeContext(Reflect.PropertyInfo pInfo) {
            return new ValidationContext(this, pInfo, pInfo.PropertyType, null);
        }

        /// <summary>
        /// Creates a context given the current object graph 
        /// </summary>
        /// <param name="pInfo">The property to validate</param>
        /// <returns>The newly created context - a context for the property type if the current config item does not have a 
        /// value set for this property.</returns>
        public ValidationContext CreatePropertyContext(Reflect.PropertyInfo pInfo) {

            var val = GetPropertyValue(pInfo);

            if (val == null) {
                return CreatePropertyTypeContext(pInfo);
            }

            return new ValidationContext(
                        this,
                        pInfo,
                        val.GetType(),
                        val);
        }

        internal ValidationContext CreateItemContext(int iItem) {
            var val = (Value as IList)[iItem];
            return new ValidationContext(this,
                m_propertyInfo, val == null ? ObjectType : (val.GetType()), val) {
                m_arrayIndex = iItem
            };
        }

        #endregion

        /// <summary>
        /// Returns the public property from this content given the name.  Use this method
        /// when writing validation rules that use validation on child or ancenstor
        /// property values such as determining if FooPropertyInfo is remote or managed.
        /// You cannot collect private propertys using this method.
        /// </summary>
        /// <param name="name">The name of the property info to lookup.</param>
        /// <returns>The property having the given name or null</returns>
        public Reflect.PropertyInfo GetPropertyInfo(string name) {
            return ObjectType.GetProperty(name);
        }

        /// <summary>
        /// Returns the value of the given propert info.
        /// </summary>
        /// <param name="pInfo">The property for which the value should be collected.</param>
        /// <returns>The property value or null</returns>
        public object GetPropertyValue(Reflect.PropertyInfo pInfo) {
            if (Value != null && pInfo.GetIndexParameters().Length == 0) {
                return pInfo.GetValue(Value, null);
            }
            return null;
        }

        /// <summary>
        /// Looks up an ancestor of the given type.  This method is used
        /// by rules to find well-known parents such as Business or Technology
        /// Configuration objects
        /// </summary>
        /// <param name="type">The type of ancestor to find</param>
        /// <returns>The ancestor context having the given type.</returns>
        public ValidationContext LookupAncestorContext(Type type) {
            var pCtx = ParentContext;
            while (pCtx != null) {
                if (type.IsAssignableFrom(pCtx.ObjectType)) {
                    return pCtx;
                }
                pCtx = pCtx.ParentContext;
            }
            return null;
        }

        /// <summary>
        /// Returns a list of all of the validation that are defined for this context
        /// object as well as all of the children objects.  This method will recursively
        /// crawl down the object graph and add all rules.
        /// </summary>
        /// <returns>List of all rules detecte including this contexts rules</returns>
        internal List<ValidationRule> LookupRules() {
            var lst = new List<ValidationRule>();
            if (!ObjectSupportsValidation) {
                return lst;
            }

            foreach (var vRule in ObjectTypeValidationRules) {
                var rule = new ValidationRule(this, vRule);
                lst.Add(rule);
            }

            //to get child property rules we need to loop through all child properties
            //and create a child context for those properties.
            var pInfos = PublicProperties;

            if (pInfos.Length == 0) {
                return lst;
            }

            foreach (var pInfo in pInfos) {
                var mCtx = CreatePropertyContext(pInfo);
                var val = mCtx.Value;

                if (mCtx.SkipPropertyValidation) {
                    continue;
                }

                lst.AddRange(mCtx.LookupPropertyRules());

                if (val != null) {
                    if (mCtx.IsArrayOrListType) {
                        var iMax = mCtx.ItemCount;
                        for (var iItem = 0; iItem < iMax; iItem++) {
                            var ctx = mCtx.CreateItemContext(iItem);
                            lst.AddRange(ctx.LookupRules());
                        }
                    } else {
                        lst.AddRange(mCtx.LookupRules());
                    }
                }
            }

            return lst;
        }

        private List<ValidationRule> LookupPropertyRules() {
            var lst = new List<ValidationRule>();

            //don't include the root - because that will retrigger validation on itself
            if (m_parent == null) {
                return lst;
            }

            if (SkipPropertyValidation) {
                return lst;
            }
            //get all rules
            foreach (var vRule in PropertyValidationRules) {
                var rule = new ValidationRule(this, vRule);
                lst.Add(rule);
            }
            return lst;
        }

        private static string GetPropertyPath(ValidationContext ctx) {
            if (ctx == null) {
                return string.Empty;
            }

            var parent = ctx.ParentContext;
            var path = GetPropertyPath(parent);
            if (string.IsNullOrEmpty(path)) {
                return ctx.ObjectTypeName;
            }
            var sb = new StringBuilder(path);
            if (parent.IsArrayOrListType) {
                sb.Append('[');
                sb.Append(ctx.ArrayIndex.ToString());
                sb.Append(']');
                return sb.ToString();
            }
            sb.Append('.');
            sb.Append(ctx.PropertyName);
            return sb.ToString();
        }

        private TypeConverter GetTypeConverter() {
            if (ParentContext == null) {
                return TypeDescriptor.GetConverter(ObjectType);
            }
            if (ParentContext.IsArrayOrListType) {
                return TypeDescriptor.GetConverter(ObjectType);
            }
            var pDescs = TypeDescriptor.GetProperties(ParentContext.ObjectType);
            var pDesc = pDescs == null ? null : pDescs.Find(m_propertyInfo.Name, false);
            if (pDesc == null) {
                return TypeDescriptor.GetConverter(ObjectType);
            }
            return pDesc.Converter;
        }
    }
}
