// Stand-in for Squirrel's ReleaseEntry (one release of the application the updater knows of):
// only the version App.xaml.cs reads.
using NuGet;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public ReleaseEntry(SemanticVersion version)
        {
            Version = version;
        }

        public SemanticVersion Version { get; }
    }
}
