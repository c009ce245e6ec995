/*
 * Checks that licence text is parsed by License.ParseLicense into name, modules and console
 * features, and that Validate then refuses it as Expired, InvalidVersion, Disallowed or Missing.
 * It also checks that an expired licence makes UpdateCodePermissions strip code permissions, and
 * that malformed text yields no licence at all.
 */
using System;
using EvneNo.Console.Security;
using Xunit;

// Every licence here fails one of the rules: none validates.
public class LicenseTests
{
    /// <summary>
    /// Builds licence text with Name=Test and Edition=Enterprise fixed; versions, expire and extra
    /// are spliced in as given, so an empty expire leaves a bare "Expire=" line.
    /// </summary>
    static string Text(string versions, string expire, string extra) =>
        "[MELVIZALicense]\nName=Test\n" + versions + "\nExpire=" + expire + "\nEdition=Enterprise\n" + extra;

    /// <summary>
    /// The day before the test runs, in the yyyyMMdd form that Expire takes, so the licence is
    /// already past its end.
    /// </summary>
    static readonly string Yesterday = DateTime.Today.AddDays(-1).ToString("yyyyMMdd");

    [Fact]
    public void ExpiredLicenceWithWildcardVersionsIsRefusedAndStripsPermissions()
    {
        // ALLFEATURES=Yes turns on client modules such as Console, while Reports=No in the Console
        // section still clears that one console feature.
        var license = License.ParseLicense(Text("DCVER_MIN=9.-1\nDCVER_MAX=9.-1", Yesterday, "[MELVIZAFeatureAdmin]\nALLFEATURES=Yes\n[Console]\nReports=No"));
        Assert.Equal("Test", license.Name);
        Assert.True(license.ClientModules.HasFlag(ClientModules.Console));
        Assert.False(license.ConsoleModules.HasFlag(ConsoleModules.Reports));
        Assert.Equal(LicenseValidationResult.Expired, license.Validate());

        // Even a code permission such as ManagePolicies is removed once the licence has expired.
        var permissions = new PermissionInfoCollection { new PermissionInfo<int>((int)Permission.ManagePolicies, PermissionType.Code, 1) };
        license.UpdateCodePermissions(permissions);
        Assert.Empty(permissions);
    }

    /// <summary>
    /// The rows are a minimum version of 10, a maximum version of 9.1.2, and IDFMC=No under the
    /// features section.
    /// </summary>
    [Theory]
    [InlineData("DCVER_MIN=10.0.0", "", "[MELVIZAFeatureAdmin]\nALLFEATURES=Yes", LicenseValidationResult.InvalidVersion)]
    [InlineData("DCVER_MAX=9.1.2", "", "[MELVIZAFeatureAdmin]\nALLFEATURES=Yes", LicenseValidationResult.InvalidVersion)]
    [InlineData("DCVER_MIN=9", "", "[MELVIZAFeatures]\nIDFMC=No", LicenseValidationResult.Disallowed)]
    public void LicenceBreakingARuleIsRefused(string versions, string expire, string extra, LicenseValidationResult expected)
    {
        Assert.Equal(expected, License.ParseLicense(Text(versions, expire, extra)).Validate());
    }

    [Fact]
    public void TextWithoutVersionsOrWithBadValuesIsNotALicence()
    {
        // Text with no version line, or with an Expire value that is not a yyyyMMdd date, makes
        // ParseLicense return null.
        Assert.Null(License.ParseLicense(Text("", "", "")));
        Assert.Null(License.ParseLicense(Text("DCVER_MIN=9", "tomorrow", "")));
        // A licence built with false rather than parsed from text validates as Missing.
        Assert.Equal(LicenseValidationResult.Missing, new License(false).Validate());
    }
}
