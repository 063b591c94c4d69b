using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel of contract T to the application server: a net.tcp session with no
    /// security, at net.tcp://{server}:{port}/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + ":" + port + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
