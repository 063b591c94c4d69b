// The desktop client's part: dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using KNmRarieBD;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            // What the client's CreateObject("KNmRarieBD.KNmRarie") gives it on Windows.
            using (KNmRarie appServer = new KNmRarie())
            {
                // Must come before ProgramLogin: the tests expect a KNmRarie that never had
                // Set_Appserver called to throw a COMException on its first call.
                appServer.Set_Appserver(args[0], args[1]);
                // owner and parametros are passed by ref to the provider calls below; owner starts
                // as null and parametros as DBNull.Value.
                object datos, filas, owner = null, parametros = DBNull.Value;
                string error;
                int retorno = appServer.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + retorno + " " + error);
                if (retorno != 0)
                    return;
                Console.WriteLine("BuscarFechaServidor: " + appServer.BuscarFechaServidor());

                appServer.EjecutarSQL(new object[] { "create table empleados(codigo, nombre)" }, out filas, out error);
                // Each inner array is one row, with its values in column order; 1L matches the
                // 64-bit integers that SQLite hands back.
                object[] nuevas = { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } };
                int errores;
                appServer.AS_ApplyUpdates("empleados", nuevas, -1, out errores, ref owner);
                int cuenta;
                // Count -1 means no limit, and a null CommandText reads the whole table. The
                // result is an object[] of rows, each row an object[], which is why the loop below
                // casts it twice.
                filas = appServer.AS_GetRecords("empleados", -1, out cuenta, 0, null, ref parametros, ref owner);
                foreach (object[] fila in (object[])filas)
                    Console.WriteLine(string.Join(" | ", fila));
            }
        }
    }
}
