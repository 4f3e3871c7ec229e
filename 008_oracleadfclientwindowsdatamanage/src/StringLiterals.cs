/*
 * Element names, attribute names and values of the servlet XML that the request and model classes
 * write and read. Each constant is named after its own text, so a reader sees the XML it stands for.
 */
namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// XML literals named after their text.
  /// </summary>
  internal static class StringLiterals
  {
    // element names
    internal const string Action = "Action";
    internal const string BindingContainer = "BindingContainer";
    internal const string DCFrameRequest = "DCFrameRequest";
    internal const string DCFrameResponse = "DCFrameResponse";
    internal const string DIServletResponse = "DIServletResponse";
    internal const string Parameter = "Parameter";
    internal const string SourceAttributes = "SourceAttributes";
    internal const string Table = "Table";
    internal const string Tree = "Tree";
    internal const string TreeNode = "TreeNode";

    // attribute names
    internal const string expr = "expr";
    internal const string id = "id";
    internal const string status = "status";
    internal const string version = "version";

    // attribute values
    internal const string dcframe_not_found = "dcframe_not_found";
    internal const string error = "error";
    internal const string metadata = "metadata";
    internal const string success = "success";
  }
}
