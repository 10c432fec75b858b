using System.ServiceModel;

namespace KactusDiscovery
{
    // Crea el canal de sesión WCF hacia el servidor de aplicaciones
    // valueA: equipo del servidor, valueB: puerto TCP
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
            Channel = factory.CreateChannel();
        }
    }
}
