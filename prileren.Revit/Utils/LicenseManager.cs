/*
 * Forwards each license query unchanged to the core license manager and adds no logic of its own.
 */
using System;
using prileren.Core.Services;

namespace prileren.Revit.Utils;

/// <summary>
/// Ревит-обёртка над статическим LicenseManager.
/// </summary>
public static class LicenseManager
{
    public static bool IsLicenseValid() => Core.Services.LicenseManager.IsLicenseValid();

    public static LicenseStatus GetStatus() => Core.Services.LicenseManager.GetStatus();

    public static string GetStatusDisplayText() => Core.Services.LicenseManager.GetStatusDisplayText();

    public static DateTime? GetExpirationDate() => Core.Services.LicenseManager.GetExpirationDate();
}
