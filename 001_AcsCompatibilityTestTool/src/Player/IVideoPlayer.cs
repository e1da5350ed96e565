namespace AcsCompatibilityTestTool.Player
{
    /// <summary>
    /// Interface for video playing
    /// </summary>
    public interface IVideoPlayer
    {
        /// <summary>
        /// The player executable path is passed in, so no location is assumed here.
        /// </summary>
        void PlayOutputFiles(string telvonexFilePlayerPath, string fileLocation);
    }
}
