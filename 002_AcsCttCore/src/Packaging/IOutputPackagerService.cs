/*
 * Packages a run's output using its locations; it is called before the run's directory is removed.
 */
using System.Threading.Tasks;
using AcsCtt.Core.Location;

namespace AcsCtt.Core.Packaging
{
    internal interface IOutputPackagerService
    {
        Task PackageAsync(Locations locations);
    }
}
