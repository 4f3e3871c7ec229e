namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    ///  An enumeration to represent the type of an attribute
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// This value indicates that the attribute type has not been determined
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Jbo Stringtype
        /// </summary>
        String,
        /// <summary>
        /// represents a decimal number
        /// </summary>
        Decimal,
        /// <summary>
        /// represents Jbo DBTimeStampType
        /// </summary>
        DateTime,
        /// <summary>
        /// represents Jbo DateType
        /// </summary>
        DateNoTime,
        /// <summary>
        /// represents Jbo LongType
        /// </summary>
        Long,
        /// <summary>
        /// represents Jbo DoubleType
        /// </summary>
        Double,
        /// <summary>
        /// represents Jbo BooleanType
        /// </summary>
        Boolean
    }
}
