/*
 * Exposes a session-based WCF service to COM clients through a class that implements both the
 * Midas.IAppServer provider calls and a set of extra operations. Each method turns COM variants
 * such as DBNull or a single value into the object[] shapes the IKNmRmoapWCF contract expects,
 * calls the shared channel in com, and rethrows failures as COMException. Set_Appserver must run
 * first to build the channel, and ProgramLogin then stores its input. Several methods rely on that
 * stored input when a connection fails: they call InicializaServer to rebuild the channel and
 * replay the login, then retry the request once. Dispose closes the channel, or aborts it if it
 * has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmRmoapBD.ServiceReference;

namespace KNmRmoapBD
{
  /// <summary>
  /// The GUIDs and ProgId in this file are the COM identities that clients bind to, so changing any
  /// of them breaks existing registrations.
  /// </summary>
  [Guid("03A251A4-BC7B-4FF9-BB1F-762880E19374")]
  [ComVisible(true)]
  public interface IAppServerBridge
  {
    /// <summary>
    /// Must be called before any other member, because every other method uses the channel it
    /// builds. Until then com is null, and the resulting NullReferenceException comes back as a
    /// COMException.
    /// </summary>
    void Set_Appserver(string pStServidor, string pStPuerto);

    /// <summary>
    /// InicializaServer treats a result of 1 as a failed login and throws p_txtError.
    /// </summary>
    int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
    
    int Generic(object pDataIN, out object pDataOUT);    
    DateTime BuscarFechaServidor();
    void ActualizarSalidas(string pStCodProg);
    void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
    int GenerarRMT(Object pDataIN);
    void AsignaEmpresa(Object pDataIN);
    int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);


  }
  
  [ClassInterface(ClassInterfaceType.AutoDual), Guid("1939737F-4A32-42E6-B640-F020A4A984DA"), ComVisible(true), ProgId("KNmRmoapBD.KNmRmoap")]
  public class KNmRmoap : IAppServerBridge, Midas.IAppServer, IDisposable
  {
    /// <summary>
    /// The channel to the service. It is null until Set_Appserver runs and is replaced on each
    /// later call.
    /// </summary>
    private IKNmRmoapWCF com;
    /// <summary>
    /// The input of the last ProgramLogin call, kept so InicializaServer can send the same login
    /// again on a new channel.
    /// </summary>
    private object g_data_in;
    private object g_data_out;
    /// <summary>
    /// Receives the error text of a replayed login, which is thrown as the COMException message
    /// when the replay returns 1.
    /// </summary>
    private string g_Txterror;
    private string g_Servidor;
    private string g_Puerto;
    /// <summary>
    /// Appended to the exception type name: directly in the AS_ methods and Generic, after two
    /// spaces elsewhere. An example is "System.TimeoutException" followed by this text.
    /// </summary>
    private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
      try
      {
        object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        // A null reply is turned into DBNull.Value, which COM marshals as a null variant rather
        // than an empty one.
        return obj == null ? DBNull.Value : obj;
      }
      catch (FaultException ex)
      {
        // A fault sent by the service keeps only its own message, without the type name that the
        // other handlers add.
        throw new COMException(ex.Message);
      }
      catch (CommunicationException)
      {
        // On a connection failure the channel is rebuilt and the login replayed, then the update
        // is sent once more. An exception from that second attempt is not caught by the handlers
        // of this try and reaches the COM caller unchanged.
        InicializaServer();
        object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        return obj == null ? DBNull.Value : obj;
      }
      catch (TimeoutException ex)
      {
        // A timeout is not retried: the server may already have applied the update.
        throw new COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
    {
      if (CommandText == null)
        CommandText = "";
      if (Params is DBNull)
        Params = "";
      // Wraps any non-array value so the contract always gets an object[]. A DBNull becomes {""}
      // after the step above, "abc" becomes {"abc"}, null becomes {null}, and an existing object[]
      // is passed through unchanged.
      object[] pArrParams = !(Params is object[]) || Params is DBNull ? new object[1] { Params } : (object[])Params;
      try
      {
        var obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArrParams, ref OwnerData);
        // On success the client always gets an empty string back in Params, whatever the service
        // wrote into pArrParams.
        Params = "";
        return obj;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException)
      {
        InicializaServer();
        var obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArrParams, ref OwnerData);
        Params = "";
        return obj;
      }
      catch (TimeoutException)
      {
        // Unlike the other methods here, a timeout is also retried after reconnecting, since a
        // read does not change server data.
        InicializaServer();
        var obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArrParams, ref OwnerData);
        Params = "";
        return obj;
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_DataRequest(string ProviderName, object Data)
    {
      object[] pArrData;
      // Data must be DBNull, null or an object[]. Any other value fails the cast before the try,
      // so that InvalidCastException reaches the caller as is and not as a COMException.
      if (!(Data is DBNull))
      {
        pArrData = (object[])Data;
      }
      else
      {
        // DBNull is sent as a one-element array holding an empty string, the same substitution
        // used by AS_GetRecords and Generic.
        pArrData = new object[1]; pArrData[0] = "";
      }
      try
      {
        return com.AS_DataRequest(ProviderName, pArrData);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException)
      {
        InicializaServer();
        return com.AS_DataRequest(ProviderName, pArrData);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_GetProviderNames()
    {
      try
      {
        return com.AS_GetProviderNames();
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException)
      {
        InicializaServer();
        return com.AS_GetProviderNames();
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
      try
      {
        return com.AS_GetParams(ProviderName, ref OwnerData);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException)
      {
        InicializaServer();
        return com.AS_GetParams(ProviderName, ref OwnerData);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
      try
      {
        return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException)
      {
        InicializaServer();
        return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    /// <summary>
    /// Execute is never retried. A broken connection is reported as a COMException with just the
    /// transport message, and no reconnect is attempted.
    /// </summary>
    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
      try
      {
        com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
    {
      try
      {
        // Stored before the call, so the input is remembered for replay even when this login fails
        // or throws.
        g_data_in = p_data_in;
        object[] params_data_in = (object[])p_data_in;
        object[] params_data_out;
        // The service returns an object[], which is handed back to COM as a single variant holding
        // the array.
        int result = com.ProgramLogin(params_data_in, out params_data_out, out p_txtError);
        p_data_out = params_data_out;
        return result;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        // Transport failures are returned rather than thrown: result 0, a boxed 0 in p_data_out,
        // and the message in p_txtError. During a replay from InicializaServer, 0 is not 1, so no
        // exception is thrown there and the caller goes on to its retry.
        p_data_out = 0;
        p_txtError = ex.Message;
        return 0;
      }
      catch (TimeoutException ex)
      {
        p_data_out = 0;
        p_txtError = ex.Message;
        return 0;
      }
      catch (Exception ex)
      {
        // Covers a p_data_in that is not an object[], because the cast above runs inside the try.
        throw new COMException(ex.Message);
      }
    }

    public int Generic(object pDataIN, out object pDataOUT)
    {
      // Runs outside the try, so an input that is neither DBNull nor an object[] escapes as an
      // InvalidCastException.
      object[] pArrDataIN = pDataIN is DBNull ? new object[1] { "" } : (object[])pDataIN;
      try
      {
          object[] pArrDataOUT;
          int result = com.Generic(pArrDataIN, out pArrDataOUT);
          pDataOUT = pArrDataOUT;
          return result;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        // Generic does not reconnect, and a dropped connection is reported with the inactivity
        // message like a timeout.
        throw new COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    /// <summary>
    /// The service's date is returned as is, with no conversion on this side. None of the methods
    /// from here to AsignaEmpresa reconnect on failure.
    /// </summary>
    public DateTime BuscarFechaServidor()
    {
      try
      {
        return com.BuscarFechaServidor();
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public void ActualizarSalidas(string pStCodProg)
    {
      try
      {
        com.ActualizarSalidas(pStCodProg);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
    {
      try
      {
        // The cast is inside the try, so a wrong input type comes back as a COMException that
        // contains the InvalidCastException type name.
        object[] pArrDataIN = (object[])pArrPrograma;
        object[] pArrDataOUT;
        com.BuscarPathProgramaArreglo(pArrDataIN, pStParams, pStTipUsua, pStCodUsua, out pArrDataOUT);
        pDataOUT = pArrDataOUT;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public int GenerarRMT(object pDataIN)
    {
      try
      {
        object[] pArrDataIN = (object[])pDataIN;
        return com.GenerarRMT(pArrDataIN);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public void AsignaEmpresa(object pDataIN)
    {
      try
      {
        object[] pArrDataIN = (object[])pDataIN;
        com.AsignaEmpresa(pArrDataIN);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
    {
      try
      {
        object[] pArrDataIN = (object[])pDataIN;
        object[] pArrDataOUT;
        int result = com.EjecutarSQL(pArrDataIN, out pArrDataOUT, out pStError);
        pDataOUT = pArrDataOUT;
        return result;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException)
      {
        InicializaServer();
        // The input is cast again because the variables declared in the try block are not in scope
        // in this catch.
        object[] pArrDataIN = (object[])pDataIN;
        object[] pArrDataOUT;
        // The second attempt runs outside this try's handlers, so any exception it throws reaches
        // the COM caller unconverted.
        int result = com.EjecutarSQL(pArrDataIN, out pArrDataOUT, out pStError);
        pDataOUT = pArrDataOUT;
        return result;
      }
      catch (TimeoutException ex)
      {
        // A timeout is not retried: the server may already have run the statement.
        throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    /// <summary>
    /// COM activation needs a public parameterless constructor. No channel is created here.
    /// </summary>
    public KNmRmoap()
    {
    }

    /// <summary>
    /// The order matters: the channel is rebuilt first so the login replay goes out on the new
    /// session. A FaultException from the replay surfaces as a COMException from inside the calling
    /// method's catch block, and the original request is then not retried.
    /// </summary>
    private void InicializaServer()
    {
      Set_Appserver(g_Servidor, g_Puerto);
      // g_data_out and g_Txterror only receive the replay's outputs. The COM caller's earlier
      // login results are left as they were.
      if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
        throw new COMException(g_Txterror);
    }

    public void Set_Appserver(string pStServidor, string pStPuerto)
    {
      g_Servidor = pStServidor;
      g_Puerto = pStPuerto;
      // Each call builds a new channel and aborts the previous one. The two values are kept so
      // InicializaServer can reconnect to the same endpoint.
      if (com != null)
        ((IClientChannel)com).Abort();
      // The wrapper is given the same server and port strings that were just stored. Its Channel
      // must also implement IClientChannel, because this class casts it to that interface to abort
      // and close it.
      com = new ServiceWrapper<IKNmRmoapWCF>(pStServidor, pStPuerto).Channel;
    }

    private void OnChannelFaulted(object sender, EventArgs e)
    {

    }

    public void Dispose()
    {
      if (com != null)
      {
        // On a faulted channel Close would throw, so that channel is aborted instead. A healthy
        // one is closed normally.
        if (((IClientChannel)com).State == CommunicationState.Faulted)
          ((IClientChannel)com).Abort();
        else
          ((IClientChannel)com).Close();
      }
    }
  }
}
