using System;
using System.Runtime.Serialization;

namespace TALNENOR.Model
{
	/// <summary>
	/// Thrown when the caller is not allowed to do what was asked.
	/// </summary>
    public class AccessDeniedException : BusinessLayerException
    {
        public AccessDeniedException()
        {
        }

        public AccessDeniedException(string message)
            : base(message)
        {
        }

        public AccessDeniedException(string message, Exception exception)
            : base(message, exception)
        {
        }

        protected AccessDeniedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
