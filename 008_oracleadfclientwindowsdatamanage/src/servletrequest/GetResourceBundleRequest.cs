/*
 * Asks the server for one named resource bundle and turns the XML reply into a dictionary from key
 * to string. InternalCallSyncServlet writes a versioned request that names the bundle class. It
 * then walks the response with two flags that allow Item elements only directly inside a single
 * ResourceBundle, and any other element throws. Each item's id and text go to retrieveResValue,
 * which counts their bytes in the writer's encoding against a running total passed by reference.
 * Once that total would pass MaxBytesPerResourceBundle, the item and every later one are left out
 * and one warning is logged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager.res;

namespace oracle.adf.client.windows.datamanager.servletrequest
{
  /// <summary>
  /// Class used to send a GetResourceBundleRequest to the server.
  /// </summary>
  internal sealed class GetResourceBundleRequest : SyncServletRequest
  {
    public const string RequestVersionCurrent = "3";

    /// <summary>
    /// Constructor for a GetResourceBundle sync request.
    /// </summary>
    /// <param name="request">Underlying sync request.</param>
    /// <param name="resourceBundleClass">The Resource Bundle class to get.</param>
    public GetResourceBundleRequest(SyncRequest request, String resourceBundleClass)
      : base(request)
    {
      m_resourceBundleClass = resourceBundleClass;
    }

    /// <summary>
    /// Call the servlet to transmit the GetResourceBundleRequest.
    /// </summary>
    /// <returns>Result of operation. Dictionary of strings obtained from
    /// the Resource Bundle on the server.</returns>
    internal override Object InternalCallSyncServlet()
    {
      XmlWriter writer = SyncRequest.BeginRequest(false, true);
      writer.WriteStartElement("GetResourceBundleRequest");
      writer.WriteAttributeString("version", RequestVersion);
      writer.WriteStartElement("ResourceBundle");
      writer.WriteAttributeString("className", m_resourceBundleClass);
      writer.WriteEndElement(); // </ResourceBundle>
      writer.WriteEndElement(); // </GetResourceBundleRequest>

      // The encoder uses the request writer's encoding, so the size cap is measured in those
      // bytes.
      Encoder encoder = writer.Settings.Encoding.GetEncoder();
      
      XmlReader reader = SyncRequest.BeginResponse();
      Dictionary<String, String> stringResources = new Dictionary<String, String>();
      bool inBundle = false;
      bool inItem = false;
      String key = null;
      String elemName;
      bool sizeExceeded = false;
      
      //This is used to track the number of bytes we've read for the ResourceBundle response
      int currBytes = 0;
      // Running total of accepted key and value bytes across all items; only retrieveResValue
      // changes it, through ref.
      long bundleByteCount = 0;

      // Begin parsing the response and add all Resource Bundle strings to the String
      // Resource Dictionary. (Currently assumes that the resource bundle will be sent
      // as character data. May use base64 encoding for future enhancements.)
      while (reader.Read())
      {
        //Reset current bytes
        currBytes = 0;
        
        elemName = reader.LocalName;
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (elemName.Equals("GetResourceBundleResponse"))
          {
            String version = reader.GetAttribute("version");
            VerifyResponseVersion(version);
          }
          else if (elemName.Equals("ResourceBundle"))
          {
            // A second ResourceBundle start before the first one ends is rejected. An empty
            // ResourceBundle element produces no end node, so inBundle is never set for it.
            if (inBundle)
            {
              throw new DataManagerErrors.InvalidGetresourcebundleResponseException();
            }
            if (!reader.IsEmptyElement)
            {
              inBundle = true;
            }
          }
          else if (elemName.Equals("Item"))
          {
            if (!inBundle)
            {
              throw new DataManagerErrors.InvalidGetresourcebundleResponseException();
            }
            if (inItem)
            {
              throw new DataManagerErrors.InvalidGetresourcebundleResponseException();
            }

            // The id stays in key until the next Item, so the text node and the end element that
            // follow both use it.
            key = XmlUtils.GetRequiredAttribute(reader, "id");

            // An empty Item element has no text or end node, so it never sets inItem and adds no
            // entry.
            if (!reader.IsEmptyElement)
            {
              inItem = true;
            }
          }
          else
          {
            throw new DataManagerErrors.InvalidGetresourcebundleResponseException();
          }
        }
        else if (reader.NodeType == XmlNodeType.EndElement)
        {
          if (!elemName.Equals("GetResourceBundleResponse"))
          {
            if (elemName.Equals("ResourceBundle"))
            {
              inBundle = false;
            }
            else if (elemName.Equals("Item"))
            {
              // Reached when no text node added this key, such as for an Item with no content or
              // one refused by the cap; a refused key stays out because sizeExceeded is already
              // true.
              if (!stringResources.ContainsKey(key))
              {
                //We have a new key
                retrieveResValue(reader, stringResources, key, encoder, currBytes, ref bundleByteCount, ref sizeExceeded);
              }
              inItem = false;
            }
          }
        }
        else if (reader.NodeType == XmlNodeType.Text)
        {
          if (inItem)
          {
            // A repeated id with text replaces the earlier value in the dictionary, and its bytes
            // are added to the total a second time.
            retrieveResValue(reader, stringResources, key, encoder, currBytes, ref bundleByteCount, ref sizeExceeded);
          }
        }
      }

      return stringResources;
    }

    /// <summary>
    /// Reads the value of an upload translatable item, then debits current bytes to if the item 
    /// and adds it to the resource dictionary.
    /// </summary>
    /// <param name="reader">XmlReader to read data with.</param>
    /// <param name="resDictionary">The request resource dictionary to add the strings to.</param>
    /// <param name="key"> The key of the resource to add to the resource dictionary.</param>
    /// <param name="encoder">Used to analyzing the response values to determine length.</param>
    /// <param name="currBytes">The current number of bytes of data being analyzed of the response.</param>
    private void retrieveResValue(XmlReader reader, Dictionary<String, String> resDictionary, String key, Encoder encoder, int currBytes, ref long bundleByteCount, ref bool sizeExceeded)
    {
      // currBytes arrives as a copy holding zero, so the count below covers only this key and
      // value.
      string value = XmlUtils.GetXmlValue(reader);

      //Figure out how many bytes the resource key & value will equate to
      currBytes += encoder.GetByteCount(key.ToCharArray(), 0, key.Length, false);
      currBytes += encoder.GetByteCount(value.ToCharArray(), 0, value.Length, false);

      // Example: with 1048570 bytes already taken, key "ab" and value "xyz" in a
      // one-byte-per-character encoding add 5 and fit at 1048575; a following 10-byte item would
      // pass 1048576 and is refused.
      if (bundleByteCount + currBytes > MaxBytesPerResourceBundle)
      {
        //We do not write to the resource dictionary if we are out of bytes.
        if (!sizeExceeded)
        {
          // The warning is logged only for the first refused item, because sizeExceeded is set
          // right after and never reset.
          string msg = DataManagerErrors.WarningResourceBundleSizeExceeded.GetMessage(MaxBytesPerResourceBundle, m_resourceBundleClass);

          Logger.CommonLogger.LogWarning(msg);
        }

        sizeExceeded = true;
        Logger.CommonLogger.LogVerbose("Not loading Resource Bundle Key: " + key);
      }

      // Once set, sizeExceeded stays true for the rest of the response, so later items are dropped
      // even when they are small enough to fit.
      if (!sizeExceeded)
      {
        bundleByteCount += currBytes;
        resDictionary[key] = value;
      }
    }

    protected override String RequestVersion
    {
      get
      {
        return GetResourceBundleRequest.RequestVersionCurrent;
      }
    }

    protected override String ResponseVersion
    {
      get
      {
        return "3";
      }
    }

    private string m_resourceBundleClass;
    /// <summary>
    /// Cap on the key plus value bytes of one bundle, 1048576 bytes (1 MiB).
    /// </summary>
    private const long MaxBytesPerResourceBundle = 1048576L;
  }
}
