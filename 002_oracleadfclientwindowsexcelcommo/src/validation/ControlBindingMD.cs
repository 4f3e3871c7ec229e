/*
 * Metadata nodes for model bindings, each holding an id, a binding type and an optional parent.
 * TreeMD builds a three-level hierarchy on demand by creating and caching TreeNodeMD children by
 * id, and each node caches TreeNodeAttributeMD children in the same way. Repeated lookups with the
 * same ids therefore return the same objects, and Parent leads from attribute to node to tree. The
 * other subclasses only fix the binding type.
 */
namespace oracle.adf.client.windows.excel.common.validation
{
    using oracle.adf.client.windows.excel.common.compdef;
    using oracle.adf.client.windows.common_internal.validation;
    using System.Collections.Generic;

    /// <summary>
    /// This class represents metadata for an ADF model datasource. 
    /// Metadata for specific datasource types are either instances 
    /// of this class or are instances of derived types.
    /// </summary>
    public class ControlBindingMD
    {
        /// <summary>
        /// Sets only the id; BindingType stays at the enum's default value until it is assigned,
        /// and Parent stays null.
        /// </summary>
        public ControlBindingMD( string id )
        {
            m_id = id;
        }

        protected ControlBindingMD( ControlBindingType bindingType, string id )
            : this( id )
        {
            m_type = bindingType;
        }

        protected ControlBindingMD( 
              ControlBindingMD parent
            , ControlBindingType bindingType
            , string id )
            : this( bindingType, id )
        {
            m_parent = parent;
        }

        ////////////// -- Properties -- ///////////////
        public ControlBindingMD Parent
        {
            get { return m_parent; }
        }

        public ControlBindingType BindingType
        {
            get { return m_type; }

            // Writable, so the type set by a subclass constructor can still be changed afterwards.
            set { m_type = value; }
        }

        public string Id
        {
            get { return m_id; }
        }

        // allowed types for this node.
        private ControlBindingType m_type;

        // parent node, if any exists.
        private ControlBindingMD m_parent;

        // unique identifier for this node in the given parentage.
        private string m_id;
    }

    /// <summary>
    /// ControlBindingMD metadata class representing an ADF model 
    /// tree.
    /// </summary>
    public sealed class TreeMD : ControlBindingMD
    {
        public TreeMD( string id ) : base( ControlBindingType.Tree, id ) {}

        /// <summary>
        /// creates a new TreeNodeMD instance or returns an existing TreeNodeMD instance.
        /// </summary>
        public TreeNodeMD GetTreeNode( string nodeId )
        {
            // A null id is stored under the empty string, so null and "" name the same node.
            if ( nodeId == null )
                nodeId = string.Empty;

            if ( m_nodes.ContainsKey( nodeId ) )
                return m_nodes[ nodeId ];

            // New nodes point back to this tree and are kept, so the next call with the same id
            // returns this same instance.
            TreeNodeMD child = new TreeNodeMD( this, nodeId );
            m_nodes[ nodeId ] = child;
            return child;
        }

        /// <summary>
        /// Creates the node, the attribute, or both when they are missing, so it never returns
        /// null.
        /// </summary>
        public TreeNodeAttributeMD GetTreeNodeAttribute( string nodeId, string attrId )
        {
            TreeNodeMD node = GetTreeNode( nodeId );
            return node.GetAttribute( attrId );
        }

        private Dictionary<string, TreeNodeMD> m_nodes = new Dictionary<string, TreeNodeMD>();
    }

    /// <summary>
    /// ControlBindingMD metadata class representing a node within an ADF model 
    /// tree.
    /// </summary>
    public sealed class TreeNodeMD : ControlBindingMD
    {
        /// <summary>
        /// Internal, so code outside this assembly obtains nodes only through TreeMD.GetTreeNode,
        /// which keeps one instance per id.
        /// </summary>
        internal TreeNodeMD( TreeMD parent, string id ) : base( parent, ControlBindingType.TreeNode, id ) {}

        internal TreeNodeAttributeMD GetAttribute( string attrId )
        {
            // As with nodes, null and empty attribute ids share a single entry.
            if ( attrId == null )
            attrId = string.Empty;

            if ( m_attributes.ContainsKey( attrId ) )
                return m_attributes[ attrId ];

            TreeNodeAttributeMD attr = new TreeNodeAttributeMD( this, attrId );
            m_attributes[attrId ] = attr;
            return attr;
        }

        // This instance's children
        private Dictionary<string, TreeNodeAttributeMD> m_attributes = new Dictionary<string, TreeNodeAttributeMD>();
    }

    /// <summary>
    /// ControlBindingMD metadata class representing an attribute of an ADF model
    /// tree node.
    /// </summary>
    public sealed class TreeNodeAttributeMD : ControlBindingMD
    {
        /// <summary>
        /// Internal, so code outside this assembly gets attributes only from
        /// TreeNodeMD.GetAttribute, tied to their node.
        /// </summary>
        internal TreeNodeAttributeMD( TreeNodeMD parent, string id ) : base( parent, ControlBindingType.TreeNodeAttribute, id ) {}
    }

    /// <summary>
    /// ControlBindingMD metadata class representing an ADF model attribute
    /// datasource
    /// </summary>
    public sealed class AttributeMD : ControlBindingMD
    {
        public AttributeMD( string id ) : base( ControlBindingType.Attribute, id ) {}
    }

    /// <summary>
    /// ControlBindingMD metadata class representing an ADF model list
    /// datasource
    /// </summary>
    public sealed class ListMD : ControlBindingMD
    {
        public ListMD( string id ) : base( ControlBindingType.List, id ) {}
    }

    /// <summary>
    /// ControlBindingMD metadata class representing an ADF model action
    /// binding
    /// </summary>
    public sealed class ActionMD : ControlBindingMD
    {
        public ActionMD( string id ) : base( ControlBindingType.Action, id ) {}
    }
}
