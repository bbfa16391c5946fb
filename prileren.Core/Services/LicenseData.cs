/*
 * Holds a license's email, key, and optional expiry and last-validation times as plain properties.
 */
using System;

namespace prileren.Core.Services
{
    public class LicenseData
    {
        public string Email { get; set; }
        public string Key { get; set; }
        public DateTime? Expiration { get; set; }
        public DateTime? LastValidated { get; set; }
    }
}
