// Stand-in for the phone's system resources (the platform's styles): an empty dictionary, which
// Xamarin.Forms' Application asks for when it starts.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DaltaDor.Host
{
    public class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
