/*
 * xUnit tests of product keys, serial numbers, activation codes and the license manager, all built
 * through LicenseManagerFactory. Codes pass through round trips; EditByte changes single bytes to
 * test tamper rejection and, after a checksum recalculation, to test re-encrypted edits.
 * TestLicenseFetcher's static Licenses and FolderPath are shared by every fetcher the factory
 * creates. Each test that reads licenses replaces the list before asking for a manager, and checks
 * FolderPath to see what the factory forwarded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using BravaTor;
using BravaTor.DTO;
using BravaTor.Extensions;
using BravaTor.Interfaces;
using Xunit;
using ActivationCode = BravaTor.DTO.ActivationCode;
using ProductKey = BravaTor.DTO.ProductKey;
using SerialNumber = BravaTor.DTO.SerialNumber;

/// <summary>
/// The factory creates this fetcher itself, so its state is kept in static fields the tests can set
/// and read.
/// </summary>
public class TestLicenseFetcher : ILicenseFetcher
{
    public static List<LicenseCodes> Licenses = new List<LicenseCodes>();
    public static string FolderPath;

    public TestLicenseFetcher()
    {
    }

    /// <summary>
    /// Records the path so that a test can confirm the factory passed its argument through.
    /// </summary>
    public TestLicenseFetcher(string licenseFolderPath)
    {
        FolderPath = licenseFolderPath;
    }

    public IList<LicenseCodes> GetLicenses() => Licenses;

    public IList<LicenseCodes> GetAccountLicenses(int accountId) => Licenses;
}

public class LicensingTests
{
    private readonly IProductKey _productKeys = LicenseManagerFactory.GetProductKeyInstance();
    private readonly ISerialNumber _serialNumbers = LicenseManagerFactory.GetSerialNumberInstance<WebSerialNumberUniqueKeyGenerator>();
    private readonly IActivationCode _activationCodes = LicenseManagerFactory.GetActivationCodeInstance();

    private static readonly ProductKeyFormatter Formatter = new ProductKeyFormatter();

    /// <summary>
    /// Overwrites one byte of the key's byte form and leaves every checksum as it was.
    /// </summary>
    private static string EditByte(string key, int index, byte value)
    {
        var bytes = Formatter.ConvertToBytes(key);
        bytes[index] = value;
        return Formatter.ConvertToString(bytes);
    }

    private SerialNumber NewSerialNumber(out string productKey)
    {
        // Fixed inputs, so every test starts from the same product key.
        productKey = _productKeys.GenerateProductKey(new ProductKey { PartnerCode = 3, Unique = 0x00ABCDEF });
        return _serialNumbers.GenerateSerialNumber(productKey);
    }

    private LicenseCodes NewLicense(SerialNumber serialNumber, Product products, DateTime expireDate)
    {
        // Tools is fixed at 1. The returned pair holds the code and serial number texts as the
        // fetcher serves them.
        var key = _activationCodes.GenerateActivationCode(new ActivationCode { SerialNumber = serialNumber, Tools = 1, Topics = (long)products, ExpireDate = expireDate });
        return new LicenseCodes { ActivationCode = key, SerialNumber = serialNumber.SerialNumberKey };
    }

    [Fact]
    public void ProductKeyRoundTripsAndAChangedByteThrows()
    {
        var key = _productKeys.GenerateProductKey(new ProductKey { PartnerCode = 42, Unique = 0x1234ABCD });

        // Four groups of four uppercase hex digits, which is the 8 bytes of a product key cipher.
        Assert.Matches("^[0-9A-F]{4}( [0-9A-F]{4}){3}$", key);
        var decrypted = _productKeys.DecryptProductKey(key);
        Assert.Equal(42, decrypted.PartnerCode);
        Assert.Equal(0x1234ABCD, decrypted.Unique);

        // Adding 1 to byte 3 changes it (the cast wraps 0xFF to 0x00), and the key is rejected.
        // Setting byte 0, the cipher id, to 0 names no known cipher.
        Assert.Throws<InvalidDataException>(() => _productKeys.DecryptProductKey(EditByte(key, 3, (byte)(Formatter.ConvertToBytes(key)[3] + 1))));
        Assert.Throws<InvalidDataException>(() => _productKeys.DecryptProductKey(EditByte(key, 0, 0)));
    }

    [Fact]
    public void SerialNumberRoundTripsAndAWrongLengthThrows()
    {
        var serialNumber = NewSerialNumber(out var productKey);

        var bytes = Formatter.ConvertToBytes(serialNumber.SerialNumberKey);
        Assert.Equal(16, bytes.Count);
        var decrypted = _serialNumbers.DecryptSerialNumber(serialNumber);
        Assert.Equal(productKey, decrypted.ProductKey.EncryptedKey);
        // The web generator always gives this unique key.
        Assert.Equal("000011110000", decrypted.SerialNumberUniqueKey);
        // The checksum read back is byte 1 of the encrypted serial number.
        Assert.Equal(bytes[1], decrypted.CheckSum);

        // An 8-byte product key given as a 16-byte serial number is refused with
        // NotSupportedException.
        Assert.Throws<NotSupportedException>(() => _serialNumbers.DecryptSerialNumber(new SerialNumber { SerialNumberKey = productKey }));
    }

    [Fact]
    public void ActivationCodeRoundTripsAndReencryptsAnEdit()
    {
        var serialNumber = NewSerialNumber(out _);
        // Tools is a long, and 0x12345678 uses its low four bytes.
        var key = _activationCodes.GenerateActivationCode(new ActivationCode { SerialNumber = serialNumber, Tools = 0x12345678, Topics = (long)(Product.Qvr40 | Product.Wizteach), ExpireDate = new DateTime(2031, 12, 31) });

        var decrypted = _activationCodes.DecryptActivationCode(new ActivationCode { ActivationCodeKey = key });
        Assert.Equal(0x12345678, decrypted.Tools);
        Assert.Equal((long)(Product.Qvr40 | Product.Wizteach), decrypted.Topics);
        Assert.Equal(new DateTime(2031, 12, 31), decrypted.ExpireDate);
        // The activation code keeps the serial number's checksum, which is how Validate later ties
        // the two together.
        Assert.Equal(_serialNumbers.DecryptSerialNumber(serialNumber).CheckSum, decrypted.SerialNumberChecksum);

        // Setting byte 6 of the decrypted form to 0x99 gives Tools 0x12345699, which shows that
        // byte 6 is the lowest byte of Tools.
        var edited = _activationCodes.RecalculateChecksumAndEncryptActivationCode(new ActivationCode { DecryptedActivationCodeKey = EditByte(decrypted.DecryptedActivationCodeKey, 6, 0x99) });
        Assert.Equal(0x12345699, _activationCodes.DecryptActivationCode(new ActivationCode { ActivationCodeKey = edited }).Tools);

        Assert.Throws<NullReferenceException>(() => _activationCodes.GenerateActivationCode(new ActivationCode()));
        // Changing byte 5 of the encrypted code without recalculating gives a DataException on
        // decryption.
        Assert.Throws<DataException>(() => _activationCodes.DecryptActivationCode(new ActivationCode { ActivationCodeKey = EditByte(key, 5, (byte)(Formatter.ConvertToBytes(key)[5] + 1)) }));
    }

    [Fact]
    public void ValidateTellsEachMismatch()
    {
        var serialNumber = NewSerialNumber(out var productKey);
        var license = NewLicense(serialNumber, Product.Qvr5, new DateTime(2030, 1, 1));
        var decrypted = _activationCodes.DecryptActivationCode(new ActivationCode { ActivationCodeKey = license.ActivationCode });
        // Byte 2 of the decrypted form holds the serial checksum. Setting it to checksum + 1 and
        // re-encrypting gives a well-formed code that belongs to another serial number.
        var otherSerialNumbersCode = _activationCodes.RecalculateChecksumAndEncryptActivationCode(new ActivationCode { DecryptedActivationCodeKey = EditByte(decrypted.DecryptedActivationCodeKey, 2, (byte)(decrypted.SerialNumberChecksum + 1)) });
        var otherProductKey = _productKeys.GenerateProductKey(new ProductKey { PartnerCode = 4, Unique = 1 });
        var licenseManager = LicenseManagerFactory.GetLicenseManager<TestLicenseFetcher, WebSerialNumberUniqueKeyGenerator>();

        ValidateStatus Validate(string activationKey, string serial, string product) =>
            licenseManager.Validate(new ValidateContext { ActivationKey = activationKey, SerialNumber = serial, ProductKey = product }).Status;

        Assert.Equal(ValidateStatus.Valid, Validate(license.ActivationCode, license.SerialNumber, productKey));
        // A null product key skips the product key comparison, so the code still validates.
        Assert.Equal(ValidateStatus.Valid, Validate(license.ActivationCode, license.SerialNumber, null));
        Assert.Equal(ValidateStatus.SerialNumberCheckSumNoMatch, Validate(otherSerialNumbersCode, license.SerialNumber, productKey));
        Assert.Equal(ValidateStatus.ProductKeyNoMatch, Validate(license.ActivationCode, license.SerialNumber, otherProductKey));
        // A whitespace serial number counts as missing.
        Assert.Equal(ValidateStatus.MissingData, Validate(license.ActivationCode, " ", productKey));
    }

    [Fact]
    public void LicensesComeFromTheFetcherAndTheLaterOneWins()
    {
        var serialNumber = NewSerialNumber(out var productKey);
        // Two licenses carry equal Wizteach products and differ only in expiry. The first
        // license's expiry is one the manager reports as never expiring.
        TestLicenseFetcher.Licenses = new List<LicenseCodes>
        {
            NewLicense(serialNumber, Product.Qvr5 | Product.Content, new DateTime(2042, 1, 1)),
            NewLicense(serialNumber, Product.Qvr5, new DateTime(2030, 6, 30)),
            NewLicense(serialNumber, Product.Wizteach, new DateTime(2029, 1, 1)),
            NewLicense(serialNumber, Product.Wizteach, new DateTime(2042, 1, 2))
        };

        var licenseManager = LicenseManagerFactory.GetLicenseManager<TestLicenseFetcher, WebSerialNumberUniqueKeyGenerator>("licenses-folder");
        var all = licenseManager.GetAllLicenses();
        var valid = licenseManager.GetValidLicenses();

        Assert.Equal("licenses-folder", TestLicenseFetcher.FolderPath);
        // GetAllLicenses keeps all four entries in fetcher order, including the one that a later
        // license supersedes.
        Assert.Equal(4, all.Count);
        Assert.True(all[0].NeverExpires);
        Assert.Null(all[0].ExpireDate);
        Assert.False(all[3].NeverExpires);
        Assert.Equal(new DateTime(2042, 1, 2), all[3].ExpireDate);
        Assert.Equal(productKey, all[1].ProductKey.EncryptedKey);
        // The valid list drops the earlier-expiring Wizteach license and keeps the later one. Both
        // sides are sorted, so order does not matter.
        Assert.Equal(new[] { new DateTime(2030, 6, 30), (DateTime?)null, new DateTime(2042, 1, 2) }.OrderBy(d => d), valid.Select(l => l.ExpireDate).OrderBy(d => d));
    }

    [Fact]
    public void HasLicenseFindsTheValidLicenseForAProduct()
    {
        var serialNumber = NewSerialNumber(out _);
        TestLicenseFetcher.Licenses = new List<LicenseCodes> { NewLicense(serialNumber, Product.Content, new DateTime(2030, 1, 1)) };
        var licenseManager = LicenseManagerFactory.GetLicenseManager<TestLicenseFetcher, WebSerialNumberUniqueKeyGenerator>();

        Assert.Equal(Product.Content, licenseManager.HasLicense(Product.Content).Products);
        // A product with no license gives null rather than throwing.
        Assert.Null(licenseManager.HasLicense(Product.Qtopia));
        Assert.False(licenseManager.HasQvrLicense());

        // Adding to the list after building the manager is enough, because the manager fetches
        // licenses at call time; a Qvr250 license then counts as QVR.
        TestLicenseFetcher.Licenses.Add(NewLicense(serialNumber, Product.Qvr250, new DateTime(2030, 1, 1)));
        Assert.True(licenseManager.HasQvrLicense());
    }

    [Fact]
    public void MachineBoundSerialNumberCarriesThisMachinesVolumeSerial()
    {
        var serialNumbers = LicenseManagerFactory.GetSerialNumberInstance<HddSerialNumberUniqueKeyGenerator>();
        var productKey = _productKeys.GenerateProductKey(new ProductKey { PartnerCode = 5, Unique = 77 });

        var first = serialNumbers.DecryptSerialNumber(serialNumbers.GenerateSerialNumber(productKey));
        var second = serialNumbers.DecryptSerialNumber(serialNumbers.GenerateSerialNumber(productKey));

        // Twelve hex digits from this machine, identical across two generations.
        Assert.Matches("^[0-9A-F]{12}$", first.SerialNumberUniqueKey);
        Assert.Equal(first.SerialNumberUniqueKey, second.SerialNumberUniqueKey);
        Assert.Equal(productKey, first.ProductKey.EncryptedKey);
    }
}
