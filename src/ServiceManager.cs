using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace ToolboxAnalyzer {
    /// <summary>
    /// The Remoting channels of the two processes: the administrator helper serves ServiceAdmin,
    /// the main process reaches it through Activator.GetObject.
    /// </summary>
    public static class ServiceManager {
        public const string ServiceName = "ToolboxAnalyzerServiceAdmin";

        public static void RegisterServiceAdmin() {
            ChannelServices.RegisterChannel(new TcpServerChannel(11113), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(ServiceAdmin), ServiceName, WellKnownObjectMode.Singleton);
        }

        public static void RegisterClientChannel() {
            ChannelServices.RegisterChannel(new TcpClientChannel(), false);
        }
    }
}
