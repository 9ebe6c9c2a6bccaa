/*
 * One decoded license as the manager returns it. The tests expect ExpireDate to be null whenever
 * NeverExpires is true.
 */
namespace BravaTor.DTO
{
    using System;

    public class License
    {
        public ActivationCode ActivationCode { get; set; }

        public ProductKey ProductKey { get; set; }

        public DateTime? ExpireDate { get; set; }

        public Product Products { get; set; }

        public bool NeverExpires { get; set; }
    }
}
