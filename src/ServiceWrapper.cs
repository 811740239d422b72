using System.ServiceModel;

namespace KactusDiscovery
{
  public class ServiceWrapper<T>
  {
    /// <summary>
    /// Channel for the contract T to net.tcp://servidor:puerto/T, where servidor is the application
    /// server's host and puerto its port. The contract demands a session and there are no Windows
    /// credentials, so the binding has no security.
    /// </summary>
    public T Channel { get; private set; }

    public ServiceWrapper(string servidor, string puerto)
    {
      ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
      Channel = factory.CreateChannel();
    }
  }
}
