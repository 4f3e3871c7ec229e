namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    ///   This interface is responsible for defining the behavior of binding
    ///   data from data manager to UI element.
    /// </summary>
    ///
    internal interface IBindable
    {
        /// <summary>
        ///   Runs the binding between the bound data and the UI element
        /// </summary>
        ///
        void Bind();
    }
}
