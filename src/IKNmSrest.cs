/*
 * Defines the COM-visible contract, with a fixed interface GUID, for connecting to the application
 * server, logging in, making generic calls, reading the server date and running SQL.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmSrestBD
{
    [ComVisible(true)]
    [Guid("CE2DF56E-D5B4-49C0-9D5E-C4900393352E")]
    public interface IKNmSrest
    {
        /// <summary>
        /// The implementing class creates its service channel here, and the other members need that
        /// channel.
        /// </summary>
        void Set_Appserver(string host, string port);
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
