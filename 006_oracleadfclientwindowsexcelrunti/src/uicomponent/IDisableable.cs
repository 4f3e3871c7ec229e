namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal enum DisablementMode
    {
        /// <summary>
        ///   No mode has been set
        /// </summary>
        ///
        NotSet,

        /// <summary>
        ///   The disablement will be in effect for the life of the AM instance
        /// </summary>
        ///
        InstanceLifeSpan,

        /// <summary>
        ///   The disablement is recoverable via the enable method at a later time
        /// </summary>
        ///
        Recoverable
    }

    /// <summary>
    ///   This interface is responsible for defining the behavior of disabling UI component in 
    ///   the user interface.
    /// </summary>
    ///
    internal interface IDisableable
    {
        /// <summary>
        ///   Enables the UI element in the user interface that extends the Disablable shared component
        /// </summary>
        ///
        void Enable();

        /// <summary>
        ///   Disable the UI element in the user interface that extends the Disablable shared component.
        /// </summary>
        /// <param name="disableMode">
        ///   constant whose value identifies the type of the mode is used to disable the UI.
        /// </param>
        ///
        void Disable(DisablementMode disableMode);
    }
}
