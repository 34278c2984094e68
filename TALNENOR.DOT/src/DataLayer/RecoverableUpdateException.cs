/*
 * Defines an exception type, derived from ApplicationException, whose constructors all forward to
 * the base class; the protected one lets instances be rebuilt when deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace TALNENOR.DOT.DataLayer
{
    public class RecoverableUpdateException : ApplicationException
    {
        public RecoverableUpdateException()
        {
        }

        public RecoverableUpdateException(string message) : base(message)
        {
        }

        public RecoverableUpdateException(string message, Exception exception) 
            : base(message, exception)
        {
        }

        protected RecoverableUpdateException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }
    }
}
