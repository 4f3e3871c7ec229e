using System;
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.common.validation
{
	/// <summary>
	/// Values for hint in ControlBindings.
	/// </summary>
	public enum ControlBindingType
	{
		/// <summary>
		/// Undetermined.
		/// </summary>
		Unknown,

		/// <summary>
		/// A tree.
		/// </summary>
		Tree,

		/// <summary>
		/// A tree node.
		/// </summary>
		TreeNode,

		/// <summary>
		/// An attribute in an iterator underlying a tree node.
		/// </summary>
		TreeNodeAttribute,

		/// <summary>
		/// An attribute in an iterator not underlying a tree node.
		/// </summary>
		Attribute,

		/// <summary>
		/// A list.
		/// </summary>
		List,

		/// <summary>
		/// An action.
		/// </summary>
		Action
	}
}
