/*
 * Builds a Bundle from the XML beside the executing assembly. It first reads one Bundle from the
 * bundle properties element, then adds one Package per package properties element, looking up each
 * package's group in the custom table rows by package id. Load is static and builds a fresh object
 * on each call.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace InstallerUI.Infrastructure
{
    // Reads BootstrapperApplicationData.xml, which Burn extracts beside the bootstrapper application: the bundle
    // (WixBundleProperties), its packages (WixPackageProperties) and the bundle's custom table InstallerUIPackage,
    // which gives each package shown to the user its group.
    public class BootstrapperApplicationData
    {
        /// <summary>
        /// Every element lookup uses this namespace; names without it would match nothing.
        /// </summary>
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        public Bundle Bundle { get; private set; }

        public static BootstrapperApplicationData Load()
        {
            var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var root = XElement.Load(Path.Combine(folder, "BootstrapperApplicationData.xml"));
            var bundleProperties = root.Element(Ns + "WixBundleProperties");
            var upgradeCode = (string)bundleProperties.Attribute("UpgradeCode");
            // An UpgradeCode missing from the known map gives BundleType.None.
            var bundle = new Bundle
            {
                Name = (string)bundleProperties.Attribute("DisplayName"),
                UpgradeCode = upgradeCode,
                BundleType = Bundle.UpgradeCodeToBundleType.TryGetValue(upgradeCode, out var bundleType) ? bundleType : BundleType.None,
            };
            // Duplicate Package values in the custom table make ToDictionary throw, and a row
            // without GroupIndex fails the int cast.
            var groups = root.Elements(Ns + "InstallerUIPackage").ToDictionary(e => (string)e.Attribute("Package"), e => (int)e.Attribute("GroupIndex"));
            foreach (var e in root.Elements(Ns + "WixPackageProperties"))
            {
                var id = (string)e.Attribute("Package");
                // Assigning by index lets a later element with the same id replace an earlier one;
                // a package absent from the custom table gets a null GroupIndex.
                bundle.Packages[id] = new Package
                {
                    Id = id,
                    DisplayName = (string)e.Attribute("DisplayName"),
                    Description = (string)e.Attribute("Description"),
                    Version = (string)e.Attribute("Version"),
                    ProductCode = (string)e.Attribute("ProductCode"),
                    GroupIndex = groups.TryGetValue(id, out var groupIndex) ? groupIndex : (int?)null,
                };
            }
            return new BootstrapperApplicationData { Bundle = bundle };
        }
    }
}
