// The caller's part: its own license fetcher and activation URL resolver, and each job through LicenseManagerFactory.
// Online activation asks the server at ACTIVATION_SERVER_URL (default http://127.0.0.1:5080/); start the stand-in first.
using System;
using System.Collections.Generic;
using BravaTor;
using BravaTor.DTO;
using BravaTor.Extensions;
using BravaTor.Interfaces;
using ActivationCode = BravaTor.DTO.ActivationCode;
using ProductKey = BravaTor.DTO.ProductKey;
using SerialNumber = BravaTor.DTO.SerialNumber;

/// <summary>
/// Serves one static list shared by every instance, whichever constructor built it, so a license
/// that Main adds after the license manager exists is still returned on the next fetch.
/// </summary>
public class ExampleLicenseFetcher : ILicenseFetcher
{
    public static readonly List<LicenseCodes> Licenses = new List<LicenseCodes>();

    public ExampleLicenseFetcher()
    {
    }

    /// <summary>
    /// The folder path is only printed; the licenses still come from the static list.
    /// </summary>
    public ExampleLicenseFetcher(string licenseFolderPath)
    {
        Console.WriteLine("License fetcher built with folder: " + licenseFolderPath);
    }

    public IList<LicenseCodes> GetLicenses()
    {
        return Licenses;
    }

    public IList<LicenseCodes> GetAccountLicenses(int accountId)
    {
        return Licenses;
    }
}

public class ExampleActivationUrlResolver : IOnlineActivationUrlResolver
{
    public string Resolve()
    {
        // The environment variable wins when it is set. Only a missing variable (null) falls back
        // to the loopback address, because ?? does not replace an empty string.
        return Environment.GetEnvironmentVariable("ACTIVATION_SERVER_URL") ?? "http://127.0.0.1:5080/";
    }
}

public static class Program
{
    public static void Main()
    {
        // 1. Product key
        var productKeys = LicenseManagerFactory.GetProductKeyInstance();
        // The decrypt step should give back partner code 7 and unique 0x00C0FFEE. The {2:X} format
        // prints the unique value as hex, so it can be compared with the literal.
        var productKey = productKeys.GenerateProductKey(new ProductKey { PartnerCode = 7, Unique = 0x00C0FFEE });
        var decryptedProductKey = productKeys.DecryptProductKey(productKey);
        Console.WriteLine("Product key: {0} (partner code {1}, unique {2:X})", productKey, decryptedProductKey.PartnerCode, decryptedProductKey.Unique);
        // This swaps the first two characters for "00" to zero the cipher id byte. No product key
        // cipher has id 0, so the tests expect an InvalidDataException. Run prints the exception
        // and Main carries on.
        Run("Product key with one byte changed", () => productKeys.DecryptProductKey("00" + productKey.Substring(2)));

        // 2. Serial number bound to a web install
        var serialNumbers = LicenseManagerFactory.GetSerialNumberInstance<WebSerialNumberUniqueKeyGenerator>();
        var serialNumber = serialNumbers.GenerateSerialNumber(productKey);
        var decryptedSerialNumber = serialNumbers.DecryptSerialNumber(serialNumber);
        Console.WriteLine("Serial number: {0} (product key {1}, unique key {2}, checksum {3})", serialNumber.SerialNumberKey, decryptedSerialNumber.ProductKey.EncryptedKey, decryptedSerialNumber.SerialNumberUniqueKey, decryptedSerialNumber.CheckSum);
        // A product key is only 8 bytes, while a serial number is 16. The tests expect this to
        // throw NotSupportedException rather than decrypt.
        Run("Serial number of the wrong length", () => serialNumbers.DecryptSerialNumber(new SerialNumber { SerialNumberKey = productKey }));

        // 3. Activation code
        var activationCodes = LicenseManagerFactory.GetActivationCodeInstance();
        // Topics holds Product flags cast to long. The Console line casts the decrypted value back
        // to Product so that the flag names print.
        var activationCodeKey = activationCodes.GenerateActivationCode(new ActivationCode { SerialNumber = serialNumber, Tools = 3, Topics = (long)(Product.Qvr5 | Product.Content), ExpireDate = new DateTime(2042, 1, 1) });
        var activationCode = activationCodes.DecryptActivationCode(new ActivationCode { ActivationCodeKey = activationCodeKey });
        Console.WriteLine("Activation code: {0} (tools {1}, topics {2}, expires {3:yyyy-MM-dd}, serial number checksum {4})", activationCodeKey, activationCode.Tools, (Product)activationCode.Topics, activationCode.ExpireDate, activationCode.SerialNumberChecksum);
        // Byte 6 of the decrypted code is the lowest byte of Tools. The tests show 0x12345678
        // becoming 0x12345699 when it is set to 0x99, so here tools goes from 3 to 9. The checksum
        // is recalculated before re-encrypting so that the edit decrypts.
        var edited = activationCodes.RecalculateChecksumAndEncryptActivationCode(new ActivationCode { DecryptedActivationCodeKey = EditByte(activationCode.DecryptedActivationCodeKey, 6, 9) });
        Console.WriteLine("Activation code with tools edited to 9: {0} (tools {1})", edited, activationCodes.DecryptActivationCode(new ActivationCode { ActivationCodeKey = edited }).Tools);
        // With no SerialNumber set, generation fails with NullReferenceException (as the tests
        // expect), and Run prints that exception.
        Run("Activation code without a serial number", () => activationCodes.GenerateActivationCode(new ActivationCode()));

        // 4. Validate
        ExampleLicenseFetcher.Licenses.Add(new LicenseCodes { ActivationCode = activationCodeKey, SerialNumber = serialNumber.SerialNumberKey });
        // "licenses" is handed to the fetcher's string constructor, which prints it.
        var licenseManager = LicenseManagerFactory.GetLicenseManager<ExampleLicenseFetcher, WebSerialNumberUniqueKeyGenerator>("licenses");
        Console.WriteLine("Validate: {0}", licenseManager.Validate(new ValidateContext { ActivationKey = activationCodeKey, SerialNumber = serialNumber.SerialNumberKey, ProductKey = productKey }).Status);
        // A product key built from another partner code does not match the one inside the serial
        // number; the tests expect ProductKeyNoMatch.
        Console.WriteLine("Validate with another product key: {0}", licenseManager.Validate(new ValidateContext { ActivationKey = activationCodeKey, SerialNumber = serialNumber.SerialNumberKey, ProductKey = productKeys.GenerateProductKey(new ProductKey { PartnerCode = 8, Unique = 1 }) }).Status);
        // Byte 2 of the decrypted code holds the serial number checksum. Writing checksum + 1
        // there and re-encrypting makes a valid code for a different serial. The byte cast wraps
        // 255 to 0, which still differs. The tests expect SerialNumberCheckSumNoMatch.
        var otherSerialNumber = activationCodes.RecalculateChecksumAndEncryptActivationCode(new ActivationCode { DecryptedActivationCodeKey = EditByte(activationCode.DecryptedActivationCodeKey, 2, (byte)(activationCode.SerialNumberChecksum + 1)) });
        Console.WriteLine("Validate an activation code for another serial number: {0}", licenseManager.Validate(new ValidateContext { ActivationKey = otherSerialNumber, SerialNumber = serialNumber.SerialNumberKey }).Status);
        // The tests expect MissingData for a blank serial number; here the serial is left null.
        Console.WriteLine("Validate without a serial number: {0}", licenseManager.Validate(new ValidateContext { ActivationKey = activationCodeKey }).Status);

        // 5. Licenses, 6. HasLicense
        var laterActivationCode = activationCodes.GenerateActivationCode(new ActivationCode { SerialNumber = serialNumber, Tools = 1, Topics = (long)(Product.Qvr5 | Product.Content), ExpireDate = new DateTime(2030, 6, 30) });
        ExampleLicenseFetcher.Licenses.Add(new LicenseCodes { ActivationCode = laterActivationCode, SerialNumber = serialNumber.SerialNumberKey });
        foreach (var license in licenseManager.GetAllLicenses())
        {
            Console.WriteLine("License: {0}, tools {1}, never expires {2}, expires {3:yyyy-MM-dd}", license.Products, license.ActivationCode.Tools, license.NeverExpires, license.ExpireDate);
        }

        foreach (var license in licenseManager.GetValidLicenses())
        {
            Console.WriteLine("Valid license: {0}, tools {1}", license.Products, license.ActivationCode.Tools);
        }

        // HasLicense gives the matching License or null, so comparing with null turns it into a
        // yes/no.
        Console.WriteLine("Has a Content license: {0}", licenseManager.HasLicense(Product.Content) != null);
        // The Qvr5 flag in both codes counts as a QVR license. The tests show that Qvr250 counts
        // too and Content alone does not.
        Console.WriteLine("Has a QVR license: {0}", licenseManager.HasQvrLicense());

        // 9. Serial number bound to this machine
        var hddSerialNumber = LicenseManagerFactory.GetSerialNumberInstance<HddSerialNumberUniqueKeyGenerator>().GenerateSerialNumber(productKey);
        // Decrypting with the web-bound instance still gives back the product key, because the
        // unique key is read from the code itself.
        Console.WriteLine("Machine-bound serial number: {0} (unique key {1}, product key {2})", hddSerialNumber.SerialNumberKey, hddSerialNumber.SerialNumberUniqueKey, serialNumbers.DecryptSerialNumber(hddSerialNumber).ProductKey.EncryptedKey);

        // 7. and 8. Online activation
        var onlineActivation = LicenseManagerFactory.GetOnlineActivationInstance<ExampleActivationUrlResolver>();
        // Against the local activation server this comes back as Failure with the server's
        // message. With nothing listening at the URL, the tests expect Failure with a null
        // message.
        var activation = onlineActivation.Activate(new OnlineActivationContext { ProductKey = productKey, SerialNumber = serialNumber.SerialNumberKey, IpAddress = "127.0.0.1" });
        Console.WriteLine("Activate: {0} {1}", activation.Status, activation.Message);
        string newProductKey = null;
        // The ref argument stays null when the upgrade fails. The result is an
        // OnlineActivationResult, so Run prints its status and message.
        Run("Upgrade a WT3 license", () => onlineActivation.UpgradeWT3License(new UpgradeWizTeach3LicenseContext { Email = "user@example.com", WT3Key = "WT3-0000" }, ref newProductKey));
    }

    private static readonly ProductKeyFormatter Formatter = new ProductKeyFormatter();

    /// <summary>
    /// Converts the key text to bytes, overwrites one byte and converts it back, without touching
    /// any checksum. Callers either expect decryption to reject the result or pass it to
    /// RecalculateChecksumAndEncryptActivationCode.
    /// </summary>
    private static string EditByte(string key, int index, byte value)
    {
        var bytes = Formatter.ConvertToBytes(key);
        bytes[index] = value;
        return Formatter.ConvertToString(bytes);
    }

    /// <summary>
    /// Runs a job that may throw and prints either its result or the exception's type and message,
    /// so one failing demonstration does not end Main.
    /// </summary>
    private static void Run(string name, Func<object> job)
    {
        try
        {
            var result = job();
            // An OnlineActivationResult prints as its status and message; any other result prints
            // through its ToString.
            Console.WriteLine("{0}: {1}", name, result is OnlineActivationResult answer ? answer.Status + " " + answer.Message : result);
        }
        catch (Exception e)
        {
            Console.WriteLine("{0}: {1}: {2}", name, e.GetType().Name, e.Message);
        }
    }
}
