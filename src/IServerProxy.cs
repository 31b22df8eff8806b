/*
 * Declares the COM-visible contract that ServerProxy implements. It covers pointing the proxy at a
 * server, logging in, generic calls, the server date, program path lookup, company assignment and
 * SQL execution. Parameters are loosely typed objects, which COM callers pass as variants.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
    [Guid("FDD66023-5B43-4EAA-B293-DF0AB5BD0AE5")]
    [ComVisible(true)]
    public interface IServerProxy
    {
        void Set_Appserver(string server, string port);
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
