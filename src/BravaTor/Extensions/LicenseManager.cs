namespace BravaTor.Extensions
{
    using System.Linq;
    using DTO;
    using Interfaces;

    public static class LicenseManager
    {
        /// <summary>
        ///     Determines if a license manager has a valid license for a specific product.
        /// </summary>
        public static License HasLicense(this ILicenseManager licenseManager, Product product)
        {
            // The flag test needs every bit of product, so a combined value matches only licenses
            // holding all of its bits, and a zero value matches every license.
            var validLicenses = licenseManager.GetValidLicenses().Where(l => (l.Products & product) == product).ToList();
            if (!validLicenses.Any())
            {
                return null;
            }
            // The pick depends on the order the merger gives the valid licenses.
            return validLicenses.Last();
        }

        /// <summary>
        /// Determines if a license manager has a valid license for QVR.
        /// </summary>
        public static bool HasQvrLicense(this ILicenseManager licenseManager)
        {
            // Any single QVR tier is enough.
            var validLicenses = licenseManager.GetValidLicenses().Where(l => ((l.Products & Product.Qvr5) == Product.Qvr5 ||
              (l.Products & Product.Qvr40) == Product.Qvr40 ||
              (l.Products & Product.Qvr100) == Product.Qvr100 ||
              (l.Products & Product.Qvr250) == Product.Qvr250 ||
              (l.Products & Product.Qvr500) == Product.Qvr500 ||
              (l.Products & Product.Qvr1000) == Product.Qvr1000)).ToList();
            return validLicenses.Any();
        }
    }
}
