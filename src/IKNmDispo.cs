/*
 * Declares the COM-visible contract that KNmDispo implements by forwarding each call to a remote
 * service channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmDispoBD
{
    [ComVisible(true)]
    [Guid("C9A9B614-001E-49FB-AB16-D964374B4557")]
   
    public interface IKNmDispo
    {
        /// <summary>
        /// Call this first: KNmDispo builds its channel here and keeps host and port to reconnect.
        /// </summary>
        void Set_Appserver(string host, string port);

        /// <summary>
        /// KNmDispo returns 1 with the error text when the connection fails, and keeps the input to
        /// log in again.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
                                        out object pDataOUT);

        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
