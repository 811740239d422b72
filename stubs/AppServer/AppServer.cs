// Stand-in for the application server, which is not had here: a console program that hosts the
// bridge's IKNmRmoapWCF contract on net.tcp://localhost:PORT/IKNmRmoapWCF, one service instance
// per session, with the providers' records kept in memory for all sessions.
// Start: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using KNmRmoapBD.ServiceReference;

namespace AppServer
{
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
  public class Servicio : IKNmRmoapWCF
  {
    private static readonly Dictionary<string, List<string>> proveedores = new Dictionary<string, List<string>>();
    private static readonly Dictionary<string, object> parametros = new Dictionary<string, object>();
    public static readonly List<string> Salidas = new List<string>();
    private string usuario;
    private object empresa;

    public static void Main(string[] args)
    {
      Abrir(int.Parse(args[0]));
      Console.WriteLine("Servidor de aplicaciones escuchando en net.tcp://localhost:" + args[0] + "/IKNmRmoapWCF");
      Thread.Sleep(Timeout.Infinite);
    }

    public static ServiceHost Abrir(int puerto)
    {
      ServiceHost host = new ServiceHost(typeof(Servicio));
      host.AddServiceEndpoint(typeof(IKNmRmoapWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/IKNmRmoapWCF");
      host.Open();
      return host;
    }

    private void Sesion()
    {
      if (usuario == null)
        throw new FaultException("Sesión no iniciada");
    }

    private List<string> Proveedor(string nombre)
    {
      Sesion();
      lock (proveedores)
      {
        List<string> registros;
        if (!proveedores.TryGetValue(nombre, out registros))
          throw new FaultException("Proveedor desconocido: " + nombre);
        return registros.ToList();
      }
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
      Sesion();
      lock (proveedores)
      {
        if (!proveedores.ContainsKey(ProviderName))
          proveedores[ProviderName] = new List<string>();
        proveedores[ProviderName].AddRange(Convert.ToString(Delta).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
      }
      ErrorCount = 0;
      return null;
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
      List<string> registros = Proveedor(ProviderName);
      if (Count != -1)
        registros = registros.Take(Count).ToList();
      RecsOut = registros.Count;
      return string.Join("\n", registros);
    }

    public object AS_DataRequest(string ProviderName, object[] Data)
    {
      Sesion();
      return Data.Length;
    }

    public object AS_GetProviderNames()
    {
      Sesion();
      lock (proveedores)
        return string.Join(",", proveedores.Keys);
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
      Sesion();
      object valor;
      lock (parametros)
        return parametros.TryGetValue(ProviderName, out valor) ? valor : null;
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
      return Proveedor(ProviderName)[Convert.ToInt32(Row)];
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
      Sesion();
      lock (parametros)
        parametros[ProviderName] = Params;
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      pDataOUT = null;
      if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
      {
        pStError = "Usuario o clave no válidos";
        return 1;
      }
      usuario = (string)pDataIN[0];
      pDataOUT = new object[] { usuario };
      pStError = "";
      return 0;
    }

    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
      Sesion();
      pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
      return pDataIN.Length;
    }

    public DateTime BuscarFechaServidor()
    {
      Sesion();
      return DateTime.Now;
    }

    public void ActualizarSalidas(string pStCodProg)
    {
      Sesion();
      string salida = usuario + ":" + pStCodProg;
      lock (Salidas)
        Salidas.Add(salida);
      Console.WriteLine("Salida: " + salida);
    }

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
    {
      Sesion();
      pDataOUT = pArrPrograma.Select(codigo => (object)(codigo + ".exe " + pStParams)).ToArray();
    }

    public int GenerarRMT(object[] pDataIN)
    {
      Sesion();
      return pDataIN.Length;
    }

    public void AsignaEmpresa(object[] pDataIN)
    {
      Sesion();
      empresa = pDataIN[0];
    }

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      Sesion();
      Match sentencia = Regex.Match(Convert.ToString(pDataIN[0]), @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
      if (!sentencia.Success)
      {
        pDataOUT = null;
        pStError = "Sentencia no soportada";
        return -1;
      }
      pDataOUT = Proveedor(sentencia.Groups[1].Value).ToArray<object>();
      pStError = "";
      return pDataOUT.Length;
    }
  }
}
