/*
 * One change queued for the next request: what kind of change, which top-level control binding
 * holds it and which node changed. The node is named by the path of ids from the control binding
 * down to it, skipping nodes without an id (rows), so an attribute and the change indicator set for
 * it name the same node. The change key joins that node id and the change kind; a later change
 * with the same key replaces the earlier one.
 */
using System;
using System.Text;

namespace oracle.adf.client.windows.datamanager
{
  internal sealed class ControlBindingChange
  {
    internal ControlBindingChange(ControlBinding.PendingModelChange changeType,
                                  ControlBinding changedControl, StreamAsXml changedNode)
    {
      if (changedControl == null) throw new ArgumentNullException("changedControl");
      if (changedNode == null) throw new ArgumentNullException("changedNode");
      ChangeType = changeType;
      Control = changedControl;
      Node = changedNode;
      ControlBindingId = changedControl.Id;
      NodeId = GetNodeId(changedNode);
      ChangeKey = GetChangeKey(NodeId, changeType);
    }

    internal ControlBinding.PendingModelChange ChangeType { get; private set; }

    internal ControlBinding Control { get; private set; }

    internal StreamAsXml Node { get; private set; }

    internal string ControlBindingId { get; private set; }

    internal string NodeId { get; private set; }

    internal string ChangeKey { get; private set; }

    internal static string GetChangeKey(string nodeId, ControlBinding.PendingModelChange changeType)
    {
      return nodeId + "#" + changeType.ToString();
    }

    private static string GetNodeId(StreamAsXml node)
    {
      StringBuilder sb = new StringBuilder();
      for (; node != null && !(node is BindingContainer); node = node.Parent)
      {
        if (String.IsNullOrEmpty(node.IdAttribute))
          continue;
        if (sb.Length > 0)
          sb.Insert(0, '/');
        sb.Insert(0, node.IdAttribute);
      }
      return sb.ToString();
    }
  }
}
