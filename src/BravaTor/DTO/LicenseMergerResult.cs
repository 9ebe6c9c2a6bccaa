/*
 * Output of a license merge: the licenses kept per product and those superseded.
 */
namespace BravaTor.DTO
{
    using System.Collections.Generic;

    public class LicenseMergerResult
    {
        public IList<License> ValidLicenses { get; set; }
        public IList<License> ReplacedLicenses { get; set; }
    }
}
