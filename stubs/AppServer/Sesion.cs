// Stand-in for the application server's operations: one Sesion per connection, over the server's
// in-memory SQLite database. A row is an object[]; a set of rows is an object[] of rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmRarieBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    class Sesion : IKNmRarieWCF
    {
        readonly Servidor servidor;
        readonly SqliteConnection db;
        internal bool Conectado;
        string empresa = "";

        public Sesion(Servidor servidor)
        {
            this.servidor = servidor;
            db = servidor.Db;
        }

        // Runs sql with values bound to ?1, ?2, ...; returns the rows it selected, SQL NULL as null.
        internal static object[] Ejecutar(SqliteConnection db, string sql, params object[] valores)
        {
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < valores.Length; i++)
                    cmd.Parameters.AddWithValue("?" + (i + 1), valores[i] ?? DBNull.Value);
                List<object> filas = new List<object>();
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        object[] fila = new object[r.FieldCount];
                        r.GetValues(fila);
                        filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                    }
                return filas.ToArray();
            }
        }

        static string Tabla(string provider)
        {
            return "\"" + provider.Replace("\"", "\"\"") + "\"";
        }

        object[] Columnas(string provider)
        {
            return Ejecutar(db, "select name from pragma_table_info(?1)", provider).Select(f => ((object[])f)[0]).ToArray();
        }

        // "?1, ?2, ...", one parameter a value.
        static string Marcas(object[] valores)
        {
            return string.Join(", ", valores.Select((v, i) => "?" + (i + 1)));
        }

        // The rows of the provider's table whose first column is one of the keys.
        object[] BuscarFilas(string provider, object[] claves)
        {
            return Ejecutar(db, "select * from " + Tabla(provider) + " where " + Tabla((string)Columnas(provider)[0]) + " in (" + Marcas(claves) + ")", claves);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Conectado = pDataIN.Length == 2 && Equals(pDataIN[0], servidor.Usuario) && Equals(pDataIN[1], servidor.Clave);
            pDataOUT = Conectado ? new object[] { pDataIN[0] } : new object[0];
            pStError = Conectado ? "" : "Usuario o clave incorrectos";
            return Conectado ? 0 : 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Ejecutar(db, (string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Ejecutar(db, CommandText);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecutar(db, "insert into " + Tabla(ProviderName) + " values (" + Marcas(fila) + ")", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return ErrorCount == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Ejecutar(db, string.IsNullOrEmpty(CommandText) ? "select * from " + Tabla(ProviderName) : CommandText);
            if (Count >= 0)
                filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Ejecutar(db, "select name from sqlite_master where type = 'table' order by name").Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return BuscarFilas(ProviderName, new[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return BuscarFilas(ProviderName, Data);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar(db, "insert into salidas values (?1, ?2)", pStCodProg, DateTime.Now);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = (string)pDataIN[0];
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => (object)(empresa + "/" + codigo + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }
    }
}
