/*
 * Single shared lookup of conversion steps, keyed by the schema version a converter reads from.
 * FindConverters starts at a workbook's version and follows each converter's ToVersion until it
 * reaches CURRENT_VERSION, collecting the steps in order. It returns null as soon as a version has
 * no entry. InitializeRegistry creates the map empty.
 */
using System;
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.common.uimetadata.converter
{
   /// <summary>
   /// A registry of method conveters responsible for upgrading workbook
   /// UI metadata.
   /// </summary>
   sealed internal class MetadataConverterRegistry
   {
      /// <summary>
      /// Lock object used only while creating the single instance.
      /// </summary>
      private static readonly object s_instanceLock = new Object();

      /// <summary>
      /// Volatile so that a thread skipping the lock on the outer null check sees a fully
      /// constructed registry, not a partly written one.
      /// </summary>
      private static volatile MetadataConverterRegistry s_instance;

      /// <summary>
      /// Maps a source version string to the converter for that step. Keys are compared by exact,
      /// case-sensitive string equality, so "15" and "015" are different keys.
      /// </summary>
      private Dictionary<String, MetadataConverter> m_converterMap;

      private void InitializeRegistry()
      {
         // Runs once, from the private constructor, so the map exists before Instance hands out
         // the registry.
         m_converterMap = new Dictionary<string, MetadataConverter>();
      }

      /// <summary>
      /// Gets the shared MetadataConverterRegistry.
      /// </summary>
      internal static MetadataConverterRegistry Instance
      {
         get
         {
            // The outer check skips the lock once the instance exists; the inner check stops two
            // threads that both saw null from each building a registry.
            if (s_instance == null)
            {
               lock (s_instanceLock)
               {
                  if (s_instance == null)
                  {
                     s_instance = new MetadataConverterRegistry();
                  }
               }
            }
            return s_instance;
         }
      }

      /// <summary>
      /// Returns a value indicating if the specified schema version is convertible to
      /// the current version.
      /// </summary>
      /// <param name="version">the schema version to test</param>
      /// <returns></returns>
      internal bool IsConvertibleVersion(String version)
      {
         // True only when the version is a key in the map; being convertible in a single step or
         // in several steps both count. A null version throws ArgumentNullException from the
         // dictionary.
         return m_converterMap.ContainsKey(version);
      }

      /// <summary>
      /// A list of one or more metadata converters that will be chained together to
      /// convert the original schema version to the current schema version.  In the
      /// event that a suitable mapping was not found, the result will be null.  In
      /// the event that no conversion is necessary, the result will be an
      /// zero length list.
      /// </summary>
      /// <param name="version">the schema version to convert</param>
      /// <returns>a list of converters or an empty list</returns>
      internal List<MetadataConverter> FindConverters(String version)
      {
         // A null version throws NullReferenceException here. The value "unknown" is treated as
         // already current, so the loop is skipped and an empty list comes back.
         if (version.Equals("unknown"))
         {
             version = WorkbookMetadataConversionManager.CURRENT_VERSION;
         }
         List<MetadataConverter> retval = new List<MetadataConverter>();

         // The loop ends only on reaching CURRENT_VERSION or a missing key, so the entries must
         // lead to CURRENT_VERSION. For example, with entries "13"→14 and "14"→15,
         // FindConverters("13") returns those two converters in that order, and
         // FindConverters("12") returns null.
         while (!version.Equals(WorkbookMetadataConversionManager.CURRENT_VERSION))
         {
            if (m_converterMap.ContainsKey(version))
            {
               MetadataConverter converter = m_converterMap[version];
               // The next key comes from the converter's ToVersion, not from the key it was stored
               // under.
               version = converter.ToVersion;
               retval.Add(converter);
            }
            else
            {
               /// Return null signifying no converters found
               return null;
            }
         }
         // An empty list means the version was already current or was "unknown".
         return retval;
      }

      /// <summary>
      /// Private so that Instance is the only way to get a registry.
      /// </summary>
      private MetadataConverterRegistry()
      {
         InitializeRegistry();
      }
   }
}
