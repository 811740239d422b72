using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmRmoapBD;
using Xunit;

// Mono's configuration reading, which every new ServiceHost and channel does, is not safe across threads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmRmoapBD.Tests
{
  // Hosts the application server stand-in in this process on a free loopback port.
  public class Servidor : IDisposable
  {
    public readonly int Puerto;
    private ServiceHost host;
    private readonly List<KNmRmoap> clientes = new List<KNmRmoap>();

    public Servidor()
    {
      TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
      libre.Start();
      Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
      libre.Stop();
      host = AppServer.Servicio.Abrir(Puerto);
    }

    // A bridge as a COM client uses it: Set_Appserver, then ProgramLogin.
    public KNmRmoap Cliente(string usuario = "ana", string clave = "secreta")
    {
      KNmRmoap cliente = new KNmRmoap();
      clientes.Add(cliente);
      cliente.Set_Appserver("localhost", Puerto.ToString());
      object datos;
      string error;
      cliente.ProgramLogin(new object[] { usuario, clave }, out datos, out error);
      return cliente;
    }

    // Ends the sessions of the clients made so far: the host serves only a few at a time.
    public void Cerrar()
    {
      clientes.ForEach(cliente => cliente.Dispose());
      clientes.Clear();
    }

    // Drops every session: the host is closed and a new one opened on the same port.
    public void Reiniciar()
    {
      host.Close();
      host = AppServer.Servicio.Abrir(Puerto);
    }

    public void Dispose()
    {
      host.Close();
    }
  }
}
