/*
 * Records resource aliases that are missing entirely and keys that are missing under a given
 * alias. Both collections are created on first write, so a fresh instance reports nothing missing.
 * IsItemMissing checks the whole-alias set first, then that alias's key set.
 */
using System;
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.runtime.res
{
  /// <summary>
  /// Keeps track of which resource aliases and resource items are missing.
  /// </summary>
  internal sealed class MissingResourceItems
  {
    internal MissingResourceItems()
    {

    }

    internal bool IsItemMissing(string alias, string key)
    {
      // A missing alias counts as missing for every key under it, whether or not any keys were
      // recorded for it.
      if (MissingAliases != null && MissingAliases.Contains(alias))
        return true;
      else if (MissingItems == null)
        return false;
      HashSet<string> missingKeys;
      if (MissingItems.TryGetValue(alias, out missingKeys))
        return missingKeys.Contains(key);
      return false;
    }

    internal void SetAliasMissing(string alias)
    {
      if (MissingAliases == null)
        MissingAliases = new HashSet<string>();
      MissingAliases.Add(alias);
    }

    internal void SetItemMissing(string alias, string key)
    {
      SetItemsMissing(alias, new HashSet<string> { key });
    }

    internal void SetItemsMissing(string alias, HashSet<string> keys)
    {
      if (MissingItems == null)
        MissingItems = new Dictionary<string, HashSet<string>>();
      else
      {
        HashSet<string> missingKeys;
        // Keys for an alias already present are merged with a union, so repeated or overlapping
        // keys are stored once.
        if (MissingItems.TryGetValue(alias, out missingKeys))
        {
          missingKeys.UnionWith(keys);
          return;
        }
      }
      // For a new alias the caller's set is stored itself, so later unions for that alias change
      // that same set.
      MissingItems.Add(alias, keys);
    }

    private Dictionary<string, HashSet<string>> MissingItems
    {
      get;
      set;
    }

    private HashSet<string> MissingAliases
    {
      get;
      set;
    }
  }
}
