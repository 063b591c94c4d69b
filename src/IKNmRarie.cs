/*
 * Declares the COM-visible interface, under a fixed GUID, that COM clients call to pick the server
 * endpoint, log in, send generic requests, read the server date, resolve program paths and run
 * SQL. Arguments are typed object so Variants can pass through.
 */
using System;
using System.Runtime.InteropServices;
using Midas;



namespace KNmRarieBD
{
    [Guid("3F77895B-790C-43D9-920A-EDEA147C665E")]
    [ComVisible(true)]
    public interface IKNmRarie
    {        
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);        
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
