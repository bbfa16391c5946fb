/*
 * Declares two plain response shapes, one for license activation and one for validation, each with
 * a success or validity flag, an optional expiration date and a message.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

namespace prileren.Core.Services
{
    public class LicenseActivationResponse
    {
        public bool Success { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string Message { get; set; }
    }

    public class LicenseValidationResponse
    {
        public bool Valid { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string Message { get; set; }
    }
}
