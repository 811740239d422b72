/*
 * Tests what the bridge does when its server session has been dropped, and how it converts DBNull
 * inputs. Each recovery test makes its bridges before Servidor.Reiniciar and calls them only
 * afterwards, so the call under test is the first one on a dropped channel. Reads recover by
 * reconnecting and replaying the last login. Most other calls surface the inactivity text inside a
 * COMException.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRmoapBD.Tests
{
  // The bridge's recovery and conversion rules. A restart of the stand-in drops every session: the
  // first call on an old channel then raises TimeoutException under Mono.
  public class ReglasTests : IClassFixture<Servidor>, IDisposable
  {
    /// <summary>
    /// The text the bridge is expected to put in the COMException when it does not recover a call.
    /// </summary>
    private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    private readonly Servidor servidor;

    public ReglasTests(Servidor servidor)
    {
      this.servidor = servidor;
    }

    public void Dispose()
    {
      servidor.Cerrar();
    }

    [Fact]
    public void RecoveryReconnectsAndReplaysTheLogin()
    {
      KNmRmoap lectura = servidor.Cliente();
      int registros, errores;
      object dueno = null, parametros = DBNull.Value;
      lectura.AS_ApplyUpdates("recuperados", "r1", 0, out errores, ref dueno);
      servidor.Reiniciar();
      // This read succeeds on the old channel only if the bridge reconnected and logged in again
      // as ana.
      Assert.Equal("r1", lectura.AS_GetRecords("recuperados", -1, out registros, 0, "", ref parametros, ref dueno));
    }

    [Fact]
    public void NoRecoveryGivesTheInactivityMessage()
    {
      // Eight bridges, one per call under test, because only the first call after the restart
      // meets the dropped channel.
      KNmRmoap[] clientes = { servidor.Cliente(), servidor.Cliente(), servidor.Cliente(), servidor.Cliente(), servidor.Cliente(), servidor.Cliente(), servidor.Cliente(), servidor.Cliente() };
      int errores;
      object dueno = null, parametros = "ejecutado", salida;
      string error;
      servidor.Reiniciar();
      Assert.Contains(Inactividad, Assert.Throws<COMException>(() => clientes[0].AS_GetProviderNames()).Message);
      Assert.Contains(Inactividad, Assert.Throws<COMException>(() => clientes[1].AS_DataRequest("x", new object[0])).Message);
      Assert.Contains(Inactividad, Assert.Throws<COMException>(() => clientes[2].AS_GetParams("x", ref dueno)).Message);
      Assert.Contains(Inactividad, Assert.Throws<COMException>(() => clientes[3].AS_RowRequest("x", 0, 0, ref dueno)).Message);
      Assert.Contains(Inactividad, Assert.Throws<COMException>(() => clientes[4].Generic(new object[0], out salida)).Message);
      Assert.Throws<COMException>(() => clientes[5].AS_Execute("ejecuciones", "", ref parametros, ref dueno));
      // A fresh bridge finds no Params stored for ejecuciones, so the failed AS_Execute was not
      // sent again after the restart.
      Assert.Null(servidor.Cliente().AS_GetParams("ejecuciones", ref dueno));
      // An update or statement that timed out may have been applied already, so it is not resent.
      Assert.Contains(Inactividad, Assert.Throws<COMException>(() => clientes[6].AS_ApplyUpdates("sin_reenvio", "s1", 0, out errores, ref dueno)).Message);
      Assert.Contains(Inactividad, Assert.Throws<COMException>(() => clientes[7].EjecutarSQL(new object[] { "SELECT * FROM recuperados" }, out salida, out error)).Message);
    }

    [Fact]
    public void RefusedReplayGivesTheServerText()
    {
      KNmRmoap cliente = servidor.Cliente();
      int registros;
      object datos, dueno = null, parametros = DBNull.Value;
      string error;
      // The replay after the restart resends this refused login, with its empty password.
      cliente.ProgramLogin(new object[] { "ana", "" }, out datos, out error);
      servidor.Reiniciar();
      // The refusal text from the replayed login becomes the exception message, not the inactivity
      // text.
      Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => cliente.AS_GetRecords("recuperados", -1, out registros, 0, "", ref parametros, ref dueno)).Message);
    }

    [Fact]
    public void ProgramLoginOnADroppedChannelReturnsTheError()
    {
      KNmRmoap cliente = servidor.Cliente();
      object datos;
      string error;
      servidor.Reiniciar();
      // The test expects ProgramLogin to report a dropped channel through its error text while
      // still returning 0.
      Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "secreta" }, out datos, out error));
      Assert.NotEmpty(error);
    }

    [Fact]
    public void DBNullInputsReachTheServerAsOneEmptyItem()
    {
      KNmRmoap cliente = servidor.Cliente("rosa");
      object salida;
      Assert.Equal(1, cliente.AS_DataRequest("x", DBNull.Value));
      Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
      // The result is the user rosa, a null company because AsignaEmpresa was never called, and
      // the single item as an empty string.
      Assert.Equal(new object[] { "rosa", null, "" }, salida);
    }
  }
}
