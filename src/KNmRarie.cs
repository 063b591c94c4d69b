/*
 * Exposes a COM object that forwards each call to a WCF session channel held in com and turns WCF
 * errors into COMException. Set_Appserver must run first to build the channel, then ProgramLogin.
 * Both keep their inputs in fields so InicializaServer can rebuild the channel and replay the
 * login after a transport failure. Some methods then repeat the failed call once; the rest only
 * translate the error. Variant inputs that arrive as DBNull are replaced with the one-element
 * array {""} before sending. Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using KNmRarieBD.ServiceReference;
using KactusDiscovery;
using System.Runtime.InteropServices;
using Midas;

namespace KNmRarieBD
{
    /// <summary>
    /// AutoDual generates a dual class interface, so late-bound COM clients can call every public
    /// method. The ProgId lets them create the object by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("94ABDE1F-B3DB-4F0F-9022-09F9C880220F")]
    [ProgId("KNmRarieBD.KNmRarie")]
    public class KNmRarie : IKNmRarie, IAppServer, IDisposable
    {
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // Faults are errors reported by the server, so they are passed to COM with no
                // retry. Transport failures below reconnect, log in again and repeat the call
                // once; a second failure escapes as the raw exception. A timeout is not repeated,
                // since the server may already have applied the delta.
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,out ErrorCount, ref OwnerData);         
                // A null result would reach COM as an empty Variant. DBNull.Value makes it a Null
                // Variant instead.
                return (retorno == null) ? DBNull.Value : retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // This clause must stay ahead of the CommunicationException clause. FaultException
                // derives from CommunicationException, so placed after it, a server-reported error
                // would be handled as a dropped connection and repeated.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // InicializaServer runs inside the catch, so a COMException it throws for a
                // rejected login skips the clauses below and reaches COM before the call is
                // repeated.
                InicializaServer();
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,out ErrorCount, ref OwnerData);         
                return (retorno == null) ? DBNull.Value : retorno;
            }
            catch (System.TimeoutException ex)
            {
                // The message is the exception's full type name followed directly by the
                // inactivity text, with no separator between them.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }



        /// <summary>
        /// Normalizes the COM Variants before sending: a null CommandText becomes "", and Params
        /// always reaches the service as an array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes "". Because that value is not an array, the step below then wraps it,
            // so DBNull is sent as {""}.
            if (Params is DBNull)
                Params = "";


            //"Params" si siempre debe tener al menos un elemento vacío, de lo contrario, la clase producto se bugea al intentar editar el buscador del módulo que sea
            object[] objParams;
            // An object[] is sent unchanged. Any other value is wrapped: "abc" becomes {"abc"},
            // and the "" produced above becomes {""}.
            if (Params is object[] && !(Params is DBNull))
                objParams = (object[])Params;
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }

            try
            {
                // On success, the caller's Params comes back as "" whatever the service put in
                // objParams.
                object salida = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";//Error en la clase tConsulta, si se envían Params vacíos genera excepción
                return salida;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object salida = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";//Error en la clase tConsulta, si se envían Params vacíos genera excepción
                return salida;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other provider methods, a timeout here is handled like a transport
                // failure: the channel is rebuilt, the login is replayed and the read is repeated
                // once.
                InicializaServer();
                object salida = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";//Error en la clase tConsulta, si se envían Params vacíos genera excepción
                return salida;
            }    
            catch (Exception ex)
            {
                // Reached by any other exception, including a NullReferenceException when
                // Set_Appserver has not yet created com.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }


        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast below sits outside the try, so any other
        /// type raises InvalidCastException directly rather than a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objData;
            if (!(Data is System.DBNull))
            {
                objData = (object[])Data;
            }
            else
            {
                // A DBNull request is sent as the one-element array {""}, matching the placeholder
                // used by AS_GetRecords and Generic.
                objData = new object[1];
                objData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // One repeat after reconnecting. If it fails again, the exception escapes this
                // method untranslated.
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no input, so after a transport failure it can simply reconnect and ask again.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// OwnerData travels to the service by reference, and the caller receives whatever the
        /// service returns in it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Shared error text used for timeouts, and in several methods for transport failures. The
        /// AS_ methods join it directly to the type name; the later methods put two spaces between
        /// them.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// Row is forwarded as the caller gave it, without the DBNull or array normalization
        /// applied to Params and Data.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// The only AS_ method that never repeats a call. A transport failure becomes a
        /// COMException carrying the WCF message, so the command is not sent a second time.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Null until Set_Appserver runs. Every reconnect replaces it, and all methods of this
        /// class share it.
        /// </summary>
        KNmRarieBD.ServiceReference.IKNmRarieWCF com;//Declara el objeto de comunicacion


        /// <summary>
        /// COM creation by ProgId needs a public parameterless constructor. No channel exists yet,
        /// and each method's first use of com sits inside a try, so calling before Set_Appserver
        /// yields a COMException.
        /// </summary>
        public KNmRarie()
        {
        }

        /// <summary>
        /// The last input given to ProgramLogin, replayed by InicializaServer to log the new
        /// channel in.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login, which becomes the COMException message when
        /// that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and port kept by Set_Appserver so a reconnect targets the same endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Order matters: the channel is rebuilt first, then login runs on the new session. The
        /// contract requires a session, so a new channel has no login state until then. The old
        /// channel is aborted by Set_Appserver.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // Only a result of 1 stops the reconnect. Any other value, including the 0 that
            // ProgramLogin returns when its own call hits a transport failure, lets the caller go
            // on to repeat its request.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        # region "Get_* Set_*"


        /// <summary>
        /// Also used by InicializaServer. A caller that invokes this directly gets a channel
        /// without a login and must call ProgramLogin next.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // Abort drops the old channel at once, and unlike Close it does not throw when the
            // channel has faulted.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            // com is replaced by the Channel of a new ServiceWrapper built for the given server
            // and port.
            com = new ServiceWrapper<IKNmRarieWCF>(pStServidor, pStPuerto).Channel;
        }
        #endregion
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// p_data_in must hold an object[]. The cast happens inside the try, so any other type
        /// becomes a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so the data replayed later is the latest attempted
                // login, whether or not it succeeded.
                g_data_in = p_data_in;
                object[] tmp2;

                // The returned int and the error text come from the service unchanged.
                // InicializaServer reads 1 as a rejected login.
                int retorno = com.ProgramLogin((object[])p_data_in, out tmp2, out p_txtError);
                p_data_out = tmp2;
                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Transport failures and timeouts do not throw here. They return 0, set p_data_out
                // to a boxed 0 and pass the exception message back as the error text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Any other exception, such as a bad cast of p_data_in, surfaces as a COMException
                // with only its message and no type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// A DBNull input is sent as {""}. Any other value must be an object[], because that cast
        /// runs outside the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _Array;
            if (pDataIN is DBNull)
            {
                _Array = new object[1];
                _Array[0] = "";
            }
            else
            {
                _Array = (object[])pDataIN;
            }

            try
            {
                object[] AuxVar;
                int salida = com.Generic(_Array, out AuxVar);
                pDataOUT = AuxVar;
                return salida;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // No reconnect here: a transport failure and a timeout both become the inactivity
                // message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime as is. Errors are translated with no reconnect, and the
        /// message joins type name and text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the program code to the service. Its error handling matches BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast sits inside the try, so a wrong type becomes
        /// a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] salida;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out salida);
                pDataOUT = salida;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's int unchanged. pDataIN must be an object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards pDataIN as an object[]. Error handling matches the other methods that do not
        /// reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }


        /// <summary>
        /// pStError is filled by the service and returned together with its int result and the
        /// output array.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] tmp;
                int salida = com.EjecutarSQL((object[])pDataIN, out tmp, out pStError);
                pDataOUT = tmp;
                return salida;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Transport failures reconnect and retry once. A second failure escapes as the
                // raw exception, not as a COMException. A timeout is not retried, since the server
                // may still run or have run the statement.
                InicializaServer();
                object[] tmp;
                // The same pDataIN is sent again over the new, logged-in channel.
                int salida = com.EjecutarSQL((object[])pDataIN, out tmp, out pStError);
                pDataOUT = tmp;
                return salida;
            }            
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Does nothing if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                // Close on a faulted channel throws, so a faulted channel is aborted and any other
                // is closed normally.
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }
}
