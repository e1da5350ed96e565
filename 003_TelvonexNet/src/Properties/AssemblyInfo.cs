using System.Runtime.CompilerServices;

// The discovery and SSDP parts are internal; the tests take them from the container as the
// assembly's friends do.
[assembly: InternalsVisibleTo("Tests")]
