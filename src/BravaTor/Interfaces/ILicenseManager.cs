/*
 * Contract for listing licenses, all or only valid ones, and for validating a license context.
 */
namespace BravaTor.Interfaces
{
    using System.Collections.Generic;
    using DTO;

    public interface ILicenseManager
    {
        IList<License> GetValidLicenses();
        IList<License> GetAllLicenses();
        ValidateResult Validate(ValidateContext context);
    }
}
