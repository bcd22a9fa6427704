using System;

namespace Talnotix.Core.Contracts.Exceptions
{
    /// <summary>
    /// An error the Core API answered; its message is the server's.
    /// </summary>
    public class CoreException : Exception
    {
        public CoreException(string message)
            : base(message)
        {
        }

        public CoreException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The request conflicts with the state of the drive (409).
    /// </summary>
    public class ConflictCoreException : CoreException
    {
        public ConflictCoreException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The name is already taken in the folder (409).
    /// </summary>
    public class NameConflictCoreException : ConflictCoreException
    {
        public NameConflictCoreException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The keys or the password are not accepted (401).
    /// </summary>
    public class UnauthorizedAccessCoreException : CoreException
    {
        public UnauthorizedAccessCoreException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The session has no right to do this (403).
    /// </summary>
    public class AccessDeniedCoreException : CoreException
    {
        public AccessDeniedCoreException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Too many requests: try again later (429).
    /// </summary>
    public class TooManyRequestsCoreException : CoreException
    {
        public TooManyRequestsCoreException(string message)
            : base(message)
        {
        }
    }
}
