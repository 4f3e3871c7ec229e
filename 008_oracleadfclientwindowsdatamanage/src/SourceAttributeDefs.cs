/*
 * An AttributeDefs collection that differs from its base only in using the SourceAttributes
 * element name.
 */
namespace oracle.adf.client.windows.datamanager
{
  internal sealed class SourceAttributeDefs : AttributeDefs
  {
    internal SourceAttributeDefs( StreamAsXml parent )
      : base( parent )
    {
    }

    internal override string ElementName
    {
      get
      {
        return StringLiterals.SourceAttributes;
      }
    }
  }
}
