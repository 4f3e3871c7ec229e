/*
 * Keeps per-alias maps of resource keys to texts for the workbook, plus a separate map of
 * overrides for framework texts. InitializeResourceBundles must run first. LoadAllBundles takes
 * each registered bundle from the workbook cache when it is there. Otherwise it collects the keys
 * the workbook references and asks the server for them, in one batch or one call per bundle. Every
 * bundle it receives is written back to the cache. The reserved "_ADFDIres" bundle is then moved
 * out of the main map into the override map, which GetOverride reads before it falls back to
 * compiled defaults. MergeBundle adds later data to the maps and the cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.compdef;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using static oracle.adf.client.windows.common.logging.Logger;

namespace oracle.adf.client.windows.excel.runtime.res
{
  /// <summary>
  /// RuntimeResourceManager handles processing of resources for Exceldi runtime. This includes logic
  /// to support data-driven XMLBeans based ResourceBundles and related functional support like
  /// checking the ADF Server for listed ResourceBundle items, and caching those values on first access.
  /// </summary>
  internal sealed class RuntimeResourceManager
  {
    /// <summary>
    /// Constructs and initializes this instance with the specified controller.
    /// </summary>
    /// <param name="controller">ExcelController instance</param>
    /// <exception cref="ArgumentNullException">If controller parameter is null</exception>
    internal RuntimeResourceManager(ExcelController controller)
    {
      // Every other member dereferences m_controller, so a null controller is rejected here rather
      // than failing on some later call.
      if (controller == null)
      {
        throw new ArgumentNullException("controller");
      }

      m_controller = controller;
      // The helper receives this manager, and the binding-container overload of
      // TryGetResourceBundleString hands its whole lookup to it.
      BcResourceHelper = new BindingContainerResourceHelper(this);
    }

    /// <summary>
    /// Attempts to lookup the specified key in the specified bundle. If the lookup is successful,
    /// TRUE is returned and retVal is populated with the result. If retVal is not found in the resource
    /// bundle, if the bundle is not found, or if the key is not specified, false is returned. The retVal
    /// value will contain a reason for the failure. Note that the bundle may be out of sync with the required
    /// resource (report an error if the bundle exists and the key is not found?). Note that in some cases
    /// a key will not be found in the (local cached) version of the resource bundle because the retrieved
    /// version is older than the value in the server. In this case, callers may use this case to force a
    /// cache firth of the resource bundle.
    /// </summary>
    /// <param name="bundleAlias">Alias of the resource bundle which may contain the specified key</param>
    /// <param name="key">Key to lookup in the specified resource bundle</param>
    /// <param name="retVal">Receives the resource bundle item if the bundle with the specified alias is found
    /// and it contains the specified key</param>
    /// <returns>True if the bundle is found and it contains the specified key, False if not and contains the
    /// reason in the retVal parameter</returns>
    internal bool TryGetResourceBundleString(string bundleAlias, string key, out string retVal)
    {
      // Only the reserved-bundle branch puts a reason text into retVal. Every other failure leaves
      // it null, including the miss at the final TryGetValue, which resets the out value to null.
      retVal = null;

      if (bundleAlias == null)
      {
        CommonLogger.LogVerbose("Ignoring request for bundle with alias: null");
        return false;
      }

      if (key == null)
      {
        CommonLogger.LogVerbose("Ignoring request for bundle key: null");
        return false;
      }

      // The reserved alias is matched ignoring case and is always served from the compiled
      // RTExpressionResources in the preferred culture, never from m_resourceBundles.
      // GetKeysToRequestForBundle compares the same alias case-sensitively.
      if (bundleAlias.Equals("_ADFDIres", StringComparison.OrdinalIgnoreCase))
      {
        //return any resource item used by the Runtime
        retVal = RTExpressionResources.ResourceManager.GetString(key, CultureUtil.Preferred);

        if (retVal != null)
        {
          return true;
        }

        string msg = RTErrors.ResourceNotFound.GetMessage("_ADFDIres", key);
        CommonLogger.LogWarning(msg);
        // For key "Foo" the caller gets false with retVal "resource not found for Foo".
        retVal = "resource not found for " + key;
        return false;
      }

      Dictionary<string, string> bundle;
      // This also fails while m_resourceBundles is null, that is, before any bundle has been
      // loaded or merged, or when no bundles are registered at all.
      if (!TryGetResourceBundle(bundleAlias, out bundle))
      {
        string msg = RTErrors.ResourceBundleNotFound.GetMessage(bundleAlias);
        CommonLogger.LogWarning(msg);
        return false;
      }

      // Handles a map entry that holds a null bundle as well as a key missing from a real bundle;
      // both cases log the same warning.
      if (bundle == null || !bundle.TryGetValue(key, out retVal))
      {
        string msg = RTErrors.ResourceNotFound.GetMessage(bundleAlias, key);
        CommonLogger.LogWarning(msg);
        return false;
      }

      // A key that is present but mapped to null still yields false, with retVal null.
      return retVal != null;
    }

    /// <summary>
    /// Attempts to lookup the specified key in the specified binding container and resource bundle. 
    /// If the lookup is successful,
    /// TRUE is returned and retVal is populated with the result. If retVal is not found in the resource
    /// bundle, if the bundle is not found, or if the key is not specified, false is returned. The retVal
    /// value will contain a reason for the failure. Note that the bundle may be out of sync with the required
    /// resource (report an error if the bundle exists and the key is not found?). Note that in some cases
    /// a key will not be found in the (local cached) version of the resource bundle because the retrieved
    /// version is older than the value in the server. In this case, callers may use this case to force a
    /// cache firth of the resource bundle.
    /// </summary>
    /// <param name="bindingContainer">bindingContainer associated with the desired resource</param>
    /// <param name="bundleAlias">Alias of the resource bundle which may contain the specified key</param>
    /// <param name="key">Key to lookup in the specified resource bundle</param>
    /// <param name="retVal">Receives the resource bundle item if the bundle with the specified alias is found
    /// and it contains the specified key</param>
    /// <returns>True if the bundle is found and it contains the specified key, False if not and contains the
    /// reason in the retVal parameter</returns>
    internal bool TryGetResourceBundleString(BindingContainer bindingContainer, string bundleAlias, string key,
                                             out string retVal)
    {
      return BcResourceHelper.TryGetResourceBundleString(bindingContainer, bundleAlias, key, out retVal);
    }

    /// <summary>
    /// TryGetResourceBundle populates the specified bundle variable with the resource bundle defined by
    /// the specified alias. True is returned if the resource bundle is found. If false is returned, the bundle
    /// parameter is ignored and will be set to null.
    /// </summary>
    /// <param name="bundleAlias">Alias of the resource bundle to return</param>
    /// <param name="bundle">Receives the resource bundle</param>
    /// <returns>True if the specified resource bundle is found, False otherwise</returns>
    internal bool TryGetResourceBundle(string bundleAlias, out Dictionary<string, string> bundle)
    {
      bundle = null;
      // The short-circuit keeps a call made before any load from throwing. A null alias reaching
      // Dictionary.TryGetValue would throw ArgumentNullException, which is why the public string
      // overload screens out null first.
      return m_resourceBundles != null && m_resourceBundles.TryGetValue(bundleAlias, out bundle);
    }

    /// <summary>
    /// Gets the map of registered bundles. The map is built by looking at the contributes-resource item
    /// in the component def for the application configuration xml file.
    /// </summary>
    /// <value>The registered bundles.</value>
    internal Dictionary<string, string> RegisteredBundles
    {
      get
      {
        // Built once on first access and cached, so changes to Settings.Resources made afterwards
        // are not reflected.
        if (m_registeredBundlesMap == null)
        {
          m_registeredBundlesMap = new Dictionary<string, string>();
          //Create registered bundles map
          var registeredResources = m_controller.Settings.Resources;
          if (registeredResources == null)
          {
            // The empty map has already been stored in the field, so later calls return it without
            // reading the settings again.
            return m_registeredBundlesMap;
          }
          foreach (var resourceBundle in registeredResources)
          {
            var bundleAlias = resourceBundle.Alias;
            var bundleClassname = resourceBundle.Class;
            if (ShouldSkipBundle(bundleAlias, bundleClassname))
            {
              continue;
            }

            // Dictionary.Add throws ArgumentException if two registered bundles share an alias.
            m_registeredBundlesMap.Add(bundleAlias, bundleClassname);
          }
        }

        return m_registeredBundlesMap;
      }
    }

    /// <summary>
    /// MergeBundle merges the supplied data into an existing or new bundle.  Updates also
    /// persist the bundle data to the regional cache file.
    /// </summary>
    /// <param name="alias">the bundle alias</param>
    /// <param name="bundle">the bundle data</param>
    internal void MergeBundle(string alias, Dictionary<string, string> bundle)
    {
      // The map is created here so a merge works even when initialization found no registered
      // bundles and never built it.
      if (m_resourceBundles == null)
      {
        m_resourceBundles = new Dictionary<string, Dictionary<string, string>>();
      }

      // An empty bundle returns without adding an alias entry or writing the cache. A null bundle
      // throws NullReferenceException on this Count access.
      if (bundle.Count == 0)
      {
        CommonLogger.LogVerbose("ignored request to merge 0 items for bundle: {0}", alias);
        return;
      }

      Dictionary<string, string> existing;
      if (m_resourceBundles.TryGetValue(alias, out existing))
      {
        //merge keys from the supplied bundle into the existing cached bundle.
        CommonLogger.LogVerbose("merging {0} resource items into existing bundle: {1} with {2} items", bundle.Count,
                                alias, existing.Count);
        foreach (var keyValuePair in bundle)
        {
          // The indexer overwrites, so incoming values win. Existing {a:1, b:2} merged with {b:3,
          // c:4} becomes {a:1, b:3, c:4}, and the whole merged bundle of 3 items is then rewritten
          // to the cache.
          existing[keyValuePair.Key] = keyValuePair.Value;
        }
        CommonLogger.LogVerbose("merged, new count: {0}", existing.Count);

        //write the new bundle to cache
        WriteBundleToCache(alias, existing);
        return;
      }

      //add new bundle to resource bundles map and write it to cache
      CommonLogger.LogVerbose("adding new resource bundle to map, alias: {0}, count: {1}", alias, bundle.Count);
      // The caller's dictionary itself is stored, not a copy, so later changes the caller makes to
      // it show up in lookups.
      m_resourceBundles.Add(alias, bundle);
      WriteBundleToCache(alias, bundle);
    }

    /// <summary>
    /// InitializeResourceBundles initializes resource bundles needed for Exceldi runtime support, loading them
    /// from cache if defined in cache and requesting them from the ADF/ADFDI Server if needed.
    /// </summary>
    internal void InitializeResourceBundles()
    {
      var registeredBundles = m_controller.Settings.Resources;
      // False means no bundle definitions exist. The override bundle is then never set, and
      // GetOverride falls back to the compiled defaults.
      if (!LoadAllBundles(registeredBundles))
      {
        return;
      }

      //initialize support for client override, which uses the Client Framework (reserved) bundle defined in OverrideBundle
      InitializeOverrideBundle();
    }

    /// <summary>
    /// Gets a client framework override by calling GetOverride(key) and passing the specified values
    /// to SafeFormat, which will format the override string if necessary using the specified arguments.
    /// </summary>
    /// <param name="key">the key to load the ResourceBundle item from override, if found</param>
    /// <param name="args">Optional string formatting arguments used if the override value contains
    /// string formatting tokens like {0}, {1}, {2}</param>
    /// <returns>the override value or the default runtime value if no override claz is registered.</returns>
    internal string GetOverride(string key, params object[] args)
    {
      // The single-argument overload chooses between the override value and the default text.
      // SafeFormat then applies args, for example "{0} rows" with 5 gives "5 rows".
      return StringHelper.SafeFormat(GetOverride(key), args);
    }

    /// <summary>
    /// Gets a client framework override by loading the ResourceBundle item at the specified key. If no
    /// override bundle is registered, the default value from RTOverrideResources ResourceBundle is returned.
    /// </summary>
    /// <param name="key">the key to load the ResourceBundle item from override, if found</param>
    /// <returns>the override value or the default runtime value if no override claz is registered.</returns>
    internal string GetOverride(string key)
    {
      // In UT env., OverrideBundle is not initialized up to property process,
      // hence the defensive code below checking if not overriding
      string attr;
      // m_overrideBundle is set only when a non-empty "_ADFDIres" bundle was loaded, so before
      // initialization every key takes the fallback below.
      if (m_overrideBundle != null)
      {
        if (m_overrideBundle.TryGetValue(key, out attr))
        {
          return attr;
        }
      }
      // ResourceManager.GetString returns null for a key that is not in RTOverrideResources, so
      // callers can receive null.
      return RTOverrideResources.ResourceManager.GetString(key, CultureUtil.Preferred);
    }

    //Implements all resource bundle loading for both Legacy and modern resource bundle retrieval, including
    //searching for need keys, looking for override resources, searching for panel-specific resource bundle overrides
    private bool LoadAllBundles(ResourceBundle[] bundleDefs)
    {
      //null indicates no custom resource bundles or the contributed-resource were not specified in the component def
      int numBundleDefs = GetBundlesCount(bundleDefs);
      // Returning before the map is created leaves m_resourceBundles as it was, and tells
      // InitializeResourceBundles to skip override setup.
      if (numBundleDefs == 0)
      {
        return false;
      }
      // Legacy one-bundle-per-call requests are used when the server does not report the
      // LegacyBundleRequest feature.
      UseLegacyBundleRequests = !m_controller.BindingContext.IsFeatureSupported(ServerFeature.LegacyBundleRequest);

      // A fresh map replaces anything stored by earlier loads or merges, so calling this again
      // starts over from the cache and the server.
      m_resourceBundles = new Dictionary<string, Dictionary<string, string>>();
      var resourceBundlesRequestInfo = new ResourceBundlesRequestInfo();
      //bundles that will be requested in a ResourceBundleRequestInfo object for retrieval via a single call
      var bundlesToRequest = new Dictionary<string, string>();

      //build list of all bundle aliases used in the workbook
      var allBundleAliases = new HashSet<string>();

      // Both counters, together with numLoaded, only feed the summary log at the end.
      int numLoadedFromCache = 0; //bundles loaded from cache
      int numRequestedForLoad = 0; //bundles to be requested for retrieval via a single call
      for (int j = 0; j < numBundleDefs; j++)
      {
        var bundleDef = bundleDefs[j];
        var bundleAlias = bundleDef.Alias;
        var bundleClassname = bundleDef.Class;
        if (ShouldSkipBundle(bundleAlias, bundleClassname))
        {
          continue;
        }
        // Every non-empty alias is collected, cached ones included, so DumpUnusedKeys counts all
        // of them as registered.
        allBundleAliases.Add(bundleAlias);

        //see if item is cached
        if (LoadBundleFromCache(bundleAlias))
        {
          // A cache hit is never sent to the server, so cached texts stay in use until the cache
          // entry changes.
          numLoadedFromCache++;
          continue;
        }

        //if we are already trying to load this bundle skip it
        if (bundlesToRequest.ContainsKey(bundleAlias))
        {
          // When two definitions share an alias that is not cached, only the first one's class
          // name is requested.
          continue;
        }

        // The workbook walk happens only once a bundle misses the cache. If every bundle is
        // cached, ResourceReferencesMap stays null, and DumpUnusedKeys logs exactly that case.
        FindAllResourceRefs();

        //not yet loaded, so find keys for this bundle
        var keysToRequest = GetKeysToRequestForBundle(bundleAlias);
        // Null means the workbook references no keys for this alias and the alias is not the
        // reserved one. Such a bundle is neither requested nor counted, and lookups on it return
        // false.
        if (keysToRequest == null)
        {
          //nothing to do
          continue;
        }

        //add a bundle change and a list of keys to request for new bundles
        bundlesToRequest.Add(bundleAlias, bundleClassname);
        // The batch request carries the class name with the keys found in the workbook. The legacy
        // path ignores this object and builds its own per-bundle requests.
        resourceBundlesRequestInfo.AddBundle(bundleClassname, keysToRequest);
        numRequestedForLoad++;
      }

      // The Conditional attribute removes this call from builds without DEBUG defined.
      DumpUnusedKeys(allBundleAliases);

      int numLoaded = 0;
      if (bundlesToRequest.Count > 0)
      {
        if (UseLegacyBundleRequests)
        {
          //one call for each bundle due to issues with the older version of ADF repository bundle retrieval service
          numLoaded = MakeLegacyRequests(bundlesToRequest);
        }
        else
        {
          // A single server call covers every bundle, and each answer is found in the response by
          // class name, not by alias.
          ResourceBundlesResponseInfo response = m_controller.BindingContext.
            GetResourceBundles(resourceBundlesRequestInfo);

          //process entire set in one call
          foreach (var bundlesToRequestKeyValuePair in bundlesToRequest)
          {
            var bundleAlias = bundlesToRequestKeyValuePair.Key;
            var bundleClassname = bundlesToRequestKeyValuePair.Value;
            Dictionary<string, string> responseBundle = response.GetBundle(bundleClassname);

            // Only bundles that actually came back are counted and stored. Missing ones are
            // reported through ReportOrLogMissingBundle.
            if (ProcessRetrievedBundle(bundleAlias, bundleClassname, responseBundle))
            {
              numLoaded++;
            }
          }
        }
      }
      CommonLogger.LogVerbose("summary - from cache: {0}, requested: {1}, received: {2}", numLoadedFromCache,
                              numRequestedForLoad, numLoaded);
      // Returns true even if nothing was loaded, so InitializeOverrideBundle still runs.
      return true;
    }

    //Load the resource bundle from cache, if the item is found, return true
    private bool LoadBundleFromCache(string alias)
    {
      Dictionary<string, string> bundle;
      // A found bundle is added with Dictionary.Add, which throws if the alias is already in the
      // map, for example when two definitions share a cached alias.
      if (m_controller.CacheManager.WorkbookCache.FindResourceBundle(alias, out bundle))
      {
        CommonLogger.LogVerbose("using cached bundle: {0} ({1} values)", alias, bundle.Count);
        m_resourceBundles.Add(alias, bundle);
        return true;
      }
      return false;
    }

    //Logs or reports a missing resource bundle based on the controller mode
    private void ReportOrLogMissingBundle(string resourceBundleClassName)
    {
      var baseEx = new RTErrors.UnableToLoadResourceBundleException(resourceBundleClassName);
      // In runtime mode the failure only goes to the log. Otherwise it is reported through
      // MsgUtils.ReportWarning.
      if (m_controller.IsRuntimeMode)
      {
        CommonLogger.LogWarning(baseEx, resourceBundleClassName);
      }
      else
      {
        MsgUtils.ReportWarning(baseEx);
      }
    }

    //Gets the resource item keys used in the Workbook for resource bundles that were not found in cache
    //or null if we found no items
    private IEnumerable<string> GetKeysToRequestForBundle(string alias)
    {
      HashSet<string> keys;
      // FindAllResourceRefs must run before this, because reading ResourceReferencesMap while it
      // is still null would throw here. LoadAllBundles calls it right before.
      if (ResourceReferencesMap.TryGetValue(alias, out keys))
      {
        int count = keys.Count;
        // An alias that is present with an empty key set is treated like no references and yields
        // null.
        if (count > 0)
        {
          CommonLogger.LogVerbose("found: {0} keys for resource bundle with alias: {1}", count, alias);
          return keys;
        }
        //unexpected case
        CommonLogger.LogVerbose("unexpected, no keys found for alias: {0}", alias);
      }
      else
      {
        // FindAllResourceRefs removes the reserved alias from the references map, so that alias
        // always arrives here. It gets the full override key list instead of the keys the workbook
        // uses.
        if (alias.Equals("_ADFDIres"))
        {
          // request all override keys from the client framework bundle
          return OverrideResourceKeys.AllOverrideKeys;
        }

        CommonLogger.LogVerbose("no resource item references found in workbook for alias: {0}", alias);
      }
      return null;
    }

    //Determines if the specified resource bundle should be skipped and provides logging capability
    private static bool ShouldSkipBundle(string alias, string bundleClass)
    {
      // Null and empty aliases are both skipped. The class name is used only in the log text.
      if (string.IsNullOrEmpty(alias))
      {
        CommonLogger.LogVerbose("skipping bundle with no alias: {0}", bundleClass);
        return true;
      }
      return false;
    }

    //Initializes client framework override bundle (if defined)
    private void InitializeOverrideBundle()
    {
      //check for an override to the client framework bundle
      Dictionary<string, string> overrideBundle;
      // Runs after LoadAllBundles, so this entry may have come from the cache or the server.
      if (m_resourceBundles.TryGetValue("_ADFDIres", out overrideBundle))
      {
        // A null or empty override bundle is ignored and GetOverride keeps using compiled
        // defaults, but the entry is still removed from the main map below.
        if (overrideBundle != null && overrideBundle.Count > 0)
        {
          m_overrideBundle = overrideBundle;
          CommonLogger.LogVerbose("override client framework bundle: {0} ({1} values)",
            "_ADFDIres", m_overrideBundle.Count);
        }
        else
        {
          CommonLogger.LogVerbose("ignored override: null or count=0");
        }
        //always remove the override bundle from the regular list of known bundles
        m_resourceBundles.Remove("_ADFDIres");
      }
    }

    /// <summary>
    /// Walks the populated workbook component definition with a listener that gathers, per alias,
    /// the keys the workbook references. Once ResourceReferencesMap is set, later calls return at
    /// once, so the walk happens at most once.
    /// </summary>
    private void FindAllResourceRefs()
    {
      if (ResourceReferencesMap != null)
      {
        return;
      }
      var workbook = m_controller.CompDefCacheManager.GetPopulatedWorkbookDef();
      var listener = new ResourceBundleCompDefListener();
      var walker = new CompDefTreeWalker(listener);
      walker.WalkCompDef(workbook, null);
      // The listener's map is stored as is, with no copy.
      ResourceReferencesMap = listener.AliasToKeysMap;

      // The reserved bundle should not be checked on the server, but we
      // can have references to keys in the bundle (ie, as string templates)
      if (ResourceReferencesMap.Remove("_ADFDIres"))
      {
        CommonLogger.LogVerbose("found references to keys from Reserved bundle: {0}, ignoring them",
                                "_ADFDIres");
      }
    }

    [Conditional("DEBUG")]
    [ExcludeFromCodeCoverage]
    private void DumpUnusedKeys(HashSet<string> bundleAliases)
    {
      // Output needs both a DEBUG build and verbose logging, so this never affects how bundles are
      // loaded.
      if (!CommonLogger.IsVerbose)
      {
        return;
      }

      if (ResourceReferencesMap == null)
      {
        CommonLogger.LogVerbose("no resource references discovered (all items could be cached already)");
        return;
      }

      foreach (var bundleAliasRefKeysKvp in ResourceReferencesMap)
      {
        string bundleAlias = bundleAliasRefKeysKvp.Key;
        //detect keys for unregistered ResourceBundles and log them
        if (!bundleAliases.Contains(bundleAlias))
        {
          // Reports aliases the workbook references but that no bundle definition registers; their
          // keys have no bundle to resolve from.
          CommonLogger.LogVerbose(
            "found resource items in workbook for unregistered resource bundle, alias: {0}, keys:", bundleAlias);
          foreach (string key in bundleAliasRefKeysKvp.Value)
          {
            CommonLogger.LogVerbose("    {0}", key);
          }
        }      
      }
    }

    //Writes the specified resource bundle to regional cache
    private void WriteBundleToCache(string alias, Dictionary<string, string> bundle)
    {
      //write the bundle items back to the cache file
      CommonLogger.LogVerbose("writing {0} resource bundle items to cache for alias: {1}",
        bundle.Count, alias);
      // Called for every received or merged bundle, so the cache always gets the full current
      // bundle for the alias, not just the new keys.
      m_controller.CacheManager.WorkbookCache.CacheResourceBundle(alias, bundle);
    }

    //Processes a retrieved resource bundle including logging, reporting or caching
    private bool ProcessRetrievedBundle(string alias, string bundleClassname, Dictionary<string, string> responseBundle)
    {
      // The bundle is written to the cache before it is added to the map. A null response is not
      // cached, so the next initialization asks the server again.
      if (responseBundle != null)
      {
        WriteBundleToCache(alias, responseBundle);
        //set the response and add it to the resource bundle map.
        m_resourceBundles.Add(alias, responseBundle);
        return true;
      }
      // A missing bundle gets no map entry, so later lookups on its alias fail with the
      // bundle-not-found warning.
      ReportOrLogMissingBundle(bundleClassname);
      return false;
    }

    //Make a legacy requests, one at a time, for the specified set of bundles (alias to class map)
    private int MakeLegacyRequests(Dictionary<string, string> bundlesToRequest)
    {
      int numLoaded = 0;
      //old ResourceBundleGetService has defects that makes it unable to handle multiple bundles all in one call
      foreach (var bundlesToRequestKeyValuePair in bundlesToRequest)
      {
        var bundleAlias = bundlesToRequestKeyValuePair.Key;
        var bundleClassname = bundlesToRequestKeyValuePair.Value;
        CommonLogger.LogVerbose("Making legacy request for resource bundle: {0}: {1}",
          bundleAlias, bundleClassname);
        var oneBundleRequestInfo = new ResourceBundlesRequestInfo();
        // No key list is passed here, unlike the batch path, which sends the keys found in the
        // workbook.
        oneBundleRequestInfo.AddBundle(bundleClassname, null);
        // One round trip per bundle: three bundles to request means three server calls.
        ResourceBundlesResponseInfo bundleResponse = m_controller.BindingContext.GetResourceBundles(
          oneBundleRequestInfo);
        Dictionary<string, string> responseBundle = bundleResponse.GetBundle(bundleClassname);

        if (ProcessRetrievedBundle(bundleAlias, bundleClassname, responseBundle))
        {
          numLoaded++;
        }
      }
      return numLoaded;
    }

    //Returns the number of bundle defs specified for the workbook
    private static int GetBundlesCount(ResourceBundle[] bundleDefs)
    {
      // A null array counts as zero definitions.
      int numBundleDefs = bundleDefs == null ? 0 : bundleDefs.Length;
      if (numBundleDefs == 0)
      {
        CommonLogger.LogVerbose("No custom resource bundles registered.");
        return 0;
      }

      CommonLogger.LogVerbose("Custom resource bundles registered: {0}", numBundleDefs);
      // Exceeding the limit only logs a warning. With 25 definitions the warning cites 20 and 25,
      // and all 25 are still processed.
      if (numBundleDefs > MaxNumResourceBundles)
      {
        CommonLogger.LogWarning(RTErrors.ResourceBundleCountExceededWarning.
          GetMessage(MaxNumResourceBundles, numBundleDefs));
      }
      return numBundleDefs;
    }

    /// <summary>
    /// A Dictionary containing resource bundle aliases (the String part of the map), mapped to another dictionary,
    /// which maps resource bundle keys to bundle values.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> m_resourceBundles;

    /// <summary>
    /// Null until FindAllResourceRefs runs; after that it maps each referenced alias to its key
    /// set, without the reserved alias.
    /// </summary>
    private Dictionary<string, HashSet<string>> ResourceReferencesMap
    {
        get;
        set;
      }

    private BindingContainerResourceHelper BcResourceHelper
    {
        get;
        set;
      }

    /// <summary>
    /// Set only in LoadAllBundles, after the definition count is known to be non-zero.
    /// </summary>
    internal bool UseLegacyBundleRequests { get; private set; }

    /// <summary>
    /// A Dictionary that maps resource bundle aliases (which are names used to identify resource bundles by Exceldi
    /// Runtime) to class names (which are the names used to lookup resource bundle metadata). This map is indexeable
    /// by alias. Alias to Class mapping is defined in the component def for the config file customization.
    /// </summary>
    private Dictionary<string, string> m_registeredBundlesMap;

    /// <summary>
    /// A simple value to restrict the number of resource bundles generated
    /// </summary>
    private const int MaxNumResourceBundles = 20;

    /// <summary>
    /// The "_ADFDIres" entries taken out of m_resourceBundles, or null if that bundle was absent or
    /// empty.
    /// </summary>
    private Dictionary<string, string> m_overrideBundle;

    /// <summary>
    /// Reached by every load, cache and server call; the constructor makes sure it is never null.
    /// </summary>
    private readonly ExcelController m_controller;
  }
}
