/*
 * Exposes a remote service to COM clients: each public method forwards its arguments over a WCF
 * channel typed as IKNmSrestWCF and rethrows failures as COMException. Set_Appserver has to run
 * first, since it creates the channel and records the host and port, and ProgramLogin then records
 * its login input. InicializaServer uses those saved values to rebuild the channel and log in
 * again. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL then retry once after a communication
 * error or timeout, while AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest
 * retry only after a communication error. Dispose closes the channel, or aborts it if it has
 * faulted.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmSrestBD.ServiceReference;

namespace KNmSrestBD
{
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    [Guid("7F30106B-F776-4AC1-8BC9-6A8FD110383D"),
    ProgId("KNmSrestBD.KNmSrest")]
    public class KNmSrest : IKNmSrest, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. It is also cast to IClientChannel to read its state and
        /// to close or abort it.
        /// </summary>
        IKNmSrestWCF com;
        /// <summary>
        /// Fixed text asking the user to log in again after inactivity. The catch blocks that do
        /// not retry put it after the exception type name, in place of the exception's own message.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Holds the last login input given to ProgramLogin, so that InicializaServer can replay
        /// the same login on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the outputs of a replayed login. Nothing in this class reads them except the
        /// error text in g_Txterror.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        private string g_host;
        private string g_port;

        ///Trata de conectar nuevamente con el servidor y si despues de realizar el proceso de conectar nuevamente falla error
        private void InicializaServer()
        {
            // Set_Appserver aborts the current channel and builds a new one from the saved host
            // and port, so the login below runs on a fresh session.
            Set_Appserver(g_host, g_port);
            // Only a return of 1 counts as failure. ProgramLogin returns 1 when the login itself
            // hits a communication error or timeout, so a server that is still unreachable
            // surfaces here as a COMException carrying that error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// A null result is returned as DBNull.Value, which COM receives as a Null variant rather
        /// than an empty reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its handler must come first.
            // Otherwise a fault reported by the service would trigger a reconnect and a repeated
            // update instead of being passed to the caller.
            try
            {
                object miResul = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (miResul == null) ? DBNull.Value : miResul;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException) 
            {
                // The reconnect and the single retry run inside the catch block. Anything they
                // throw is not caught by the sibling handlers, so it reaches the caller unwrapped
                // rather than as a COMException.
                InicializaServer();
                object miResul = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (miResul == null) ? DBNull.Value : miResul;
            }
            catch (TimeoutException) 
            {
                InicializaServer();
                object miResul = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (miResul == null) ? DBNull.Value : miResul;
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string instead of a null command text.
            if (CommandText == null)
                CommandText = "";

            // The parameters always travel as an object[]. A DBNull becomes { "" }, a single value
            // such as 5 becomes { 5 }, and an existing object[] is passed on unchanged.
            if (Params is DBNull)
                Params = "";

            object[] miParams;
            if (Params is object[])
                miParams = (object[])Params;
            else
            {
                miParams = new object[1];
                miParams[0] = Params;
            }

            try
            {
                object miResul = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref miParams, ref OwnerData);
                // Params is reset to "" after the call, so values the service returns in miParams
                // never reach the caller.
                Params = "";
                return miResul;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException) 
            {
                // The retry reuses miParams, which was built before the try, so the reconnected
                // call sends the same parameters.
                InicializaServer();
                object miResul = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref miParams, ref OwnerData);
                Params = "";
                return miResul;
            }
            catch (TimeoutException) 
            {
                InicializaServer();
                object miResul = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref miParams, ref OwnerData);
                Params = "";
                return miResul;
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so a value of any
        /// other type throws InvalidCastException directly instead of a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] miDataValue;

            if (!(Data is DBNull))
                miDataValue = (object[])Data;
            else
            {
                miDataValue = new object[1];
                miDataValue[0] = "";
            }

            try
            {
                return this.com.AS_DataRequest(ProviderName, miDataValue);
            }
            catch(FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                // Only a communication error triggers a reconnect and one retry. A timeout here is
                // reported with the fixed inactivity message.
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, miDataValue);
            }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                // Reconnects and asks once more. This method takes no arguments, so a repeated
                // call cannot send different input.
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                // OwnerData is passed by ref to the retry as well, so the caller sees whatever the
                // successful attempt put there.
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                // Same pattern as AS_GetParams: one retry after reconnecting, and only for
                // communication errors.
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No failure is retried. A communication error passes through its own message,
                // while a timeout gets the fixed inactivity message.
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e) { throw new COMException(e.Message); }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public void Set_Appserver(string host, string port)
        {
            // These values are stored so InicializaServer can rebuild the channel after a dropped
            // connection. The channel being replaced is aborted first, so a reconnect does not leak it.
            g_host = host;
            g_port = port;
            // On the first call there is no channel yet. On later calls the old channel is cast to
            // IClientChannel so that it can be aborted.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The new channel comes from a ServiceWrapper built from the given host and port. The
            // existing comment above explains why host and port are stored.
            this.com = new ServiceWrapper<IKNmSrestWCF>(host, port).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast and before the call, so InicializaServer
                // replays it even if this login fails.
                g_data_in = p_data_in;
                // Within the try, a non-array input throws InvalidCastException, and the final
                // handler turns it into a COMException.
                object[] miDataValue = (object[])p_data_in;
                object[] miDataValueOut;
                // The service's return code is passed back unchanged. Only InicializaServer reads
                // it, and it treats 1 as failure.
                int miResul = this.com.ProgramLogin(miDataValue, out miDataValueOut, out p_txtError);
                p_data_out = miDataValueOut;
                return miResul;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e)
            {
                // Out parameters must be assigned before returning, so a boxed 0 stands as the
                // output. The method then reports failure through the return value of 1 and the
                // error text instead of throwing.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e) { throw new COMException(e.Message); }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] miDataValueIN;

            // A DBNull input is sent as { "" }. Any other value must be an object[], and that cast
            // happens outside the try.
            if (pDataIN is DBNull)
            {
                miDataValueIN = new object[1];
                miDataValueIN[0] = "";
            }
            else
                miDataValueIN = (object[])pDataIN;

            try
            {
                object[] miDataValueOut;
                // Generic does not retry. Connection failures and timeouts both become a
                // COMException with the fixed inactivity message.
                int miResul = this.com.Generic(miDataValueIN, out miDataValueOut);
                pDataOUT = miDataValueOut;
                return miResul;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's date and time. The error messages here separate the
                // exception type name from the text with two spaces.
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Failures are not retried and are wrapped the same way as in BuscarFechaServidor.
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Here the cast sits inside the try, so a non-array argument is reported as a
                // COMException whose text begins with the InvalidCastException type name.
                object[] miDataValueIN = (object[])pArrPrograma;
                object[] miDataValueOut;
                this.com.BuscarPathProgramaArreglo(miDataValueIN, pStParams, pStTipUsua, pStCodUsua, out miDataValueOut);
                pDataOUT = miDataValueOut;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        /// <summary>
        /// Casts the input to object[] and returns the service's integer result as is, with no
        /// reconnect.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] miDataValueIN = (object[])pDataIN;
                return this.com.GenerarRMT(miDataValueIN);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        /// <summary>
        /// Forwards the array to the service. No value is returned, and a failure is only ever
        /// reported by an exception.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] miDataValueIN = (object[])pDataIN;
                this.com.AsignaEmpresa(miDataValueIN);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException e) { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // A failed cast here is caught by the last handler, not the retry handlers, so bad
                // input is not resent.
                object[] miDataValueIN = (object[])pDataIN;
                object[] miDataValueOut;
                int miResul = this.com.EjecutarSQL(miDataValueIN, out miDataValueOut, out pStError);
                pDataOUT = miDataValueOut;
                return miResul;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (CommunicationException)
            {
                // After reconnecting, the input is cast again because miDataValueIN from the try
                // is out of scope in this block. The second attempt's outputs are the ones
                // returned.
                InicializaServer();
                object[] miDataValueIN = (object[])pDataIN;
                object[] miDataValueOut;
                int miResul = this.com.EjecutarSQL(miDataValueIN, out miDataValueOut, out pStError);
                pDataOUT = miDataValueOut;
                return miResul;
            }
            catch (TimeoutException)
            {
                // Timeouts are retried the same way as communication errors. Both retry blocks
                // send the same pDataIN.
                InicializaServer();
                object[] miDataValueIN = (object[])pDataIN;
                object[] miDataValueOut;
                int miResul = this.com.EjecutarSQL(miDataValueIN, out miDataValueOut, out pStError);
                pDataOUT = miDataValueOut;
                return miResul;
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// A faulted WCF channel cannot be closed without throwing, so it is aborted instead. A
        /// healthy channel is closed normally, which lets the session end cleanly.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                    ((IClientChannel)com).Close();
            }
        }
        #endregion
    }
}
