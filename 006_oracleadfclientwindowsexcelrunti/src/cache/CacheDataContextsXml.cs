/*
 * XML-serializable containers for cached data contexts. CacheDataContextsXml holds an array of
 * NameValuePairsXml entries, and each entry carries its own Ids and Values string arrays.
 */
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using System;
using System.Xml.Serialization;

namespace oracle.adf.client.windows.excel.runtime.cache
{
  [Serializable]
  public class CacheDataContextsXml
  {
    #region public members

    /// <summary>
    /// XmlElement on an array writes each entry as its own repeated element, with no wrapping
    /// element around them.
    /// </summary>
    [XmlElement("CacheDataContexts")]
    public NameValuePairsXml[] CacheDataContexts
    {
      get
      {
        return this.m_dataContexts;
      }
      set
      {
        this.m_dataContexts = value;
      }
    }

    #endregion

    #region private members
    private NameValuePairsXml[] m_dataContexts;
    #endregion private members
  }

  [Serializable]
  public class NameValuePairsXml
  {
    #region public members

    /// <summary>
    /// Ids and Values are stored as two separate arrays. Nothing in this class ties their lengths
    /// together.
    /// </summary>
    [XmlElement("Ids")]
    public string[] Ids
    {
      get
      {
        return this.m_ids;
      }
      set
      {
        this.m_ids = value;
      }
    }

    [XmlElement("Values")]
    public string[] Values
    {
      get
      {
        return this.m_values;
      }
      set
      {
        this.m_values = value;
      }
    }

    #endregion

    #region private members
    private string[] m_ids;
    private string[] m_values;
    #endregion private members
  }
}
