namespace Talnotix.Drive.Contracts.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The exception is thrown by the <see cref="Talnotix.Drive.Contracts.DriveContext.Mount()"/> if the drive database cannot be loaded.
    /// <para> Depending on the version of the drive some of the properties may be set to a valid error code. </para>
    /// </summary>
    [Serializable]
    public class DriveDatabaseLoadException : DriveMountException
    {
        /// <summary>
        /// This type derives from DriveMountException, so a catch block for DriveMountException
        /// also catches a database load failure.
        /// </summary>
        public DriveDatabaseLoadException()
        {
        }

        public DriveDatabaseLoadException(string message) : base(message)
        {
        }

        public DriveDatabaseLoadException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// This serialization constructor lets the exception be rebuilt when a [Serializable]
        /// exception crosses an AppDomain or remoting boundary. It adds no state of its own.
        /// </summary>
        protected DriveDatabaseLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
