/*
 * Forwards exception-message joining to BRADEZO.Utility.FileManager, so both namespaces format
 * messages alike; AssemblyVersion has no members.
 */
using System;

namespace MAMPLib.Utility
{
    public static class FileManager
    {
        public static string GetAllMessagesFromExceptionAndInnerExceptionAsString(Exception exc)
        {
            return BRADEZO.Utility.FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(exc);
        }
    }

    /// <summary>The library's version marker.</summary>
    public class AssemblyVersion
    {
    }
}
