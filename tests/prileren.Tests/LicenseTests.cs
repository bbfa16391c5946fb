/*
 * Checks how the license state is derived from files in the temporary app-data folder that
 * TempAppData provides. With no saved license after the trial date the status is NoLicense. A
 * saved license whose expiry date has passed reads Expired. A refused server activation writes no
 * license file, and server validation of an expired license deletes it. A timestamp file dated
 * ahead of the clock reads ClockTampered, and every state except a valid license makes
 * IsLicenseValid false.
 */
using System;
using System.IO;
using prileren.Core;
using prileren.Core.Services;
using Xunit;

namespace prileren.Tests
{
    public class LicenseTests : TempAppData
    {
        [Fact]
        public void AfterTrialWithoutLicense_NoLicenseAndNotValid()
        {
            // This test holds only once the clock has passed Constants.TrialEndDate, so the first
            // assertion checks that condition before the status is checked.
            Assert.True(DateTime.Now >= Constants.TrialEndDate);
            Assert.Equal(LicenseStatus.NoLicense, LicenseManager.GetStatus());
            Assert.False(LicenseManager.IsLicenseValid());
            Assert.Equal("Требуется активация лицензии", LicenseManager.GetStatusDisplayText());
        }

        [Fact]
        public void SavedLicensePastExpiration_Expired()
        {
            LicenseManager.SaveCredentials("user@example.com", "saved-key", DateTime.Now.AddDays(-1));
            Assert.Equal(LicenseStatus.Expired, LicenseManager.GetStatus());
            Assert.False(LicenseManager.IsLicenseValid());
        }

        [Fact]
        public void ServerRefuses_ActivationSavesNothing_ValidationRemovesExpiredLicense()
        {
            // The async call is blocked on with Result, so any exception it throws surfaces
            // wrapped in an AggregateException.
            var result = LicenseManager.ActivateOnServerAsync("user@example.com", "password", "entered-key").Result;
            Assert.False(result.Success);
            Assert.Equal("Лицензия не найдена или отозвана", result.Message);
            Assert.False(File.Exists(AppPaths.LicenseFile));

            // The expired license is saved only after the refused activation, so the file that
            // validation removes is known to come from this call.
            LicenseManager.SaveCredentials("user@example.com", "saved-key", DateTime.Now.AddDays(-1));
            Assert.False(LicenseManager.ValidateOnServerAsync().Result);
            Assert.False(File.Exists(AppPaths.LicenseFile));
            Assert.Equal(LicenseStatus.NoLicense, LicenseManager.GetStatus());
        }

        [Fact]
        public void TimestampTwoDaysAhead_ClockTampered()
        {
            AppPaths.EnsureDirectories();
            // The "o" round-trip format writes a date two days ahead that the status check can
            // parse back exactly.
            File.WriteAllText(AppPaths.TimestampFile, DateTime.Now.AddDays(2).ToString("o"));
            Assert.Equal(LicenseStatus.ClockTampered, LicenseManager.GetStatus());
            Assert.False(LicenseManager.IsLicenseValid());
        }
    }
}
