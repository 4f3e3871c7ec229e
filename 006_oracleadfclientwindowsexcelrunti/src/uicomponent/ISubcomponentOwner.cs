using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    ///   This interface is responsible for retrieving origin of a component that is
    ///   owned by another component, for a given component.
    /// </summary>
    internal interface ISubcomponentOwner
    {
        /// <summary>
        ///   Gets component origin of the subcomponent owner.
        /// </summary>
        ///
        ExcelRange CellOrigin { get; }
    }
}
