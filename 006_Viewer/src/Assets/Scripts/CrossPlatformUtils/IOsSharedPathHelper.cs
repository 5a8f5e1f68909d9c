/*
 * Exposes a static lookup of a shared folder path for a group identifier by forwarding it to a
 * private helper.
 */
namespace CalraTo.CrossPlatformUtils
{
    public class IOsSharedPathHelper
    {
        private static string _GetSharedFolderPath(string groupIdentifier)
        {
            return "";
        }
        public static string GetSharedFolderPath(string groupIdentifier)
        {
            return _GetSharedFolderPath(groupIdentifier);
        }
    }

}
