/*
 * Contract for combining a list of licenses into a single merge result.
 */
using System.Collections.Generic;
using BravaTor.DTO;

namespace BravaTor.Interfaces
{
    public interface ILicenseMerger
    {
        LicenseMergerResult Merge(IList<License> licenses);
    }
}
