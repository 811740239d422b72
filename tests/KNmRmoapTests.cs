using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRmoapBD.Tests
{
  /// <summary>
  /// IClassFixture gives every test in this class the same Servidor, so the host and its static
  /// data outlive single tests.
  /// </summary>
  public class KNmRmoapTests : IClassFixture<Servidor>, IDisposable
  {
    private readonly Servidor servidor;

    public KNmRmoapTests(Servidor servidor)
    {
      this.servidor = servidor;
    }

    public void Dispose()
    {
      servidor.Cerrar();
    }

    [Fact]
    public void ProgramLoginAcceptsAndRefuses()
    {
      // The fixture's own login here sends an empty password and is refused, so this bridge starts
      // with no session before the two explicit logins.
      KNmRmoap cliente = servidor.Cliente("ana", "");
      object datos;
      string error;
      Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
      Assert.Equal("Usuario o clave no válidos", error);
      Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "secreta" }, out datos, out error));
      Assert.Equal(new object[] { "ana" }, datos);
      Assert.Equal("", error);
    }

    [Fact]
    public void ApplyUpdatesThenGetRecords()
    {
      KNmRmoap cliente = servidor.Cliente();
      int errores, registros;
      object dueno = null, parametros = DBNull.Value;
      Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("clientes", "uno\ndos\ntres", 0, out errores, ref dueno));
      Assert.Equal(0, errores);
      // Contains rather than Equal, because other tests add providers to the same shared
      // dictionary.
      Assert.Contains("clientes", ((string)cliente.AS_GetProviderNames()).Split(','));
      // Count 2 keeps the first two of the three records, "uno\ndos". The ref Params, passed in as
      // DBNull.Value, is expected back as an empty string.
      Assert.Equal("uno\ndos", cliente.AS_GetRecords("clientes", 2, out registros, 0, null, ref parametros, ref dueno));
      Assert.Equal(2, registros);
      Assert.Equal("", parametros);
    }

    [Fact]
    public void ExecuteThenGetParams()
    {
      KNmRmoap cliente = servidor.Cliente();
      object parametros = "desde=2026", dueno = null;
      cliente.AS_Execute("facturas", "UPDATE", ref parametros, ref dueno);
      Assert.Equal("desde=2026", cliente.AS_GetParams("facturas", ref dueno));
    }

    [Fact]
    public void RowRequestReturnsTheRecordAtRow()
    {
      KNmRmoap cliente = servidor.Cliente();
      int errores;
      object dueno = null;
      cliente.AS_ApplyUpdates("filas", "a\nb\nc", 0, out errores, ref dueno);
      // Row is a zero-based index into the provider's records: after "a\nb\nc", row 1 is "b".
      Assert.Equal("b", cliente.AS_RowRequest("filas", 1, 0, ref dueno));
    }

    [Fact]
    public void DataRequestCountsTheData()
    {
      Assert.Equal(3, servidor.Cliente().AS_DataRequest("datos", new object[] { 1, "x", 2.5 }));
    }

    [Fact]
    public void GenericAfterAsignaEmpresa()
    {
      KNmRmoap cliente = servidor.Cliente("luis");
      cliente.AsignaEmpresa(new object[] { "E01" });
      object salida;
      Assert.Equal(2, cliente.Generic(new object[] { "a", 7 }, out salida));
      Assert.Equal(new object[] { "luis", "E01", "a", 7 }, salida);
    }

    [Fact]
    public void BuscarFechaServidorGivesTheServerClock()
    {
      // Server and test share one clock in this process, so one minute either way is ample.
      Assert.InRange(servidor.Cliente().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidasReachesTheServer()
    {
      servidor.Cliente("eva").ActualizarSalidas("NOM001");
      // Salidas can be read directly because the host runs in this process. Each entry is
      // user:program.
      Assert.Contains("eva:NOM001", AppServer.Servicio.Salidas);
    }

    [Fact]
    public void BuscarPathProgramaArregloGivesEachProgramsPath()
    {
      object salida;
      servidor.Cliente().BuscarPathProgramaArreglo(new object[] { "NOM001", "CON002" }, "-x", "A", "ana", out salida);
      Assert.Equal(new object[] { "NOM001.exe -x", "CON002.exe -x" }, salida);
    }

    [Fact]
    public void GenerarRMTCountsTheInput()
    {
      Assert.Equal(2, servidor.Cliente().GenerarRMT(new object[] { "r1", "r2" }));
    }

    [Fact]
    public void EjecutarSQLSelectsAProvider()
    {
      KNmRmoap cliente = servidor.Cliente();
      int errores;
      object dueno = null, salida;
      string error;
      cliente.AS_ApplyUpdates("ventas", "v1\nv2", 0, out errores, ref dueno);
      Assert.Equal(2, cliente.EjecutarSQL(new object[] { "select * from ventas" }, out salida, out error));
      Assert.Equal(new object[] { "v1", "v2" }, salida);
      Assert.Equal("", error);
      Assert.Equal(-1, cliente.EjecutarSQL(new object[] { "DELETE FROM ventas" }, out salida, out error));
      Assert.Equal("Sentencia no soportada", error);
    }

    [Fact]
    public void ServerFaultBecomesCOMException()
    {
      int registros;
      object parametros = DBNull.Value, dueno = null;
      COMException ex = Assert.Throws<COMException>(() => servidor.Cliente().AS_GetRecords("nadie", -1, out registros, 0, "", ref parametros, ref dueno));
      Assert.Equal("Proveedor desconocido: nadie", ex.Message);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
      KNmRmoap cliente = servidor.Cliente();
      cliente.Dispose();
      // After Dispose, a call fails as a COMException whose message names ObjectDisposedException.
      Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[0])).Message);
    }
  }
}
