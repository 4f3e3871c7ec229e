/*
 * Records pending model changes for one binding container in the order they are made. The changes
 * are kept in a doubly linked chain, indexed by a dictionary from change key to node. Appending a
 * change removes any earlier change with the same key, so the newest value moves to the end of the
 * chain. A change indicator is placed directly before the attribute change for the same node.
 * WriteChanges walks the chain and passes each run of consecutive changes for one control binding
 * to that binding's WriteChanges.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.datamanager
{
    /**
     * Class to capture changes to the model
     */
    internal sealed class BindingContainerModelChanges
    {
        private BindingContainer m_bc;                  //binding container whose changes are being captured
        private ChangeNode m_firstChange;               //first change captured (set to null when ClearPendingChanges is called)
        private ChangeNode m_lastChange;                //last change captured (set to null when ClearPendingChanges is called)
        private Dictionary<string, object> m_mapControlsChanged
                            = new Dictionary<string, object>(); //map of control binding ids whose changes are being captured
        /// <summary>
        /// Maps each change key to its node in the chain. Each key has at most one node.
        /// </summary>
        private Dictionary<string,ChangeNode>
                        m_mapChanges = new Dictionary<string,ChangeNode>();

        /**
         * Constructor
         */
        internal BindingContainerModelChanges(BindingContainer bc)
        {
            m_bc = bc;
        }

        /**
         * Gets whether there are changes pending or not
         */
        public bool HasChanges
        {
            get
            {
                return (m_firstChange != null);
            }
        }

        /**
         * Adds the given control binding change to our list of changes
         */
        public void AppendControlBindingChange(ControlBinding.PendingModelChange change,
                                ControlBinding changedControl, StreamAsXml changedNode)
        {
            // Any earlier node with the same ChangeKey is unlinked before the new one is linked
            // in. Only the latest change per key is kept, and it takes a new position in the
            // chain.
            ControlBindingChange cbChange = new ControlBindingChange(change,changedControl,changedNode);
            string changeKey = cbChange.ChangeKey;

            //remove any earlier overwritten changes
            RemoveChange(changeKey);

            //and append this last change to the list
            AddChange(changeKey,cbChange);

        }

        /// <summary>
        /// Links a new node into the chain and registers it under changeKey. RemoveChange must run
        /// first, or a replaced node would stay in the chain.
        /// </summary>
        private void AddChange(string changeKey,ControlBindingChange cbChange)
        {
            // Used only as a set of ids, with null values. RemoveChange never removes an id, so
            // IsControlBindingChanged stays true until ClearPendingChanges.
            if (!m_mapControlsChanged.ContainsKey(cbChange.ControlBindingId))
                m_mapControlsChanged[cbChange.ControlBindingId] = null;

            ChangeNode change = new ChangeNode(cbChange);
            m_mapChanges[changeKey] = change;

            //add the first in the chain
            if (m_firstChange == null)
            {
                // With an empty chain, the new node is both head and tail, whatever its type.
                m_firstChange = change;
                m_lastChange = change;
            }
            else if (cbChange.ChangeType == ControlBinding.PendingModelChange.SetChangeIndicator)
            {
                //see if the attribute has changed and insert the ChangeIndicator before it
                string attrChangeKey = ControlBindingChange.GetChangeKey(cbChange.NodeId,
                                       ControlBinding.PendingModelChange.SetAttribute);
                // An indicator for a node that already has a SetAttribute change goes directly in
                // front of that change, so it is written first.
                if (m_mapChanges.ContainsKey(attrChangeKey))
                {
                    //isert the change indicator before the attribute change
                    ChangeNode attrChange = m_mapChanges[attrChangeKey];
                    // If the attribute change is the head, the indicator becomes the new head,
                    // with no previous node.
                    if (m_firstChange == attrChange)
                        m_firstChange = change;
                    else
                    {
                        // Otherwise the indicator takes the attribute change's previous node and
                        // is linked after it.
                        change.PrevNode = attrChange.PrevNode;
                    change.PrevNode.NextNode = change;
                    }
                    // The tail is untouched, because the attribute change still follows the
                    // indicator.
                    change.NextNode = attrChange;
                    attrChange.PrevNode = change;
                }
                else
                {
                    // With no matching attribute change, the indicator is appended at the tail
                    // like any other change.
                    change.PrevNode = m_lastChange;
                    m_lastChange.NextNode = change;
                    m_lastChange = change;

                }
            }
            else
            {
                //add it to the chain
                change.PrevNode = m_lastChange;
                m_lastChange.NextNode = change;
                m_lastChange = change;

            }
        }

        /// <summary>
        /// Unlinks the node and repairs the head or tail when it was at an end. An unknown key does
        /// nothing.
        /// </summary>
        private void RemoveChange(string changeKey)
        {
            if (!m_mapChanges.ContainsKey(changeKey))
                return;

            ChangeNode foundChange = m_mapChanges[changeKey];
            ChangeNode prev = foundChange.PrevNode;
            ChangeNode next = foundChange.NextNode;
            if (prev != null)
                prev.NextNode = next;
            else
                m_firstChange = next;
            if (next != null)
                next.PrevNode = prev;
            else
                m_lastChange = prev;

            m_mapChanges.Remove(changeKey);
        }

        /**
         * Clears pending changes
         */
        public void ClearPendingChanges()
        {
            // Drops every recorded change and changed-control id, so HasChanges becomes false.
            m_mapControlsChanged.Clear();
            m_mapChanges.Clear();
            m_firstChange = null;
            m_lastChange = null;
        }

        /**
         *  Gets whether the specified control has changes pending
         */
        public bool IsControlBindingChanged(string id)
        {
            return (m_mapControlsChanged.ContainsKey(id));
        }

        /**
         * Writes a representation in Xml of the changes recorded
         */
        public void WriteChanges(XmlWriter xmlwriter)
        {
            if (m_firstChange == null)
                return;     // nothing to do!

            // Changes are grouped by consecutive runs of the same control binding id. For example,
            // A1, A2, B1, A3 gives [A1, A2] to A, then [B1] to B, then [A3] to A again.
            string lastControlId = null;
            List<ControlBindingChange> arrayHandled = new List<ControlBindingChange>();
            for (ChangeNode change = m_firstChange; change != null; change = change.NextNode)
            {
                ControlBindingChange cbChange = change.Change;
                // On the first change, lastControlId is null and arrayHandled is empty, so nothing
                // is written yet.
                if (!cbChange.ControlBindingId.Equals(lastControlId))
                {
                    //need to handle all the pending changes
                    if (arrayHandled.Count > 0)
                    {
                        // Writes the run that just ended, for the previous control binding, before
                        // the new one starts.
                        ControlBinding cb = m_bc.FindControlBinding(lastControlId);
                        cb.WriteChanges(xmlwriter, arrayHandled);
                        arrayHandled.Clear();
                    }
                }
                arrayHandled.Add(cbChange);
                lastControlId = cbChange.ControlBindingId;
            }

            // The final run is written after the loop, because no id change follows it.
            if (arrayHandled.Count > 0)
            {
                ControlBinding cb = m_bc.FindControlBinding(lastControlId);
                cb.WriteChanges(xmlwriter, arrayHandled);
            }
        }

        /**
        * Captures an individual change recorded
        */
        private sealed class ChangeNode
        {
            private ChangeNode m_prevNode;                  // previous node is the change inserted before
            private ChangeNode m_nextNode;                  // next node is the change inserted after
            private ControlBindingChange m_change;          // this change

            /// <summary>
            /// Links start as null. AddChange sets them when the node is placed in the chain.
            /// </summary>
            public ChangeNode(ControlBindingChange change)
            {
                m_change = change;
            }

            public ControlBindingChange Change
            {
                get
                {
                    return m_change;
                }
            }

            public ChangeNode PrevNode
            {
                get
                {
                    return m_prevNode;
                }
                set
                {
                    m_prevNode = value;
                }
            }

            public ChangeNode NextNode
            {
                get
                {
                    return m_nextNode;
                }
                set
                {
                    m_nextNode = value;
                }
            }
            
        }

    }

}
