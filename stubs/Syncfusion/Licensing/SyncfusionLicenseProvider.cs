// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider. There is no licence for the stand-ins:
// every key is refused, and every file they save carries the note in UnlicensedNote.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Accepts no key: the product stays unlicensed whatever is passed.</summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
