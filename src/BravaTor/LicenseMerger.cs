/*
 * For each Product flag, picks the last license in input order whose activation topics include it,
 * and reports which earlier licenses lost a product to a later one. The working state lives in two
 * fields that Merge clears at its start, so each call starts fresh, while an instance keeps the
 * last call's state between calls.
 */
namespace BravaTor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DTO;
    using Interfaces;

    public class LicenseMerger : ILicenseMerger
    {
        private readonly Dictionary<Product, License> _licenses;
        private readonly HashSet<License> _replacedLicenses;

        public LicenseMerger()
        {
            _licenses = new Dictionary<Product, License>();
            _replacedLicenses = new HashSet<License>();
        }

        public LicenseMergerResult Merge(IList<License> licenses)
        {
            var result = new LicenseMergerResult();

            _licenses.Clear();
            _replacedLicenses.Clear();

            foreach (var license in licenses)
            {
                var topics = (Product)license.ActivationCode.Topics;
                var products = Enum.GetValues(typeof(Product)).Cast<Product>();

                foreach (var product in products)
                {
                    // A multi-bit member matches only when all of its bits are set; a zero-valued
                    // member, if the enum has one, matches every license.
                    if ((topics & product) == product)
                    {
                        if (!_licenses.ContainsKey(product))
                        {
                            _licenses.Add(product, license);
                        }
                        else
                        {
                            // A later license takes the product over. Example: A with {X, Y}, then
                            // B with {X}. B wins X and A keeps Y, so A appears in both
                            // ValidLicenses and ReplacedLicenses.
                            var currentLicense = _licenses[product];

                            if (!_replacedLicenses.Contains(currentLicense))
                            {
                                _replacedLicenses.Add(currentLicense);
                            }

                            _licenses[product] = license;
                        }
                    }
                }
            }

            result.ValidLicenses = new List<License>();

            // A license that holds several products is listed once.
            foreach (var license in _licenses.Values)
            {
                if (!result.ValidLicenses.Contains(license))
                {
                    result.ValidLicenses.Add(license);
                }
            }

            result.ReplacedLicenses = _replacedLicenses.ToList();

            return result;
        }
    }
}
