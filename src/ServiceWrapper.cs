using System.ServiceModel;

namespace KactusDiscovery
{
  public class ServiceWrapper<T>
  {
    /// <summary>
    /// Channel for the contract T to net.tcp://valueA:valueB/T, where valueA is the application
    /// server's host and valueB its port. The contract demands a session and there are no Windows
    /// credentials, so the binding has no security.
    /// </summary>
    public T Channel { get; private set; }

    public ServiceWrapper(string valueA, string valueB)
    {
      ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
      Channel = factory.CreateChannel();
    }
  }
}
