using System;

namespace Talnotix.Common.Attributes
{
    /// <summary>
    /// Marks a string property that EncryptProperties/DecryptProperties encrypt and decrypt.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EncryptedPropertyAttribute : Attribute
    {
    }
}
