/*
 * Exposes a WCF application-server channel to COM clients. Each method of Midas.IAppServer and
 * IServerProxy unwraps COM variants into the object arrays that IServerWcfContract takes, calls
 * the channel held in com, and converts the exceptions it catches into COMException. Set_Appserver
 * must run first, because it creates that channel and records the server and port. ProgramLogin
 * records its input, so InicializaServer can rebuild the channel from the saved server and port
 * and log in again with the same data. Some methods reconnect through InicializaServer after a
 * connection failure or timeout and retry once; others only report the error.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using AppServerBridge.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace AppServerBridge
{
    /// <summary>
    /// AutoDual generates a class interface with the public members, so COM clients can bind early
    /// to the class as well as to IServerProxy. The ProgId is the name that late-bound clients use
    /// to create it.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KSlMvalhBD.KSlMvalh")]
    [Guid("47A6E36D-D1B6-4F89-A827-23753DBC4150")]
    [ComVisible(true)]
    public class ServerProxy : Midas.IAppServer, IServerProxy, IDisposable
    {
        /// <summary>
        /// Spanish text saying the inactivity time was exceeded and the user must log in again. It
        /// is appended to the exception type name when a timeout or communication failure is
        /// reported, for example "System.TimeoutException" + Message.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Stays null until Set_Appserver runs, and each later call to it replaces the channel. The
        /// code casts this object to IClientChannel, so it must also implement that interface or
        /// the cast throws InvalidCastException.
        /// </summary>
        private IServerWcfContract com;
        /// <summary>
        /// Set by ProgramLogin before the server call, so the input of the latest login attempt is
        /// kept even if that login fails. InicializaServer replays it.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login in InicializaServer. No other code in this class
        /// reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login. It becomes the COMException message when
        /// that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Saved by Set_Appserver, together with g_port, so InicializaServer can build a new
        /// channel to the same endpoint.
        /// </summary>
        private string g_server;
        private string g_port;

        /// <summary>
        /// Creates no channel. A call made before Set_Appserver hits a null com inside its try
        /// block, so the general catch reports a NullReferenceException as a COMException.
        /// </summary>
        public ServerProxy()
        {
        }

        /// <summary>
        /// A transport failure triggers one reconnect and a single retry; the retry is not guarded,
        /// so a second failure escapes as a plain .NET exception. A timeout reconnects and is
        /// reported without a retry. A null result becomes DBNull.Value because COM callers expect
        /// a variant, not a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object l_Respuesta;
            try
            {
                l_Respuesta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (l_Respuesta == null)
                    return DBNull.Value;
                else
                    return l_Respuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first. Otherwise a server-side fault would trigger a reconnect and retry instead
                // of reaching the caller with its own message unchanged.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                // Rebuilds the channel and logs in again before the retry. If the replayed login
                // returns 1, its COMException leaves this method and the delta is not sent.
                InicializaServer();
                l_Respuesta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (l_Respuesta == null)
                    return DBNull.Value;
                else
                    return l_Respuesta;
            }
            catch (TimeoutException ex3)
            {
                // The server may already have applied the delta, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + Message);
            }
            catch (Exception ex1)
            {
                // The type name and message are joined with no separator, for example
                // "System.InvalidCastException" directly followed by the message text.
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
                                               string CommandText, ref object Params, ref object OwnerData)
        {
            // The WCF call is given an empty string rather than null for a missing command text.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            object[] pDataIN;
            // The contract takes object[], so any non-array value is wrapped in a one-element
            // array and an array is passed through as is. For example, DBNull becomes "" on the
            // line above and then [""] here.
            if ((!(Params is object[])) || (Params is DBNull))
            {
                pDataIN = new object[1];
                pDataIN[0] = Params;
            }
            else
                pDataIN = (object[])Params;

            object lResultado;
            try
            {
                lResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
                // After a successful call, the caller's ref Params is set to "". Values the server
                // returns through the ref array pDataIN are therefore not copied back to the
                // caller.
                Params = "";
                return lResultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                InicializaServer();
                // The retry runs outside any try block, so a second failure reaches the caller as
                // the original .NET exception.
                lResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
                Params = "";
                return lResultado;
            }
            catch (TimeoutException ex3)
            {
                // Unlike the other methods, a timeout here also leads to a reconnect and one
                // retry. The request is resent rather than reported.
                InicializaServer();
                lResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
                Params = "";
                return lResultado;
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        public object AS_DataRequest(String ProviderName, object Data)
        {
            object[] pDataIN;
            // Any value other than DBNull is cast straight to object[]. A non-array value throws
            // InvalidCastException before the try block, so it is not converted to a COMException.
            if (!(Data is DBNull))
                pDataIN = (object[])Data;
            else
            {
                pDataIN = new object[1];
                pDataIN[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                InicializaServer();
                // One reconnect and one retry. A failure in the retry is not caught here.
                return com.AS_DataRequest(ProviderName, pDataIN);
            }
            catch (TimeoutException ex3)
            {
                // A timeout is reported without a reconnect or a retry. The channel stays as it is
                // for the next call.
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Same pattern as AS_DataRequest: a connection failure leads to a reconnect and
                // one unguarded retry, and a timeout becomes a COMException.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex3)
            {
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + ex1.Message);
            }

        }

        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref through the channel, so the caller receives whatever
                // the server writes back into it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex3)
            {
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is sent as given, with no DBNull or array conversion. Only the operation
                // contract's known type object[] is declared for it.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex3)
            {
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No failure leads to a reconnect or retry here. A connection failure is reported
                // with its own message and no type name.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.Message);
            }
            catch (TimeoutException ex3)
            {
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call so InicializaServer can replay this login after a
                // reconnect.
                g_data_in = p_data_in;
                object[] lArrObj;
                // A p_data_in that is not an object[] throws InvalidCastException. The general
                // catch reports it with the message only, without the type name.
                int l_res = com.ProgramLogin((object[])p_data_in, out lArrObj, out p_txtError);
                p_data_out = lArrObj;
                return l_res;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                // A connection failure or timeout is returned as result 0, with p_data_out set to
                // 0 and the error text in p_txtError, instead of being thrown. InicializaServer
                // treats only 1 as a failed login, so this path passes through it without an
                // exception.
                p_data_out = 0;
                p_txtError = ex2.Message;

                return 0;
            }
            catch (TimeoutException ex3)
            {
                p_data_out = 0;
                p_txtError = ex3.Message;
                return 0;
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lArrCast;
            // DBNull becomes the one-element array [""], and any other value is cast to object[].
            // A non-array value throws before the try block.
            if (!(pDataIN is DBNull))
                lArrCast = (object[])pDataIN;
            else
            {
                lArrCast = new object[1];
                lArrCast[0] = "";
            }
            try
            {
                object[] lArrObj;
                int l_res = com.Generic(lArrCast, out lArrObj);
                pDataOUT = lArrObj;
                return l_res;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                // No method from here to AsignaEmpresa reconnects or retries. Connection failures
                // and timeouts both become a COMException with the inactivity text.
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + Message);
            }
            catch (TimeoutException ex3)
            {
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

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
            catch (CommunicationException ex2)
            {
                // In these methods, the type name and the text are separated by two spaces.
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex3)
            {
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + "  " + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // A void call, so success means only that the channel returned without an
                // exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex3)
            {
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + "  " + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }



        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] l_Res;

                // pArrPrograma must be an object[]. A failed cast is caught by the general catch
                // and reported with its type name.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out l_Res);

                pDataOUT = l_Res;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex3)
            {
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + "  " + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The server's integer result is returned to the COM caller unchanged.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex3)
            {
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + "  " + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]. Another type is reported as an InvalidCastException
                // through a COMException.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex3)
            {
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + "  " + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, a connection failure leads to one reconnect and a single unguarded
        /// retry, and a timeout to a reconnect and a COMException.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pDataOUT_;
            int l_res;
            try
            {
                // pStError is filled by the server call. C# requires both out parameters to be set
                // on every path that returns normally.
                l_res = com.EjecutarSQL((object[])pDataIN, out pDataOUT_, out pStError);
                pDataOUT = pDataOUT_;

                return l_res;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex2)
            {
                InicializaServer();
                // The retry casts pDataIN again and refills both out parameters. A failure here is
                // not caught.
                l_res = com.EjecutarSQL((object[])pDataIN, out pDataOUT_, out pStError);
                pDataOUT = pDataOUT_;

                return l_res;
            }
            catch (TimeoutException ex3)
            {
                // The server may already have run the statement, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex3.GetType().FullName + "  " + Message);
            }
            catch (Exception ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }
        }

        /// <summary>
        /// Must run only after Set_Appserver has stored an endpoint. Callers invoke it only after a
        /// failed call on an existing channel.
        /// </summary>
        private void InicializaServer()
        {
            // The channel is rebuilt first because the contract requires a session, and the login
            // has to run on the new channel's session.
            Set_Appserver(g_server, g_port);
            // A result of 1 is treated as a failed login, and g_Txterror becomes the exception
            // message. Any other result, including the 0 that ProgramLogin returns on a connection
            // failure, lets the caller go on to its retry.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string server, string port)
        {
            // Recorded before the channel is built, so a reconnect reuses these values even if
            // building the channel throws.
            g_server = server;
            g_port = port;
            if (com != null)
                ((IClientChannel)com).Abort();
            // The channel is taken from ServiceWrapper's Channel property for the given server and
            // port.
            com = new ServiceWrapper<IServerWcfContract>(server, port).Channel;
        }

        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted. A healthy
                // channel is closed so its session ends in an orderly way.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }

}
