/*
 * Property grid attributes whose category and description text come from resource tables rather
 * than from the literal given in the attribute. The category is looked up on demand through
 * CategoryAttribute's GetLocalizedString hook. The description is resolved once in the
 * constructor, with a visible placeholder when the key is missing.
 */
using System;
using System.ComponentModel;
using resCategory = oracle.adf.client.windows.excel.common.res.PropertyCategoryResources;
using resDesc = oracle.adf.client.windows.excel.common.res.PropertyDescriptionResources;

namespace oracle.adf.client.windows.excel.common.compdef
{
  /// <summary>
  /// This class provides support to localized properties categories.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
  internal sealed class LocalizedCategoryAttribute : CategoryAttribute
  {
    public LocalizedCategoryAttribute()
      : base()
    {
    }

    public LocalizedCategoryAttribute(string name)
      : base(name)
    {
    }

    protected override string GetLocalizedString(String value)
    {
      if (value == null)
        throw new ArgumentNullException("value");
      
      // The category name is the resource key; a missing key returns null, and CategoryAttribute
      // then keeps the name unchanged.
      return resCategory.ResourceManager.GetString(value);
    }
  }
  /// <summary>
  /// This class provides support to localized properties descriptions.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
  internal sealed class LocalizedDescriptionAttribute : DescriptionAttribute
  {
    private string m_localizedDescription;

    public LocalizedDescriptionAttribute()
      : base()
    {
    }

    public LocalizedDescriptionAttribute(string descriptionKey)
      : base(descriptionKey)
    {
      if (String.IsNullOrEmpty(descriptionKey))
        throw new ArgumentException("descriptionKey");
      
      // Key Common.Annotation is looked up as Common_Annotation. When it is absent, the
      // description reads ***Description Missing for Common.Annotation***, which makes the gap
      // visible in the grid.
      m_localizedDescription = resDesc.ResourceManager.GetString(NormalizeKey(descriptionKey));
      if (m_localizedDescription == null)
        m_localizedDescription = String.Format("***Description Missing for {0}***", descriptionKey);
    }

    public override string Description
    {
      get
      {
        // Only the parameterless constructor leaves this null, so the base description is used in
        // that case.
        if (m_localizedDescription == null)
          return base.Description;

        return m_localizedDescription;
      }
    }

    /// <summary>
    /// The XML reader used for .resx files does not allow '.' in key names,
    /// so we replace '.' with '_'.
    /// </summary>
    private static string NormalizeKey(string key)
    {
      if (String.IsNullOrEmpty(key))
        return key;

      return key.Replace('.', '_');
    }
  }
}
