/*
 * Models one node of the object graph under validation. The root wraps the object being checked,
 * and child contexts are created for each public property and for each item of a list or array
 * property. Each context keeps its parent, the PropertyInfo it came from, its value and its
 * element type. Whether a node takes part is decided lazily and cached, from
 * SupportsConfigValidationAttribute on the assembly, then the type, then the property. LookupRules
 * walks the graph depth-first and binds every rule attribute it meets to its context in a
 * ValidationRule. Other members supply names, paths and display text for messages.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Text;
using oracle.adf.client.windows.common_internal.validation.attribute;

namespace oracle.adf.client.windows.common_internal.validation
{
    public sealed class ValidationContext
    {
        // local data
        private bool m_validateProperty = true;
        private ValidationContext m_parent;
        private PropertyInfo m_propertyInfo;
        private string m_propertyName;
        private bool m_assemblySupportsValidation;
        private SupportsConfigValidationAttribute m_objectTypeSupportsValidation;
        private bool m_objectSupportsValidation;
        /// <summary>
        /// Marks m_objectSupportsValidation as resolved; the constructor sets it early when the
        /// assembly opts out.
        /// </summary>
        private bool m_objectSupportsValidationSet;
        private Type m_objectType;
        /// <summary>
        /// True for arrays and List&lt;T&gt;; m_objectType then holds the element type, not the
        /// collection type.
        /// </summary>
        private bool m_isArray;
        private object m_value;
        private SupportsConfigValidationAttribute m_propertySupportsValidation;
        /// <summary>
        /// Set once SkipPropertyValidation has computed m_validateProperty, so the property
        /// attribute is evaluated at most once per context.
        /// </summary>
        private bool m_validatePropertySet;
        /// <summary>
        /// Position within the parent collection; set only by CreateItemContext and 0 otherwise.
        /// </summary>
        private int m_arrayIndex;

        public ValidationContext(Type type)
        {
            // Only arrays and List<T> are unwrapped: typeof(string[]) gives string and
            // typeof(List<Server>) gives Server, while other generic types such as Dictionary<K,V>
            // stay as they are and are not treated as collections.
            if (type.IsArray)
            {
                m_isArray = true;
                type = type.GetElementType();
            }
            else if (type.IsGenericType)
            {
                if (type.FullName.StartsWith("System.Collections.Generic.List`1"))
                {
                    m_isArray = true;
                    type = type.GetGenericArguments()[0];
                }
            }
            m_objectType = type;
            // check if object supports validation or not, if so look for the SupportsConfigValidationAttribute
            SupportsConfigValidationAttribute sv = Attribute.GetCustomAttribute(
                type.Assembly,
                typeof(SupportsConfigValidationAttribute)) as SupportsConfigValidationAttribute;
            m_assemblySupportsValidation = sv == null ? false : sv.SupportsValidation(null);
            // if assembly does not support validation just cut it out here - no sense going further
            if (!m_assemblySupportsValidation)
            {
                // Presetting the flag makes ObjectSupportsValidation return false without ever
                // reading type attributes.
                m_objectSupportsValidation = false;
                m_objectSupportsValidationSet = true;
            }
        }

        /// <summary>
        /// Root context; the value must be non-null because its runtime type is read at once. It
        /// has no parent and no PropertyInfo.
        /// </summary>
        internal ValidationContext(object value) : this(value.GetType())
        {
            m_value = value;
        }

        /// <summary>
        /// Child context for a property or collection item; the type given may be a collection
        /// type, which the chained constructor unwraps.
        /// </summary>
        private ValidationContext(ValidationContext parent, PropertyInfo pInfo, Type type, object value)
            : this(type)
        {
            m_parent = parent;
            m_propertyInfo = pInfo;
            m_value = value;
        }


        public ValidationContext ParentContext
        {
            get { return m_parent; }
        }

        public bool ObjectAssemblySupportsValidation
        {
            get { return m_assemblySupportsValidation; }
        }

        public SupportsConfigValidationAttribute ObjectSupportsConfigValidation
        {
            get
            {
                if (m_objectTypeSupportsValidation == null)
                {
                    if (m_assemblySupportsValidation)
                    {
                        // Attribute.GetCustomAttribute searches base classes too, so a derived
                        // type inherits its base's setting.
                        m_objectTypeSupportsValidation = Attribute.GetCustomAttribute(
                        m_objectType,
                        typeof(SupportsConfigValidationAttribute)) as SupportsConfigValidationAttribute;
                    }
                    // if no specific attribute override for this object type - make sure object does NOT support validation
                    if (m_objectTypeSupportsValidation == null)
                    {
                        m_objectTypeSupportsValidation = new SupportsConfigValidationAttribute(false);    
                    }
                }
                return m_objectTypeSupportsValidation;
            }
        }

        public bool ObjectSupportsValidation
        {
            get
            {
                // NOTE: the object could have SupportsConfigValidationAttribute set in 3 ways
                // (1) The assembly itself can have attribute set at which
                //    case we first honor it.
                // (2) The object could have a particular attribute overriding the
                //    assembly level setting. This is recognized here.
                // (3) Object could have a conditional attribute overriding (1) and (2).
                // So the logic is, first see what assembly has, is not then look for object
                // level value. A missing attribute on the object means it does not
                // support validation.
                if (!m_objectSupportsValidationSet)
                {
                    m_objectSupportsValidationSet = true;
                    // The context passed is this node, so a conditional class attribute such as
                    // the IfEnabled form reads this object's own Enabled property. The answer is
                    // cached, so later changes to the object are not seen by this context.
                    m_objectSupportsValidation = ObjectSupportsConfigValidation.SupportsValidation(this);
                }
                return m_objectSupportsValidation;
            }
        }

        public SupportsConfigValidationAttribute PropertySupportsConfigValidation
        {
            get
            {
                if (m_propertySupportsValidation == null)
                {
                    // First make sure if parent object does not support validation
                    // (and is not conditional) then assume child should not be allowed either.
                    // Don't bother to look for a setting on the child itself.
                    SupportsConfigValidationAttribute parentSuppCfgV = m_parent.ObjectSupportsConfigValidation;
                    if (!parentSuppCfgV.IsConditional && !m_parent.ObjectSupportsValidation)
                    {
                        m_propertySupportsValidation = new SupportsConfigValidationAttribute(false);
                    }
                    else
                    {
                        m_propertySupportsValidation = Attribute.GetCustomAttribute(
                            m_propertyInfo,
                            typeof(SupportsConfigValidationAttribute)) as SupportsConfigValidationAttribute;
                        // if no specific attribute override for this property member,
                        // the property is validated.
                        if (m_propertySupportsValidation == null)
                        {
                            m_propertySupportsValidation = new SupportsConfigValidationAttribute(true);
                        }
                    }
                }
                return m_propertySupportsValidation;
            }
        }

        /**
         * Says whether or not to skip validating this property
         * */
        public bool SkipPropertyValidation
        {
            get
            {
                if (!m_validatePropertySet)
                {
                    m_validatePropertySet = true;
                    // A conditional property attribute receives this child context, so its
                    // condition is evaluated against the property's value, not the owning object.
                    m_validateProperty = PropertySupportsConfigValidation.SupportsValidation(this);
                }
                return !m_validateProperty;
            }
        }
        public bool IsArrayType
        {
            get { return m_isArray; }
        }

        public int ItemCount
        {
            get 
            {
                // Zero when the value is null or not an IList.
                IList valueAsList = Value as IList;
                if (valueAsList != null)
                {
                    return valueAsList.Count;
                }
                return 0;
            }
        }

        public int ArrayIndex
        {
            get { return m_arrayIndex; }
        }

        public Type ObjectType
        {
            get { return m_objectType; }
        }

        public object Value
        {
            get { return m_value; }
        }

        public string DisplayValue
        {
            get
            {
                object val = Value;
                if (val == null)
                {
                    return String.Empty;
                }
                // An empty collection gives an empty string; a non-empty one gives the element
                // type and count, such as Server[3].
                if (IsArrayType)
                {
                    int n = ItemCount;
                    if (n == 0)
                    {
                        return String.Empty;
                    }
                    StringBuilder sb = new StringBuilder(ObjectType.Name);
                    sb.Append('[');
                    sb.Append(n.ToString());
                    sb.Append(']');
                    return sb.ToString();
                }
                string sval = val as string;
                if (sval == null)
                {
                    try
                    {
                        // The converter may come from a TypeConverterAttribute on the property; a
                        // converter that cannot convert throws NotSupportedException, and plain
                        // ToString is used instead.
                        TypeConverter converter = GetTypeConverter();
                        sval = converter.ConvertToString(val);
                    }
                    catch (NotSupportedException)
                    {
                        sval = val.ToString();
                    }
                    // A type that does not override ToString prints its full name, for example
                    // My.Config.Server; this is shortened to Server.
                    if (ObjectType.FullName.Equals(sval))
                    {
                        sval = ObjectType.Name;
                    }
                }
                return sval;
            }
        }

        public ValidationRuleAttribute[] ObjectTypeValidationRules
        {
            get 
            {
                // Type-level rules are ignored when the assembly opts out, even if the type
                // carries rule attributes; rule attributes on base classes are included because
                // inherited attributes are searched.
                if (!m_assemblySupportsValidation)
                {
                    return new ValidationRuleAttribute[]{};
                }
                object[] result = Attribute.GetCustomAttributes(ObjectType, typeof(ValidationRuleAttribute));
                if (result == null)
                {
                    result = new ValidationRuleAttribute[] {};
                }
                return result as ValidationRuleAttribute[];
            }
        }

        public ValidationRuleAttribute[] PropertyValidationRules
        {
            get 
            {
                if (m_parent == null)
                {
                    // in this case it is the parent top-level object 
                    return new ValidationRuleAttribute[] {};
                }
                // For an item context this returns the rules of the collection property the item
                // belongs to.
                object[] result = Attribute.GetCustomAttributes(m_propertyInfo, typeof(ValidationRuleAttribute));
                if (result == null)
                {
                    return new ValidationRuleAttribute[] { };
                }
                return result as ValidationRuleAttribute[];
            }
        }

        public PropertyInfo[] PublicProperties
        {
            get
            {
                // Public instance and static properties of the element type, in whatever order
                // reflection returns them; that order fixes the order in which rules are
                // collected.
                return ObjectType.GetProperties();
            }
        }

        public string PropertyName
        {
            get 
            {
                if (m_propertyInfo == null)
                {
                    return null;
                }

                // Resolved once: a non-empty DisplayNameAttribute value wins, otherwise the CLR
                // property name.
                if (m_propertyName == null)
                {
                    DisplayNameAttribute da = Attribute.GetCustomAttribute(m_propertyInfo, typeof(DisplayNameAttribute)) as DisplayNameAttribute;
                    if (da != null)
                    {
                        string str = da.DisplayName;
                        if (!String.IsNullOrEmpty(str))
                        {
                            m_propertyName = str;
                        }
                    }
                    if (m_propertyName == null)
                    {
                        m_propertyName = m_propertyInfo.Name;
                    }
                }
                return m_propertyName;
            }
        }

        public string ParentObjectName
        {
            get
            {
                if (m_parent != null)
                {
                    // For a collection context this is the element type's name, since ObjectType
                    // has been unwrapped.
                    return m_parent.ObjectType.Name;
                }
                return null;
            }
        }

        internal string FullPath
        {
            get 
            {
                // For example, root Config, property Servers, item 2, property Url gives
                // Config.Servers[2].Url, using display names for properties.
                return GetPropertyPath(this);
            }
        }
        
        public ValidationContext CreatePropertyTypeContext(PropertyInfo pInfo )
        {
            // Carries no value; used when the property is null, so the declared type still tells
            // whether it is a collection and which attributes apply.
            return new ValidationContext(this, pInfo, pInfo.PropertyType, null);
        }

        public ValidationContext CreatePropertyContext(PropertyInfo pInfo)
        {
            object pValue = GetPropertyValue(pInfo);
            if (pValue == null)
            {
                return CreatePropertyTypeContext(pInfo);
            }
            // A non-null value is described by its runtime type, so attributes on a derived type
            // apply.
            return new ValidationContext(this, pInfo, pValue.GetType(), pValue);
        }

        internal ValidationContext CreateItemContext(int iItem)
        {
            IList valueAsList = Value as IList;
            object iValue = valueAsList[iItem];
            // A null item falls back to the element type; the item shares the collection's
            // PropertyInfo and keeps its index for path building.
            ValidationContext ctx = new ValidationContext(this, m_propertyInfo, iValue == null ? ObjectType : iValue.GetType(), iValue);
            ctx.m_arrayIndex = iItem;
            return ctx;
        }

        public PropertyInfo GetPropertyInfo(string name)
        {
            // Returns null when the element type has no public property of that name.
            return ObjectType.GetProperty(name);
        }

        public object GetPropertyValue(PropertyInfo pInfo)
        {
            if (Value != null && pInfo.GetIndexParameters().Length == 0)
            {
                return pInfo.GetValue(Value, null);
            }
            return null;
        }

        public ValidationContext LookupAncestorContext(Type type)
        {
            // The search starts at the parent, not at this context, and returns the nearest match,
            // or null once the root is passed.
            for (ValidationContext parent = ParentContext; parent != null; parent = parent.ParentContext)
            {
                if (type.IsAssignableFrom(parent.ObjectType))
                {
                    return parent;
                }
            }
            return null;
        }

        /**
         * This method lookups rules for this context 
         * up to the leaf level nodes
         * */
        internal List<ValidationRule> LookupRules()
        {
            List<ValidationRule> allRules = new List<ValidationRule>();
            // Nothing is collected below an object whose type opts out, including its properties'
            // rules.
            if (!ObjectSupportsValidation)
            {
                return allRules;
            }
            // FIRST let us fetch all rule attrtibutes for the Type of the object
            ValidationRuleAttribute[] objectRuleAttrs = ObjectTypeValidationRules;
            foreach (ValidationRuleAttribute attr in objectRuleAttrs)
            {
                ValidationRule rule = new ValidationRule(this, attr);
                allRules.Add(rule);
            }
            PropertyInfo[] props = PublicProperties;
            if (props.Length == 0)
            {
                return allRules;
            }
            foreach (PropertyInfo propInfo in props)
            {
                ValidationContext ctx2 = CreatePropertyContext(propInfo);
                object ctx2Value = ctx2.Value;
                // A skipped property drops its own rules and its whole subtree.
                if (ctx2.SkipPropertyValidation)
                {
                    continue;
                }
                // Property rules are added even for a null value so that rules such as NonNull can
                // report it; only the descent below stops at null.
                allRules.AddRange(ctx2.LookupPropertyRules());
                if (ctx2Value == null)
                {
                    continue;
                }
                if (ctx2.IsArrayType)
                {
                    // Each item gets its own context and is walked as an object; rules on the
                    // collection property itself were added once above.
                    int cnt = ctx2.ItemCount, i;
                    for (i = 0; i < cnt; i++)
                    {
                        ValidationContext ctx3 = ctx2.CreateItemContext(i);
                        allRules.AddRange(ctx3.LookupRules());
                    }
                }
                else
                {
                    allRules.AddRange(ctx2.LookupRules());
                }
            }
            return allRules;
        }

        /**
         * This method builds the rules declared on the property
         * this context stands for
         * */
        private List<ValidationRule> LookupPropertyRules()
        {
            List<ValidationRule> allRules = new List<ValidationRule>();
            // The root has no property rules.
            if (m_parent == null || SkipPropertyValidation)
            {
                return allRules;
            }
            ValidationRuleAttribute[] propertyRuleAttrs = PropertyValidationRules;
            foreach (ValidationRuleAttribute attr in propertyRuleAttrs)
            {
                ValidationRule rule = new ValidationRule(this, attr);
                allRules.Add(rule);
            }
            return allRules;
        }

        private static string GetPropertyPath(ValidationContext ctx)
        {
            if (ctx == null)
            {
                return string.Empty;
            }
            ValidationContext parent = ctx.ParentContext;
            // Recursion builds the path from the root down; for the root the parent path is empty,
            // so the type name starts it.
            string parentPath = GetPropertyPath(parent);
            if (string.IsNullOrEmpty(parentPath))
            {
                return ctx.ObjectType.Name;
            }
            StringBuilder sb = new StringBuilder(parentPath);
            // A collection parent means this is an item context, so its index is appended instead
            // of a property name.
            if (parent.IsArrayType)
            {
                sb.Append('[');
                sb.Append(ctx.ArrayIndex.ToString());
                sb.Append(']');
                return sb.ToString();
            }
            sb.Append('.');
            sb.Append(ctx.PropertyName);
            return sb.ToString();
        }

        private TypeConverter GetTypeConverter()
        {
            if (ParentContext == null)
            {
                return TypeDescriptor.GetConverter(ObjectType);
            }
            // Item contexts have no property descriptor of their own, so the type's converter is
            // used.
            if (ParentContext.IsArrayType)
            {
                return TypeDescriptor.GetConverter(ObjectType);
            }
            // PropertyDescriptor only defined for non array types
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(ParentContext.ObjectType);
            // The descriptor is found on the parent's type by CLR name, which lets a
            // TypeConverterAttribute on the property take effect.
            PropertyDescriptor pd = pdc == null ? null: pdc.Find(m_propertyInfo.Name, false);
            if (pd == null)
            {
                return TypeDescriptor.GetConverter(ObjectType);
            }
            return pd.Converter;
        }
    }
}
