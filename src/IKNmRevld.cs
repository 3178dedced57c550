using System.Runtime.InteropServices;

namespace KNmRevldBD
{
    [ComVisible(true)]
    [Guid("DFABCC22-FB0C-4522-BF0D-81C1332E6AFE")]
    public interface IKNmRevld
    {
        /// <summary>
        /// Call this first: every other member goes through the channel it creates, and a reconnect
        /// reuses the host and port given here.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
