namespace Talnotix.Drive.Contracts.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The exception is thrown by the <see cref="Talnotix.Drive.Contracts.DriveContext.Mount()"/> if the drive minifilter driver is not installed.
    /// <para> Depending on the version of the drive some of the properties may be set to a valid error code. </para>
    /// </summary>
    [Serializable]
    public class DriveDriverNotInstalledException : DriveMountException
    {
        /// <summary>
        /// This type derives from DriveMountException, so a catch block for DriveMountException
        /// also catches a missing driver.
        /// </summary>
        public DriveDriverNotInstalledException()
        {
        }

        public DriveDriverNotInstalledException(string message) : base(message)
        {
        }

        public DriveDriverNotInstalledException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// This serialization constructor lets the exception be rebuilt after crossing an AppDomain
        /// or remoting boundary. It adds no state beyond the base class.
        /// </summary>
        protected DriveDriverNotInstalledException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
