/*
 * Contract for reading stored license codes, either all of them or one account's.
 */
namespace BravaTor.Interfaces
{
    using System.Collections.Generic;
    using DTO;

    public interface ILicenseFetcher
    {
        IList<LicenseCodes> GetLicenses();

        IList<LicenseCodes> GetAccountLicenses(int accountId);
    }
}
