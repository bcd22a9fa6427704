namespace Talnotix.Drive.Contracts.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The drive could not be mounted.
    /// </summary>
    [Serializable]
    public class DriveMountException : Exception
    {
        public DriveMountException()
        {
        }

        public DriveMountException(string message) : base(message)
        {
        }

        public DriveMountException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DriveMountException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
