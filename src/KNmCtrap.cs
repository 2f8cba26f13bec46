/*
 * Lets COM clients call a session-based WCF service: KNmCtrap implements IKNmCtrap and IAppServer
 * by forwarding each call over the channel held in com, casting variant arguments to the object
 * arrays the service contract expects and rethrowing most failures as COMException. Set_Appserver
 * must run before any call, because it builds the channel and stores the two values that
 * reconnects reuse, and ProgramLogin stores its input for the same purpose. On a
 * CommunicationException, several methods call InicializaServer, which repeats Set_Appserver and
 * ProgramLogin with the stored values and then retries the call once. Dispose closes the channel,
 * or aborts it if it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KNmCtrapBD.ServiceReference;
using KactusDiscovery;

namespace KNmCtrapBD
{
     /// <summary>
     /// COM creates the class through this ProgId with the parameterless constructor, so the object
     /// has no channel until the client calls Set_Appserver.
     /// </summary>
     [ComVisible(true)]
     [ClassInterface(ClassInterfaceType.AutoDual)] //implemento una interfaz directamente, con el siguiente ClassInterfaceType.AutoDual
     [Guid("EBFB4702-FA22-44B5-B5A1-8B727E8F905D")]
     [ProgId("KNmCtrapBD.KNmCtrap")]

     public class KNmCtrap : IKNmCtrap, IAppServer, IDisposable
    {
        /// <summary>
        /// Client channel created by Set_Appserver. While it is null, a service call fails with a
        /// NullReferenceException, which the general catch of each method turns into a
        /// COMException.
        /// </summary>
        private IKNmCtrapWCF com;
        /// <summary>
        /// Text appended to the exception type name when a channel or timeout failure is reported
        /// as inactivity instead of being retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region AppServer

        /// <summary>
        /// Forwards the delta to the service. A FaultException keeps only the service message, a
        /// CommunicationException triggers a single reconnect and retry, and other errors carry the
        /// exception type name.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object aObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller gets a null variant rather
                // than an empty object reference.
                if (aObj == null) { return System.DBNull.Value; } else { return aObj; }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The retry runs inside the catch block, outside the try. If it fails a second
                // time, the raw WCF exception propagates instead of a COMException, and a failed
                // re-login throws the COMException from InicializaServer.
                InicializaServer();
                object aObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (aObj == null) { return System.DBNull.Value; } else { return aObj; }
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is not retried, since the service may already have applied the delta;
                // the caller receives the inactivity message instead.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // The type name and message are joined without a separator. For example, an
                // InvalidCastException gives "System.InvalidCastException" immediately followed by
                // its message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises the variant arguments into the array shape the contract takes, fetches the
        /// records, and reconnects and retries once on either a communication failure or a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (Object.ReferenceEquals(CommandText, null))
            {
                CommandText = "";
            }
            if (Params is System.DBNull) { Params = ""; }          //nullables -> added check for any System.DBNull case


            Object[] arrParams;
            // An array is passed through unchanged, and any other value is wrapped. For example, a
            // DBNull Params becomes "" above and is sent as a one-element array [""].
            if (Params is object[])
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new Object[1];
                arrParams[0] = Params;
            }

            try
            {
                object aObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params is overwritten with "" after the call, so values the service
                // writes back into arrParams are not returned through Params.
                Params = "";
                return aObj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                object aObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return aObj;
            }
            catch (System.TimeoutException ex)
            {
                // Unlike the other AppServer methods, a timeout here also reconnects and repeats
                // the read.
                InicializaServer();
                object aObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return aObj;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends a data request with Data as an object array, substituting [""] when the caller
        /// passes DBNull.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try so that the retry in the CommunicationException handler can
            // reuse the array already built.
            object[] arrParams = null;

            try
            {
                if (!(Data is System.DBNull))
                {
                    // A value that is neither DBNull nor an object array throws
                    // InvalidCastException here, inside the try, so the caller receives it as a
                    // COMException carrying the type name.
                    arrParams = (object[])Data;
                }
                else
                {
                    arrParams = new Object[1];
                    arrParams[0] = "";
                }
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnects and sends the same arrParams once more, with no further error
                // handling around the retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the provider list from the service, with the same single reconnect and retry on
        /// a communication failure.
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
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the parameter request. OwnerData is passed by ref, so any value the service
        /// writes back reaches the COM caller.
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
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a row request, reconnecting and retrying once on a communication failure.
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
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Runs the command on the service. Unlike the other AppServer methods, a
        /// CommunicationException is not retried; it is rethrown with its own message.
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Logs in on the current channel and returns the service's result code. InicializaServer
        /// treats a result of 1 as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // The input is stored before the call, even if the login then fails, so that
            // InicializaServer can replay the same login after a reconnect.
            g_data_in = p_data_in;
            try
            {
                // The cast is inside the try, so a non-array input reaches the general catch as a
                // COMException.
                object[] p_alEntrada = (object[])p_data_in;
                Object[] p_alSalida;
                int aObj = com.ProgramLogin(p_alEntrada, out p_alSalida, out p_txtError);
                p_data_out = p_alSalida;
                return aObj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection loss or timeout during login is returned as result 1, a failed login,
                // with the message in p_txtError rather than thrown, so InicializaServer abandons
                // its retry with that message.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Unlike most other methods, this message carries no exception type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards a generic request. A DBNull input is replaced by [""] and any other input must
        /// be an object array.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] p_alEntrada;
            if (pDataIN is System.DBNull)
            {
                p_alEntrada = new Object[1];
                p_alEntrada[0] = "";
            }
            else
            {
                // This cast is outside the try, so a non-array input throws InvalidCastException
                // directly instead of a COMException.
                p_alEntrada = (object[])pDataIN;
            }

            try
            {
                Object[] p_alSalida;
                int aObj = com.Generic(p_alEntrada, out p_alSalida);
                pDataOUT = p_alSalida;
                return aObj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Channel failures are not retried here. Both communication failures and timeouts
                // report the inactivity Message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. From here on, errors join the type name and message
        /// with two spaces, for example "System.TimeoutException  " followed by Message.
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the program code to the service and returns nothing. Channel failures are
        /// reported as inactivity without reconnecting.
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts the program array, calls the service, and copies the service's output array into
        /// the variant pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] p_alEntrada = (object[])pArrPrograma;
                Object[] p_alSalida;

                com.BuscarPathProgramaArreglo(p_alEntrada, pStParams, pStTipUsua, pStCodUsua, out p_alSalida);
                pDataOUT = p_alSalida;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the input array and returns the service's integer result. There is no retry on
        /// channel failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] p_alEntrada = (object[])pDataIN;
                return com.GenerarRMT(p_alEntrada);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the input array to the service with no return value. There is no retry on channel
        /// failure.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] p_alEntrada = (object[])pDataIN;
                com.AsignaEmpresa(p_alEntrada);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the request on the service and returns its result code, output array and error
        /// text. It reconnects and retries once on a communication failure.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            try
            {
                object[] p_alEntrada = (object[])pDataIN;
                Object[] p_alSalida;
                int aObj = com.EjecutarSQL(p_alEntrada, out p_alSalida, out pStError);
                pDataOUT = p_alSalida;
                return aObj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                
                // The locals declared in the try are out of scope in this handler, so the input is
                // cast again for the retry.
                object[] p_alEntrada = (object[])pDataIN;
                Object[] p_alSalida;
                
                int aObj = com.EjecutarSQL(p_alEntrada, out p_alSalida, out pStError);
                pDataOUT = p_alSalida;
                return aObj;
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is not retried, since the server may already have run the SQL.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the object without a channel. The client must call Set_Appserver before any
        /// other method.
        /// </summary>
        public KNmCtrap()
        {
            
        }

        /// <summary>
        /// Rebuilds the channel and the server-side session by replaying Set_Appserver and
        /// ProgramLogin with the stored values. It depends on both having been called earlier on
        /// this instance.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // ProgramLogin returns 1 on a failed login and also on its own communication or
            // timeout failure, so both cases stop the caller's retry here.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // Raised inside the caller's catch block, so it reaches the COM client in place of
                // the original exception.
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Replay state for InicializaServer. g_data_in is set by ProgramLogin, and the values stay
        /// in the instance until they are overwritten.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the outputs of the replayed login and are not read anywhere else in this
        /// class.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Stores both values for later reconnects and replaces com with a new channel built from
        /// them. The old channel is simply replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            com = new ServiceWrapper<IKNmCtrapWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Releases the channel if one was created. Close on a faulted WCF channel throws, so a
        /// faulted channel is aborted instead.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
    }
}
