/*
 * Shared defaults: the default profile's id and name, the culture string, and the working copy's
 * id.
 */
namespace NeuroNodeController.Data.Models
{
    public static class Constants
    {
        public const int DefaultId = 0;
        public const string DefaultName = "Default";
        public const string DefaultCultureString = "en-US";
        public const int WorkingCopyId = 9999;
    }
}
