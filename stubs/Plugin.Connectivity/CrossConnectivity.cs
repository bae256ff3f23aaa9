// Stand-in for Xam.Plugin.Connectivity: the network state is what the host sets.
namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new DeviceConnectivity();

        private class DeviceConnectivity : IConnectivity
        {
            public bool IsConnected { get; set; } = true;
        }
    }
}
