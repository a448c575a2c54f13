namespace PrinoVo.Interfaces
{
    /// <summary>
    /// What the shared app asks of the platform head, through the DependencyService.
    /// </summary>
    public interface IPlatformSpecificCode
    {
        /// <summary>
        /// The address of a file shipped in the app's assets.
        /// </summary>
        string BuildAssetsPath(string file);

        /// <summary>
        /// The version name of the installed app.
        /// </summary>
        string GetVersion();
    }
}
