/*
 * The single exception type RegistryHelper throws for every failed registry operation; its
 * internal constructors limit creation to this assembly.
 */
using System;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    [Serializable()]
    public class RegistryOperationFailedException : Exception
    {
        internal RegistryOperationFailedException()
        {
        }

        internal RegistryOperationFailedException(String message)
            : base(message)
        {
        }
    }
}
