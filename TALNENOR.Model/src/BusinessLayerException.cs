using System;
using System.Runtime.Serialization;

namespace TALNENOR.Model
{
	/// <summary>
	/// Summary description for BusinessLayerException.
	/// </summary>
    public class BusinessLayerException : System.ApplicationException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BusinessLayerException()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public BusinessLayerException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public BusinessLayerException(string message, Exception exception)
            : base(message, exception)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected BusinessLayerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
