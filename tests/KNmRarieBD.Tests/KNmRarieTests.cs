/*
 * Drives KNmRarie end to end against an in-process Servidor, covering login and its rejection, SQL
 * with bound values and SQLite errors, the provider calls over one table, the general calls, and
 * recovery after the server goes down. xUnit builds a new instance of the class for each test, so
 * every test gets its own server, in-memory database and KNmRarie, and Dispose stops that server.
 * Timeouts are produced by cutting the client channel's OperationTimeout to one second while the
 * server holds each reply for two. Restarts reuse the same port, so the address the client stored
 * stays valid.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmRarieBD;
using Xunit;

namespace KNmRarieBD.Tests
{
    // Each test starts the stand-in application server on a free loopback port and goes through
    // KNmRarie as the desktop client does.
    public class KNmRarieTests : IDisposable
    {
        /// <summary>
        /// Message text the tests expect in the COMException after a call times out or the
        /// connection is reset.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado";
        Servidor servidor = new Servidor();
        readonly KNmRarie app = new KNmRarie();
        /// <summary>
        /// Both are passed by ref; nada stands in for the Params argument of AS_Execute.
        /// </summary>
        object owner = null, nada = null;

        public KNmRarieTests()
        {
            // Port 0 lets the OS pick a free port, which is then read back through Port for the
            // client.
            servidor.Start(0, "admin", "secreto");
            app.Set_Appserver("localhost", servidor.Port.ToString());
        }

        public void Dispose()
        {
            servidor.Stop();
        }

        int Login(string clave, out object datos, out string error)
        {
            return app.ProgramLogin(new object[] { "admin", clave }, out datos, out error);
        }

        void Login()
        {
            object datos;
            string error;
            Assert.Equal(0, Login("secreto", out datos, out error));
        }

        // The server runs the call and holds its reply past the client's timeout.
        void TardaEnResponder()
        {
            // Reaches the private field com of KNmRarie by reflection and casts it to
            // IContextChannel. If that field is renamed, GetValue throws and every test that calls
            // this method fails. One second is shorter than the two-second Demora set below, so
            // the call times out even though the server runs it.
            object com = typeof(KNmRarie).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
            ((IContextChannel)com).OperationTimeout = TimeSpan.FromSeconds(1);
            servidor.Demora = TimeSpan.FromSeconds(2);
        }

        void Reiniciar(string clave)
        {
            // The new Servidor has an empty database and no logged-in sessions. Stop resets the
            // old connections, so the client's channel fails on its next call. Passing a different
            // clave lets a test make the client's renewed login fail.
            int port = servidor.Port;
            servidor.Stop();
            servidor = new Servidor();
            servidor.Start(port, "admin", clave);
        }

        [Fact]
        public void ProgramLogin_AceptaLaClaveYLasLlamadasFallanSinSesion()
        {
            object datos;
            string error;
            // A KNmRarie without Set_Appserver throws. The server's fault text for a call before
            // login reaches the client as the COMException message.
            Assert.Throws<COMException>(() => new KNmRarie().Generic(new object[0], out datos));
            COMException sinLogin = Assert.Throws<COMException>(() => app.BuscarFechaServidor());
            Assert.Contains("ProgramLogin", sinLogin.Message);

            Assert.Equal(1, Login("mala", out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Equal(0, Login("secreto", out datos, out error));
            Assert.Equal(new object[] { "admin" }, datos);
        }

        [Fact]
        public void EjecutarSQL_UsaParametrosYDevuelveElErrorDeSQLite()
        {
            Login();
            object filas;
            string error;
            app.EjecutarSQL(new object[] { "create table t(a, b)" }, out filas, out error);
            // Values after the SQL text bind to ?1 and ?2. For example, 5 comes back as 5L because
            // SQLite returns integers as Int64.
            app.EjecutarSQL(new object[] { "insert into t values (?1, ?2)", 5, "x" }, out filas, out error);
            Assert.Equal(0, app.EjecutarSQL(new object[] { "select a, b from t" }, out filas, out error));
            Assert.Equal(new object[] { new object[] { 5L, "x" } }, filas);

            // A SQL error is reported through the return value 1 and the SQLite message in error,
            // not as an exception.
            Assert.Equal(1, app.EjecutarSQL(new object[] { "selec 1" }, out filas, out error));
            Assert.Contains("syntax error", error);

            TardaEnResponder();
            // The server runs the insert before holding the reply, so the client sees a timeout
            // while the row is stored.
            COMException demora = Assert.Throws<COMException>(() => app.EjecutarSQL(new object[] { "insert into t values (6, 'y')" }, out filas, out error));
            Assert.Contains(Inactividad, demora.Message);
            servidor.Demora = TimeSpan.Zero;
            app.EjecutarSQL(new object[] { "select count(*) from t where a = 6" }, out filas, out error);
            // A count of exactly 1 shows that the timed-out insert ran once and was not repeated.
            Assert.Equal(new object[] { new object[] { 1L } }, filas);
        }

        [Fact]
        public void LlamadasDeProveedor_GuardanYLeenLaMismaTabla()
        {
            Login();
            app.AS_Execute("t", "create table t(codigo, nombre)", ref nada, ref owner);
            int errores;
            object[] filas = { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } };
            Assert.Equal(DBNull.Value, app.AS_ApplyUpdates("t", filas, -1, out errores, ref owner));
            Assert.Equal(0, errores);
            Assert.NotEqual(DBNull.Value, app.AS_ApplyUpdates("t", new object[] { new object[] { 3L } }, -1, out errores, ref owner));
            Assert.Equal(1, errores);

            int cuenta;
            object parametros = DBNull.Value;
            Assert.Equal(filas, app.AS_GetRecords("t", -1, out cuenta, 0, null, ref parametros, ref owner));
            Assert.Equal(2, cuenta);
            // The test expects parametros to come back as an empty string although DBNull.Value
            // went in.
            Assert.Equal("", parametros);

            // salidas is created by Servidor.Start; the names come sorted and joined by commas.
            Assert.Equal("salidas,t", app.AS_GetProviderNames());
            Assert.Equal(new object[] { "codigo", "nombre" }, app.AS_GetParams("t", ref owner));
            Assert.Equal(filas[1], app.AS_RowRequest("t", 2L, 0, ref owner));
            Assert.Equal(new[] { filas[0] }, app.AS_DataRequest("t", new object[] { 1L }));
            // DBNull.Value as the key list is expected to match no rows.
            Assert.Empty((object[])app.AS_DataRequest("t", DBNull.Value));

            TardaEnResponder();
            Assert.Throws<COMException>(() => app.AS_ApplyUpdates("t", new object[] { new object[] { 3L, "Eva" } }, -1, out errores, ref owner));
            servidor.Demora = TimeSpan.Zero;
            // Row 3 is expected once: the earlier [3L] insert failed, and the timed-out one still
            // ran on the server.
            Assert.Single((object[])app.AS_DataRequest("t", new object[] { 3L }));
        }

        [Fact]
        public void LlamadasGenerales_LleganAlServidor()
        {
            Login();
            object salida;
            string error;
            Assert.Equal(2, app.Generic(new object[] { "a", 7 }, out salida));
            Assert.Equal(new object[] { "a", 7 }, salida);
            // Server and test share the machine clock, so a window of one minute either side is
            // enough.
            Assert.InRange(app.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(3, app.GenerarRMT(new object[] { 1, 2, 3 }));

            app.ActualizarSalidas("NM001");
            app.EjecutarSQL(new object[] { "select programa from salidas" }, out salida, out error);
            Assert.Equal(new object[] { new object[] { "NM001" } }, salida);

            app.AsignaEmpresa(new object[] { "EMP1" });
            app.BuscarPathProgramaArreglo(new object[] { "NM001" }, "", "", "", out salida);
            // The company set by AsignaEmpresa stays in the connection's session and prefixes each
            // path: "EMP1" + "/" + "NM001" + ".exe".
            Assert.Equal(new object[] { "EMP1/NM001.exe" }, salida);
        }

        [Fact]
        public void ConexionCaida_ReconectaEnLasLlamadasQueReintentan()
        {
            Login();
            Reiniciar("secreto");
            object salida;
            // After the restart, Generic is expected to fail with the inactivity message instead
            // of reconnecting.
            COMException caida = Assert.Throws<COMException>(() => app.Generic(new object[0], out salida));
            Assert.Contains(Inactividad, caida.Message);

            int cuenta;
            object parametros = new object[] { "" };
            Assert.Equal(new object[] { new object[] { 7L } }, app.AS_GetRecords("", -1, out cuenta, 0, "select 7", ref parametros, ref owner));
            Assert.Equal("", parametros);

            Reiniciar("otra");
            string error;
            COMException rechazo = Assert.Throws<COMException>(() => app.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
            // With the password changed to otra, the renewed login with the earlier credentials is
            // rejected, and the login error becomes the exception message.
            Assert.Equal("Usuario o clave incorrectos", rechazo.Message);
        }

        [Fact]
        public void Dispose_AbortaElCanalQueFalloYCierraElAbierto()
        {
            Login();
            Reiniciar("secreto");
            object salida;
            Assert.Throws<COMException>(() => app.Generic(new object[0], out salida));
            // Dispose after the failed call is expected not to throw. The same instance is then
            // pointed at the server again and can log in, and after the second Dispose, calls
            // throw a COMException.
            app.Dispose();

            app.Set_Appserver("localhost", servidor.Port.ToString());
            Login();
            app.Dispose();
            Assert.Throws<COMException>(() => app.Generic(new object[0], out salida));
        }
    }
}
