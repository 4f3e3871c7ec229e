/*
 * Exception type with only a parameterless constructor, so it carries no message or data beyond
 * what AdfdiException supplies; its type alone is the signal.
 */
using System;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.common_internal.validation
{
    /**
     * Exception used when we wish to skip validation of current element or anything
     * that was compiled against it
     * */
    public class SkipValidationException : AdfdiException
    {
        public SkipValidationException()
        { }
    }
}
