namespace EvneNo.Console.Security
{
    /// <summary>
    /// License Loader
    /// </summary>
    public interface ILicenseLoader
    {
        /// <summary>
        /// Loads the license
        /// </summary>
        /// <returns>License.</returns>
        License LoadLicense();
    }
}
