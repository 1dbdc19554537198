/*
 * Grants the well-known Everyone group access to a file or directory by reading the path's current
 * access control list, adding one allow rule and writing the list back. Both methods report
 * failure by logging the exception at a caller-chosen trace level and returning false instead of
 * throwing.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using static ALLATO.Framework.Log;

namespace ALLATO.Framework.Security
{
    public static class SecurityHelper
    {
        /// <summary>
        /// World SID, the group that contains every user; this well-known type needs no domain
        /// argument.
        /// </summary>
        private static readonly SecurityIdentifier s_identifierEveryone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

        public static bool TryApplyAccessControlRightsToFileForEveryone(string argFilePath, TraceLevel argFileExceptionTraceLevel)
        {
            try
            {
                // Grant modify rights to any user using the file.
                FileSecurity fileAccessRules = new FileSecurity(argFilePath, AccessControlSections.Access | AccessControlSections.Owner | AccessControlSections.Group);
                fileAccessRules.AddAccessRule(new FileSystemAccessRule(s_identifierEveryone, FileSystemRights.Modify, AccessControlType.Allow));
                // The rule added above only takes effect once the updated security object is
                // written back to the file.
                new FileInfo(argFilePath).SetAccessControl(fileAccessRules);
                return true;
            }
            catch (Exception fileAccessRulesException)
            {
                // Any exception, such as a missing path or too few rights to change the list, ends
                // here after logging.
                Log.LogException(argFileExceptionTraceLevel, TraceTag.Application, fileAccessRulesException, "Warning : Unable to set access rights for the file : " + argFilePath);
                return false;
            }
        }

        public static bool TryApplyAccessControlRightsToDirectoryForEveryone(string argDirectoryPath, TraceLevel argFileExceptionTraceLevel)
        {
            try
            {
                // Grant full control to any user using the directory.
                DirectorySecurity fileAccessRules = new DirectorySecurity(argDirectoryPath, AccessControlSections.Access | AccessControlSections.Owner | AccessControlSections.Group);
                // The inheritance flags make the rule also apply to subdirectories and files
                // created inside the directory, and PropagationFlags.None keeps it on the
                // directory itself too.
                fileAccessRules.AddAccessRule(new FileSystemAccessRule(s_identifierEveryone, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                       PropagationFlags.None, AccessControlType.Allow));
                new DirectoryInfo(argDirectoryPath).SetAccessControl(fileAccessRules);
                return true;
            }
            catch (Exception fileAccessRulesException)
            {
                Log.LogException(argFileExceptionTraceLevel, TraceTag.Application, fileAccessRulesException, "Warning : Unable to set access rights for the directory : " + argDirectoryPath);
                return false;
            }
        }
    }
}
