namespace oracle.adf.client.windows.common.clientregistry
{
    /// <summary>
    /// Constants of the client registry file.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// XML namespace of the registry's elements.
        /// </summary>
        internal const string NamespaceURI = AdfdiConstants.AdfdiXmlNamespace;
    }
}
