namespace oracle.adf.client.windows.excel.runtime.cache
{
    using System;


    using oracle.adf.client.windows.excel.common;

    using oracle.adf.client.windows.excel.om.api;

    internal abstract class AtomStorage
    {
        /// <summary>
        /// Reads the typeCode and serialized version of the value from the storage.
        /// </summary>
        /// <param name="typeCode">the type code of the object type as defined by the enum TypeCode (e.g. TypeCode.Int32 = 9).</param>
        /// <param name="serializedVal">is the string representation of the value.</param>
        /// <returns>True, if the Atom was successfully read from the storage, false otherwise.</returns>
        internal abstract bool Read(ref string typeCode, ref string serializedVal);

        /// <summary>
        /// Writes the typeCode and serialized version of the value to the storage.
        /// </summary>
        /// <param name="typeCode">the type code of the object type as defined by the enum TypeCode (e.g. TypeCode.Int32 = 9)</param>
        /// <param name="serializedVal">is the serialized value.</param>
        internal abstract void Write(string typeCode, string serializedVal);

        /// <summary>
        /// Clears the contents of the workbook cache.
        /// </summary>
        internal abstract void Clear();
    }
}
