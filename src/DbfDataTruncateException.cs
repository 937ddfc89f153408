/*
 * Exception type that only passes a message, and optionally an inner exception, on to the base
 * Exception.
 */
using System;

public class DbfDataTruncateException : Exception
{
    public DbfDataTruncateException(string smessage) : base(smessage)
    { }

    public DbfDataTruncateException(string smessage, Exception innerException) : base(smessage, innerException)
    { }
}
