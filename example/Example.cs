// Plays the part of a COM client program: one KNmRmoap, called as such a program would call it.
// Start: mono example/bin/Debug/net48/Example.exe HOST PORT USER PASSWORD
using System;
using KNmRmoapBD;

namespace Example
{
  public static class Program
  {
    public static void Main(string[] args)
    {
      KNmRmoap bridge = new KNmRmoap();
      bridge.Set_Appserver(args[0], args[1]);
      object datos;
      string error;
      int resultado = bridge.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
      Console.WriteLine("ProgramLogin: " + resultado + " " + error);
      // Only 1 means a refused login. A login on a dropped channel returns 0 with a non-empty
      // error, so this check does not catch that case.
      if (resultado == 1)
      {
        bridge.Dispose();
        return;
      }
      bridge.AsignaEmpresa(new object[] { "E01" });
      Console.WriteLine("AsignaEmpresa: E01");
      int errores, registros;
      // Both are passed by ref and can come back changed. In the tests, a DBNull parametros
      // returns from AS_GetRecords as an empty string.
      object dueno = null, parametros = DBNull.Value;
      // Each line becomes one record. Records persist across sessions and runs of this program, so
      // the count printed below can exceed 2.
      bridge.AS_ApplyUpdates("empleados", "Ana Pérez\nLuis Gómez", 0, out errores, ref dueno);
      Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");
      Console.WriteLine("AS_GetProviderNames: " + bridge.AS_GetProviderNames());
      string texto = (string)bridge.AS_GetRecords("empleados", -1, out registros, 0, "", ref parametros, ref dueno);
      Console.WriteLine("AS_GetRecords: " + registros + " registros: " + texto.Replace("\n", " | "));
      // The output starts with the user and the company set above, followed by the input.
      Console.WriteLine("Generic: " + bridge.Generic(new object[] { "consulta" }, out datos) + " " + string.Join(", ", (object[])datos));
      Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
      Console.WriteLine("EjecutarSQL: " + bridge.EjecutarSQL(new object[] { "SELECT * FROM empleados" }, out datos, out error) + " " + string.Join(", ", (object[])datos));
      bridge.BuscarPathProgramaArreglo(new object[] { "NOM001", "CON002" }, "/e", "A", args[2], out datos);
      Console.WriteLine("BuscarPathProgramaArreglo: " + string.Join(", ", (object[])datos));
      Console.WriteLine("GenerarRMT: " + bridge.GenerarRMT(new object[] { "R1", "R2", "R3" }));
      bridge.ActualizarSalidas("EJEMPLO");
      Console.WriteLine("ActualizarSalidas: EJEMPLO");
      bridge.Dispose();
    }
  }
}
