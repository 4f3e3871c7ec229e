namespace oracle.adf.client.windows.excel.designtime {
    /// <summary>
    /// Denotes the type of object being manipulated. Drag and drop is just one way in which this can be changed,
    /// but we're borrowing the drag & drop structures for copy & paste as well
    /// </summary>
    internal enum DragDropChangeType {
        Unknown,
        InsertBinding,
        InsertComponent
    }
}
