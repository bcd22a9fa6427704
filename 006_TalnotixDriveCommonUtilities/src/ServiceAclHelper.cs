using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Talnotix.Drive.Common.Utilities
{
    public static class ServiceAclHelper
    {
        /// <summary>
        /// Ensures that Interactive Users (S-1-5-4) have SERVICE_START permission on the service.
        /// This allows any interactive user to start the service.
        /// </summary>
        public static void EnsureServiceHasStartPermissionForInteractiveUsers(SafeHandle serviceHandle)
        {
            var sd = NativeMethods.GetServiceObjectSecurity(serviceHandle);
            // Both flags are false because a service is neither a container nor a directory
            // object. The wrapper is built so AddAccess can merge the new entry with any matching
            // existing one.
            var dacl = new DiscretionaryAcl(false, false, sd.DiscretionaryAcl);

            // The well-known interactive SID needs no domain, so null is passed.
            var interactiveSid = new SecurityIdentifier(WellKnownSidType.InteractiveSid, null);

            // Check if Interactive Users already has SERVICE_START permission
            foreach (GenericAce ace in dacl)
            {
                if (ace is CommonAce commonAce &&
                    commonAce.SecurityIdentifier == interactiveSid &&
                    (commonAce.AccessMask & NativeMethods.SERVICE_START) == NativeMethods.SERVICE_START)
                {
                    // Returning here leaves the service untouched when start is already granted,
                    // so a repeated call writes nothing.
                    return;
                }
            }

            // Add SERVICE_START permission for Interactive Users
            dacl.AddAccess(
                AccessControlType.Allow,
                interactiveSid,
                NativeMethods.SERVICE_START,
                InheritanceFlags.None,
                PropagationFlags.None
            );

            // Manually construct RawAcl from binary to ensure proper serialization
            var binaryForm = new byte[dacl.BinaryLength];
            // The security descriptor's DiscretionaryAcl property takes a RawAcl, not a
            // DiscretionaryAcl, so the edited list is copied across through its binary form.
            dacl.GetBinaryForm(binaryForm, 0);
            sd.DiscretionaryAcl = new RawAcl(binaryForm, 0);
            NativeMethods.SetServiceObjectSecurity(serviceHandle, sd);
        }
    }
}
