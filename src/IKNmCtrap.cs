/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KNmCtrap implements;
 * KNmCtrap forwards each method to the matching WCF service operation, and Set_Appserver must be
 * called first because it creates the channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmCtrapBD
{
    [Guid("02593B67-11C9-4640-B6A2-3FFBD7D4DF87")]
    [ComVisible(true)]
    public interface IKNmCtrap
    {
        void Set_Appserver(string valueA, string valueB);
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
