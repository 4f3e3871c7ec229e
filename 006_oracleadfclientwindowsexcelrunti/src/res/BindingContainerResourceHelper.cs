/*
 * Resolves resource-bundle strings referenced from a binding container, loading missing bundles
 * from the server on demand. TryGetResourceBundleString first checks the shared
 * RuntimeResourceManager cache. On a miss, it scans the container's control bindings for
 * resource-bundle expressions in attribute custom properties and builds one request for the keys
 * not yet loaded. Returned bundles are merged back into the resource manager, and the lookup is
 * retried. Keys or aliases that cannot be resolved are recorded in MissingItems, so later lookups
 * return false without another scan or server call. In legacy mode, whole bundles are requested
 * one class name at a time instead of specific keys.
 */
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.expression;
using System;
using System.Collections.Generic;
using System.Linq;

namespace oracle.adf.client.windows.excel.runtime.res
{
    /// <summary>
    /// Works with the resource manager's cache and keeps its own record of failed lookups, so both
    /// must outlive individual lookups.
    /// </summary>
    internal sealed class BindingContainerResourceHelper
    {
        /// <summary>
        /// The missing-item record starts empty and lasts as long as this helper, so a negative
        /// result is remembered for its whole lifetime.
        /// </summary>
        internal BindingContainerResourceHelper(RuntimeResourceManager resMgr)
        {
            ResourceManager = resMgr;
            MissingItems = new MissingResourceItems();
        }

        /// <summary>
        /// Returns true with retVal set on success. The steps run in order: metadata check,
        /// known-missing check, alias registration, cached lookup, then a load and a retry.
        /// Example: a first lookup of a key not yet cached triggers a scan and a request; a second
        /// lookup of the same key, if the server lacked it, stops at the known-missing check.
        /// </summary>
        internal bool TryGetResourceBundleString(BindingContainer bindingContainer, string bundleAlias, string key, out string retVal)
        {
            retVal = null;
            // Without metadata or custom property names there is nothing to scan, so the lookup
            // goes straight to the resource manager and leaves the missing-item record untouched.
            if (!bindingContainer.HasMetadata || bindingContainer.CustomAttributePropertyNames == null)
            {
                Logger.CommonLogger.LogVerbose("unexpected: no metadata and/or custom properties for binding container: {0}, resource item: {1}[{2}].", bindingContainer.Id, bundleAlias, key);
                return ResourceManager.TryGetResourceBundleString(bundleAlias, key, out retVal);
            }
            // Short-circuits earlier failures, so the binding scan and server round trip are not
            // repeated for the same alias and key.
            if (MissingItems.IsItemMissing(bundleAlias, key))
            {
                return false;
            }
            // Only aliases registered with the resource manager have a class name to request, so
            // an unregistered alias is recorded as missing and fails at once.
            if (!ResourceManager.RegisteredBundles.ContainsKey(bundleAlias))
            {
                Logger.CommonLogger.LogVerbose("unregistered alias: resource item reference {0}[{1}] in binding container: {2}", bundleAlias, key, bindingContainer.Id);
                MissingItems.SetAliasMissing(bundleAlias);
                return false;
            }
            // Reads the already-loaded bundle directly; a hit here needs no server call.
            if (TryGetResourceBundleStringNoWarn(bundleAlias, key, out retVal))
            {
                return true;
            }
            Logger.CommonLogger.LogVerbose("attempting to load resources for: {0}, triggered by: {1}[{2}]", bindingContainer.Id, bundleAlias, key);
            // False means nothing was requested (no bindings, no resource references, or every key
            // already cached or skipped), so the key is recorded as missing.
            if (!LoadResourceItemsForBindingContainer(bindingContainer))
            {
                Logger.CommonLogger.LogVerbose("resource item: {0}[{1}] not found for binding container: {2}. No items loaded.", bundleAlias, key, bindingContainer.Id);
                MissingItems.SetItemMissing(bundleAlias, key);
                return false;
            }
            // Retried after the merge; if the key is still absent, the server's bundle does not
            // contain it.
            if (ResourceManager.TryGetResourceBundleString(bundleAlias, key, out retVal))
            {
                return true;
            }
            Logger.CommonLogger.LogVerbose("resource item: {0}[{1}] not found for binding container: {2}. Missing item.", bundleAlias, key, bindingContainer.Id);
            MissingItems.SetItemMissing(bundleAlias, key);
            return false;
        }

        /// <summary>
        /// Succeeds only when the alias has a loaded bundle and that bundle holds the key.
        /// </summary>
        private bool TryGetResourceBundleStringNoWarn(string alias, string key, out string retVal)
        {
            Dictionary<string, string> bundle;
            if (ResourceManager.TryGetResourceBundle(alias, out bundle)
            && bundle.TryGetValue(key, out retVal))
            {
                return true;
            }
            // Needed because retVal is unassigned when the bundle lookup fails, and an out
            // parameter must be set before returning.
            retVal = null;
            return false;
        }

        /// <summary>
        /// Runs scan, request building, server call and merge in sequence. Returns true once a
        /// request was sent, even if some bundles come back empty; those aliases are recorded as
        /// missing instead.
        /// </summary>
        private bool LoadResourceItemsForBindingContainer(BindingContainer bindingContainer)
        {
            Dictionary<string, HashSet<string>> bindingResourceRefs = ScanBindingContainer(bindingContainer);
            if (bindingResourceRefs == null)
            {
                return false;
            }
            // Filled by CreateRequest with (class name, alias) pairs, and used afterwards to map
            // each returned bundle back to its alias.
            List<Tuple<string, string>> classNameToAliasList = new List<Tuple<string, string>>();
            ResourceBundlesRequestInfo requestInfo = CreateRequest(bindingResourceRefs, bindingContainer.Id, classNameToAliasList);
            if (requestInfo == null)
            {
                return false;
            }
            // Legacy requests fetch whole bundles per class name, so no per-key check of the
            // result follows.
            if (ResourceManager.UseLegacyBundleRequests)
            {
                MakeLegacyBundleRequests(bindingContainer.BindingContext, classNameToAliasList);
                return true;
            }
            var response = bindingContainer.BindingContext.GetResourceBundles(requestInfo);
            foreach (var kv in classNameToAliasList)
            {
                string className = kv.Item1;
                string alias = kv.Item2;
                var bundle = response.GetBundle(className);
                // This is the same set CreateRequest trimmed in place, so it holds only the keys
                // actually requested for this alias.
                var requestedKeys = bindingResourceRefs[alias];
                if (bundle != null)
                {
                    ResourceManager.MergeBundle(alias, bundle);
                    // Runs after the merge and marks any requested keys the server did not return,
                    // so they are not requested again.
                    CheckRetrievedBundle(alias, requestedKeys, bundle);
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("no bundle returned from server for: {0} ({1})", className, alias);
                    MissingItems.SetAliasMissing(alias);
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a map from alias to the set of keys not yet cached. Returns null when there are
        /// no bindings or no references, which makes the caller give up.
        /// </summary>
        private Dictionary<string, HashSet<string>> ScanBindingContainer(BindingContainer bindingContainer)
        {
            ControlBinding[] bindings = bindingContainer.ControlBindings;
            if (bindings == null)
            {
                Logger.CommonLogger.LogVerbose("unexpected: no control bindings found in: {0}", bindingContainer.Id);
                return null;
            }
            Dictionary<string, HashSet<string>> bindingResourceRefs = new Dictionary<string, HashSet<string>>();
            foreach (var binding in bindings)
            {
                CaptureResourceExpressionsFromBinding(binding, bindingResourceRefs);
            }
            if (bindingResourceRefs.Count == 0)
            {
                Logger.CommonLogger.LogVerbose("unexpected: no resource binding references found in: {0}", bindingContainer.Id);
                return null;
            }
            Logger.CommonLogger.LogVerbose("found: {0} resource binding references found in: {1}", bindingResourceRefs.Count, bindingContainer.Id);
            return bindingResourceRefs;
        }

        /// <summary>
        /// Builds the server request from the scanned references and trims each alias's key set in
        /// place. Example: an alias referencing {k1, k2} whose loaded bundle already has k1
        /// requests only {k2}. Returns null when no bundle ends up being requested.
        /// </summary>
        private ResourceBundlesRequestInfo CreateRequest(Dictionary<string, HashSet<string>> bindingResourceRefs, string bcId, List<Tuple<string, string>> classNameToAliasList)
        {
            ResourceBundlesRequestInfo ret = new ResourceBundlesRequestInfo();
            foreach (var kv in bindingResourceRefs)
            {
                string alias = kv.Key;
                var requestedKeys = kv.Value;
                string className;
                if (ResourceManager.RegisteredBundles.TryGetValue(alias, out className))
                {
                    Dictionary<string, string> bundle;
                    if (ResourceManager.TryGetResourceBundle(alias, out bundle))
                    {
                        HashSet<string> existingKeys = new HashSet<string>(bundle.Keys);
                        // Removes keys already present in the loaded bundle, so only keys the
                        // cache lacks are requested.
                        requestedKeys.ExceptWith(existingKeys);
                    }
                    if (requestedKeys.Count > 0)
                    {
                        // A legacy bundle that is already loaded was fetched whole, so requesting
                        // it again would not supply the missing keys; this alias is skipped and
                        // only logged.
                        if (bundle != null && ResourceManager.UseLegacyBundleRequests)
                        {
                            if (Logger.CommonLogger.IsVerbose)
                            {
                                string[] keys = new string[requestedKeys.Count];
                                requestedKeys.CopyTo(keys);
                                Logger.CommonLogger.LogVerbose("Unexpected: referenced key(s): {0} not found in retrieved (legacy) bundle, skipping bundle: {1} {2}",
                                    string.Join(",", keys), alias, className);
                            }
                        }
                        else
                        {
                            ret.AddBundle(className, requestedKeys);
                            classNameToAliasList.Add(new Tuple<string, string>(className, alias));
                        }
                    }
                    else
                    {
                        Logger.CommonLogger.LogVerbose("skipping resource bundle: {0} in {1}, no keys to request", alias, bcId);
                    }
                }
                else
                {
                    // Unlike the skipped cases above, an unregistered alias is recorded as
                    // missing.
                    Logger.CommonLogger.LogVerbose("found reference to resource bundle: {0} in {1}, but bundle is not registered.", alias, bcId);
                    MissingItems.SetAliasMissing(alias);
                }
            }
            // Nothing was added to the request, so the caller treats the load as failed.
            if (classNameToAliasList.Count == 0)
            {
                Logger.CommonLogger.LogVerbose("no bundles to request for: {0}", bcId);
                return null;
            }
            return ret;
        }

        /// <summary>
        /// Dispatches on binding type to find attribute definitions. Action and range bindings
        /// contribute nothing, and any other binding type throws NotSupportedException, which
        /// propagates out of the public lookup.
        /// </summary>
        private void CaptureResourceExpressionsFromBinding(ControlBinding binding, Dictionary<string, HashSet<string>> bindingResourceRefs)
        {
            if (binding is CtrlAttrsBinding)
            {
                CaptureResourceExpressionsFromAttrDef(((CtrlAttrsBinding)binding).AttributeDef, bindingResourceRefs);
            }
            else if (binding is CtrlListBinding)
            {
                CaptureResourceExpressionsFromAttrDef(((CtrlListBinding)binding).AttributeDef, bindingResourceRefs);
            }
            else if (binding is CtrlHierBinding)
            {
                CaptureResourceExpressionsFromTreeDef((CtrlHierBinding)binding, bindingResourceRefs);
            }
            else if (binding is CtrlActionBinding)
            {
                // Don't expect actions to define any properties or attributedef
            }
            else if (binding is CtrlRangeBinding)
            {
                // deprecated, likely interface binding
                Logger.CommonLogger.LogVerbose("skipping deprecated Range binding: {0}.{1}", binding.BindingContainer.Id, binding.Id);
            }
            else
            {
                throw new NotSupportedException(StringHelper.SafeFormat("unsupported binding encountered: {0} - {1}", binding.GetType().Name, binding));
            }
        }

        /// <summary>
        /// Visits every node id and every attribute id matched with an empty filter, collecting
        /// from each non-null attribute definition.
        /// </summary>
        private void CaptureResourceExpressionsFromTreeDef(CtrlHierBinding tree, Dictionary<string, HashSet<string>> bindingResourceRefs)
        {
            // CtrlHierBinding doesn't expose the child attribute, thus this loop. :(
            foreach (string nodeId in tree.TreeNodeIds)
            {
                foreach (string attrId in tree.FindMatchingAttributeIDs(nodeId, string.Empty))
                {
                    AttributeDef attrDef = tree.GetAttributeDef(nodeId, attrId);
                    if (attrDef != null)
                    {
                        CaptureResourceExpressionsFromAttrDef(attrDef, bindingResourceRefs);
                    }
                }
            }
        }

        /// <summary>
        /// Parses each custom property as a string expression and skips literal ones. For each
        /// resource-bundle part, Particles[0] is the alias and Particles[1] the key. Blank aliases
        /// or keys and keys already cached are skipped, and the HashSet removes duplicate
        /// references to the same key.
        /// </summary>
        private void CaptureResourceExpressionsFromAttrDef(AttributeDef attrDef, Dictionary<string, HashSet<string>> bindingResourceRefs)
        {
            IEnumerable<string> props = attrDef.CustomProperties;
            if (props == null)
            {
                return;
            }
            foreach (var prop in props)
            {
                ExpressionParser parser = new ExpressionParser(new StringExpression(prop));
                if (parser.IsLiteralExpression)
                {
                    continue;
                }
                foreach (var part in parser.ExpressionParts)
                {
                    if (part.Type == ExpressionPart.PartType.ResourceBundle)
                    {
                        var alias = part.Particles[0];
                        var key = part.Particles[1];
                        if (string.IsNullOrWhiteSpace(alias) || string.IsNullOrWhiteSpace(key))
                        {
                            continue;
                        }
                        string existing;
                        if (TryGetResourceBundleStringNoWarn(alias, key, out existing))
                        {
                            continue;
                        }
                        HashSet<string> bundleKeys;
                        if (bindingResourceRefs.TryGetValue(alias, out bundleKeys))
                        {
                            bundleKeys.Add(key);
                        }
                        else
                        {
                            bindingResourceRefs.Add(alias, new HashSet<string>() { key });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mutates keysRequested so that it keeps only the keys absent from the returned bundle,
        /// then records those keys as missing.
        /// </summary>
        private void CheckRetrievedBundle(string alias, HashSet<string> keysRequested, Dictionary<string, string> bundle)
        {
            keysRequested.ExceptWith(bundle.Keys);
            int missingKeysCount = keysRequested.Count;
            if (missingKeysCount > 0)
            {
                Logger.CommonLogger.LogVerbose("marking: {0} keys as not found in bundle: {1}", missingKeysCount, alias);
                MissingItems.SetItemsMissing(alias, keysRequested);
            }
        }

        /// <summary>
        /// Sends one request per distinct class name with a null key set. When several aliases
        /// share a class name, only the first alias listed receives the merged bundle here.
        /// </summary>
        private void MakeLegacyBundleRequests(ADFBindingContext bindingContext, List<Tuple<string, string>> classNameToAliasList)
        {
            HashSet<string> processedClassNames = new HashSet<string>();
            foreach (var kv in classNameToAliasList)
            {
                string className = kv.Item1;
                string alias = kv.Item2;
                if (processedClassNames.Contains(className))
                {
                    // skip duplicate Class entries
                    Logger.CommonLogger.LogVerbose("Skipping duplicate classname in legacy mode: {0}", className);
                    continue;
                }
                processedClassNames.Add(className);
                ResourceBundlesRequestInfo legacyReqInfo = new ResourceBundlesRequestInfo();
                legacyReqInfo.AddBundle(className, null);
                Logger.CommonLogger.LogVerbose("Making legacy request for resource bundle (BC): {0}: {1}", alias, className);
                var bundle = bindingContext.GetResourceBundles(legacyReqInfo).GetBundle(className);
                if (bundle != null)
                {
                    ResourceManager.MergeBundle(alias, bundle);
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("no bundle returned from server for: {0} ({1})", className, alias);
                    MissingItems.SetAliasMissing(alias);
                }
            }
        }

        private RuntimeResourceManager ResourceManager { get; set; }
        /// <summary>
        /// Records aliases and keys known to be unavailable, and is consulted before any scan or
        /// request.
        /// </summary>
        private MissingResourceItems MissingItems { get; set; }
    }
}
