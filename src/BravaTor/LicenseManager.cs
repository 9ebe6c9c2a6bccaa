/*
 * Turns fetched pairs of activation code and serial number into License objects, and validates a
 * single pair on request. LoadLicenses asks the fetcher for codes, decrypts each pair through
 * ProcessLicenseCode, then hands the full list to the merger, which picks the valid subset.
 * Nothing is cached: GetValidLicenses and GetAllLicenses each repeat the fetch, decryption and
 * merge. Validate works only on its own input and never consults fetched licenses.
 */
namespace BravaTor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using DTO;
    using Interfaces;

    public class LicenseManager : ILicenseManager
    {
        private readonly ILicenseFetcher _licenseFetcher;
        private readonly IActivationCode _activationCode;
        private readonly IProductKey _productKey;
        private readonly ILicenseMerger _licenseMerger;
        private readonly ISerialNumber _serialNumber;
        private readonly IProductKeyFormatter _productKeyFormatter;
        /// <summary>
        /// Sentinel compared by day, month and year in ProcessLicenseCode; an expiry on this day
        /// marks a license as never expiring.
        /// </summary>
        private readonly DateTime _neverExpiresDate = new DateTime(2042, 1, 1);

        public LicenseManager(ILicenseFetcher licenseFetcher, IActivationCode activationCode, IProductKey productKey, ILicenseMerger licenseMerger, ISerialNumber serialNumber, IProductKeyFormatter productKeyFormatter)
        {
            _licenseFetcher = licenseFetcher;
            _activationCode = activationCode;
            _productKey = productKey;
            _licenseMerger = licenseMerger;
            _serialNumber = serialNumber;
            _productKeyFormatter = productKeyFormatter;
        }

        /// <summary>
        /// Every call re-fetches and re-decrypts all codes; the list holds only the licenses the
        /// merger kept.
        /// </summary>
        public IList<License> GetValidLicenses()
        {
            return LoadLicenses().ValidLicenses;
        }

        public IList<License> GetAllLicenses()
        {
            // Includes licenses the merger replaced, in fetch order.
            return LoadLicenses().AllLicenses;
        }

        /// <summary>
        /// Checks one pair in order and returns the first failing status: missing key or serial,
        /// then checksum mismatch, then product key mismatch. The product key check is skipped when
        /// the key is blank.
        /// </summary>
        public ValidateResult Validate(ValidateContext context)
        {
            if (context == null || string.IsNullOrWhiteSpace(context.ActivationKey) || string.IsNullOrWhiteSpace(context.SerialNumber))
            {
                return new ValidateResult { IsValid = false, Status = ValidateStatus.MissingData };
            }

            var activationCode = _activationCode.DecryptActivationCode(new DTO.ActivationCode() { ActivationCodeKey = context.ActivationKey });
            var serialNumber = _serialNumber.DecryptSerialNumber(new DTO.SerialNumber() { SerialNumberKey = context.SerialNumber });

            // The checksum stored in the decrypted activation code must equal the one in the
            // decrypted serial number, which ties the two inputs together.
            if (activationCode.SerialNumberChecksum != serialNumber.CheckSum)
            {
                return new ValidateResult { IsValid = false, Status = ValidateStatus.SerialNumberCheckSumNoMatch };
            }

            if (!string.IsNullOrWhiteSpace(context.ProductKey))
            {
                // Both sides pass through CleanKey and are compared ordinally, ignoring case, so
                // formatting or letter-case differences do not cause ProductKeyNoMatch. The
                // reference side is the EncryptedKey held in the serial number's ProductKey.
                var formattedContextProductKey = _productKeyFormatter.CleanKey(context.ProductKey);
                var formattedDecryptedProductKey = _productKeyFormatter.CleanKey(serialNumber.ProductKey.EncryptedKey);

                if (string.Compare(formattedContextProductKey, formattedDecryptedProductKey, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return new ValidateResult { IsValid = false, Status = ValidateStatus.ProductKeyNoMatch };
                }
            }

            return new ValidateResult { IsValid = true, Status = ValidateStatus.Valid };
        }

        /// <summary>
        /// When the fetcher returns null, the result holds empty lists rather than null. Any
        /// invalid pair throws from ProcessLicenseCode and aborts the whole load, so one bad entry
        /// prevents every license from being returned.
        /// </summary>
        private LicenseFetchResult LoadLicenses()
        {
            var result = new LicenseFetchResult();

            var licenseCodes = _licenseFetcher.GetLicenses();
            if (licenseCodes != null)
            {
                var licenses = new List<License>();

                licenseCodes.ToList().ForEach(lc => licenses.Add(ProcessLicenseCode(lc)));

                var mergerResult = MergeLicenses(licenses);

                // AllLicenses keeps every decoded license, including the ones the merger replaced.
                result.AllLicenses = licenses;
                result.ValidLicenses = mergerResult.ValidLicenses;
            }

            return result;
        }

        /// <summary>
        /// Decrypts a pair into a License, or throws InvalidDataException at the first stage that
        /// fails: the pair itself, the activation code, the serial number, then the product key.
        /// </summary>
        private License ProcessLicenseCode(LicenseCodes licenseCodes)
        {
            if (licenseCodes == null || licenseCodes.ActivationCode.Trim().Length == 0 || licenseCodes.SerialNumber.Trim().Length == 0)
            {
                throw new InvalidDataException("LicenseCode is invalid.");
            }

            var activationCode = _activationCode.DecryptActivationCode(new DTO.ActivationCode() { ActivationCodeKey = licenseCodes.ActivationCode });
            if (activationCode == null)
            {
                throw new InvalidDataException("Activation code is invalid.");
            }

            var serialNumber = _serialNumber.DecryptSerialNumber(new DTO.SerialNumber() { SerialNumberKey = licenseCodes.SerialNumber });
            if (serialNumber == null)
            {
                throw new InvalidDataException("Serial number is invalid.");
            }

            // Attached before the product key step so that the returned license's ActivationCode
            // exposes its serial number.
            activationCode.SerialNumber = serialNumber;

            var productKey = _productKey.DecryptProductKey(serialNumber.ProductKey.EncryptedKey);
            if (productKey == null)
            {
                throw new InvalidDataException("Product key is invalid.");
            }

            // Products is the activation code's Topics reinterpreted as Product flags.
            var license = new License { ActivationCode = activationCode, ProductKey = productKey, ExpireDate = activationCode.ExpireDate, Products = (Product)activationCode.Topics };
            // Only the date parts are compared, so an expiry at any time of day on the sentinel
            // day sets NeverExpires and clears ExpireDate. An expiry one day later keeps its date
            // with NeverExpires false, and a null expiry also gives false.
            if (license.ExpireDate == null ||
                license.ExpireDate.Value.Month != _neverExpiresDate.Month ||
                license.ExpireDate.Value.Year != _neverExpiresDate.Year ||
                license.ExpireDate.Value.Day != _neverExpiresDate.Day)
            {
                license.NeverExpires = false;
            }
            else
            {
                license.NeverExpires = true;
                license.ExpireDate = null;
            }
            return license;
        }

        private LicenseMergerResult MergeLicenses(IList<License> licenses)
        {
            return _licenseMerger.Merge(licenses);
        }

        private class LicenseFetchResult
        {
            /// <summary>
            /// Starting with empty lists lets LoadLicenses return non-null lists when the fetcher
            /// returns null.
            /// </summary>
            public LicenseFetchResult()
            {
                AllLicenses = new List<License>();
                ValidLicenses = new List<License>();
            }

            public IList<License> AllLicenses { get; set; }
            public IList<License> ValidLicenses { get; set; }
        }
    }
}
