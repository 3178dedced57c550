/*
 * Exposes a WCF service to COM clients: each public member converts the loosely typed COM
 * arguments into the arrays the service contract expects, calls the shared channel in com and
 * returns the result. Errors are turned into COMException, and no COM caller sees a WCF exception
 * type. Several members handle a CommunicationException by calling InicializaServer and retrying
 * once; AS_GetRecords and Progreso also do so on TimeoutException. InicializaServer rebuilds the
 * channel from the host and port saved by Set_Appserver. It then replays the input of the last
 * ProgramLogin call, so ProgramLogin must have run before any reconnect can restore the server
 * session.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmRevldBD.ServiceReference;

namespace KNmRevldBD
{
    /// <summary>
    /// AutoDual makes COM generate a dual class interface from the public members, so clients can
    /// bind early or late; the ProgId is the name COM clients use to create the object.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("1644CFFE-02C5-4BE7-90C5-A2332AB8E708")]
    [ProgId("KNmRevldBD.KNmRevld")]
    public class KNmRevld : IKNmRevld, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so any earlier call fails with a NullReferenceException,
        /// which each member's last catch turns into a COMException; Set_Appserver and Dispose
        /// treat it as an IClientChannel.
        /// </summary>
        private IKNmRevldWCF com;
        /// <summary>
        /// Appended directly after the exception type name in the AS_ members and Generic, and
        /// after two spaces in the later members, so the two groups produce slightly different
        /// error text.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KNmRevld() { }

        /// <summary>
        /// Forwards to the service; a null result becomes DBNull.Value, which COM interop marshals
        /// as a null variant rather than an empty object reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return retorno == null ? DBNull.Value : retorno;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException and is caught first, so a
                // fault raised by the service reports only its message and never triggers a
                // reconnect.
                throw new COMException(ex.Message);
            }
            #region
            catch (CommunicationException ex)
            {
                // Reconnects and retries once; the retry runs inside the catch block, so if it
                // throws, that exception reaches the caller unwrapped instead of going through the
                // later catches.
                InicializaServer();
                var retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return retorno == null ? DBNull.Value : retorno;

            }
            catch (TimeoutException ex)
            {
                // No retry: the server may already have applied the delta.
                throw new COMException(ex.GetType().FullName + Message);
            }
            #endregion
            catch (Exception ex)
            {
                // Any other failure, including a null channel, is reported as the exception type
                // name followed directly by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call, because the contract takes a string and an
        /// object[] where COM may pass null, DBNull or a single value.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull becomes "" and is then wrapped below, so Params = DBNull reaches the service
            // as { "" }.
            if (Params is DBNull)
            {
                Params = "";
            }

            // An object[] is passed through as is, and any other value is wrapped: Params = 5
            // becomes { 5 }, and Params = { a, b } stays { a, b }.
            object[] arrParams;
            if (Params is object[] && !(Params is DBNull))
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1] { Params };
            }

            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Whatever the service returns through the ref array is discarded, and the
                // caller's Params is set to "".
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            #region
            catch (CommunicationException ex)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates, a timeout here also triggers a reconnect and one retry.
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            #endregion
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]; DBNull is sent as { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] arrData;
            if (!(Data is DBNull))
            {
                // This cast sits outside the try, so a Data value that is not an array reaches the
                // caller as an InvalidCastException rather than a COMException.
                arrData = (object[])Data;
            }
            else
            {
                arrData = new object[1] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrData);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            #region
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            #endregion
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_DataRequest: one reconnect and retry on a dropped connection,
        /// and a COMException with the inactivity text on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            #region
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            #endregion
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards OwnerData by ref, so the service's changes to it reach the COM caller; the
        /// error handling matches AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            #region
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            #endregion
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded unconverted as object; the error handling matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            #region
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            #endregion
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No member of this group retries; a CommunicationException is reported by its message
        /// only, and Params and OwnerData pass straight through by ref.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Saved only so that InicializaServer can replay the login after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output and error text of a replayed login; nothing else reads them except
        /// the error check in InicializaServer.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        string g_host, g_port;

        /// <summary>
        /// Stores the input before calling the service, so even a failed login leaves it available
        /// for replay by InicializaServer.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A value that is not an array throws InvalidCastException here, and the last
                // catch reports it as a COMException.
                object[] laux = (object[])p_data_in;
                object[] d_out;
                int resultado = com.ProgramLogin(laux, out d_out, out p_txtError);
                p_data_out = d_out;

                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A dropped connection or a timeout does not throw here: the caller gets 0, an
                // error text and a boxed 0 instead of an array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }

        }

        /// <summary>
        /// pDataIN must be DBNull or an object[]; DBNull is sent as { "" }, and the cast outside
        /// the try lets an InvalidCastException reach the caller directly.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] laux;
            if (pDataIN is DBNull)
            {
                laux = new object[1] { "" };
            }
            else
            {
                laux = (object[])pDataIN;
            }
            try
            {
                object[] d_out;
                int resultado = com.Generic(laux, out d_out);
                pDataOUT = d_out;

                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects: both connection and timeout failures are reported with
                // the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Has no retry; every failure except a service fault is reported as the type name, two
        /// spaces and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Error handling matches BuscarFechaServidor, with no retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try, so a non-array pArrPrograma becomes a COMException naming
        /// InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            
            try
            {
                object[] laux = (object[])pArrPrograma;
                object[] d_out;
                com.BuscarPathProgramaArreglo(laux, pStParams, pStTipUsua, pStCodUsua, out d_out);
                pDataOUT = d_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer unchanged; the error handling matches
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            
            try
            {
                object[] laux = (object[])pDataIN;
                return com.GenerarRMT(laux);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Same pattern as GenerarRMT but with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            
            try
            {
                object[] laux = (object[])pDataIN;
                com.AsignaEmpresa(laux);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Retries once after a dropped connection but never after a timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            
            try
            {
                object[] laux = (object[])pDataIN;
                object[] d_out;
                int resultado = com.EjecutarSQL(laux, out d_out, out pStError);
                pDataOUT = d_out;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            #region
            catch (CommunicationException ex)
            {
                InicializaServer();
                // The cast is repeated because the locals declared in the try block are out of
                // scope in the catch.
                object[] laux = (object[])pDataIN;
                object[] d_out;
                int resultado = com.EjecutarSQL(laux, out d_out, out pStError);
                pDataOUT = d_out;
                return resultado;
            }
            catch (TimeoutException ex)
            {
                // No retry: the server may already have executed the statement.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            #endregion
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like ProgramLogin, connection and timeout failures return 0 with the error text and a
        /// boxed 0 in pDataOut instead of throwing.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] laux = (object[])pDataIn;
                object[] d_out;
                int resultado = com.Procesar(laux, out d_out, out pStError);
                pDataOut = d_out;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Retries once after a reconnect for both a dropped connection and a timeout.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] laux = (object[])pDataIn;
                object[] d_out;
                int resultado = com.Progreso(laux, out d_out, out pStError);
                pDataOut = d_out;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            #region
            catch (CommunicationException ex)
            {
                InicializaServer();
                object[] laux = (object[])pDataIn;
                object[] d_out;
                int resultado = com.Progreso(laux, out d_out, out pStError);

                pDataOut = d_out;
                return resultado;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object[] laux = (object[])pDataIn;
                object[] d_out;
                int resultado = com.Progreso(laux, out d_out, out pStError);
               
                pDataOut = d_out;
                return resultado;
                
            }
            #endregion
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds the channel, then replays the last login on it. A return of 1 from ProgramLogin
        /// raises a COMException carrying its error text. Any other value lets the caller retry,
        /// including the 0 that ProgramLogin returns when the connection fails again.
        /// </summary>
        private void InicializaServer()
        {
            // Runs with whatever host and port the last Set_Appserver call stored.
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) { throw new COMException(g_Txterror); }
        }

        //Server
        public void Set_Appserver(string host, string port)
        {
            // Stored before the new channel is built, so a later reconnect reuses exactly these
            // values.
            g_host = host;
            g_port = port;
            // Release the channel being replaced, which a reconnect finds faulted or dropped.
            (com as IClientChannel)?.Abort();
            // The new channel replaces the field, so every member uses it from the next call on.
            com = new ServiceWrapper<IKNmRevldWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel cannot be closed cleanly, so it is aborted. For any other state, Close
        /// is tried first, and Abort releases the channel if Close fails with a connection or
        /// timeout error.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                IClientChannel channel = (IClientChannel)this.com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    try
                    {
                        channel.Close();
                    }
                    catch (CommunicationException)
                    {
                        channel.Abort();
                    }
                    catch (TimeoutException)
                    {
                        channel.Abort();
                    }
                }
            }
        }
    }
}
