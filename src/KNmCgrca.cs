/*
 * Exposes a remote service to COM clients by forwarding each call over a sessionful WCF channel,
 * turning COM-style arguments such as DBNull and loose variants into the object[] shapes the
 * service contract expects. Set_Appserver must build the channel and ProgramLogin must run before
 * other calls, because the login input is kept so a reconnect can replay it. Most AS_ calls and
 * EjecutarSQL answer a CommunicationException by rebuilding the channel, logging in again and
 * repeating the call once. Other failures are mostly rethrown as COMException. Dispose closes the
 * channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmCgrcaBD
{
    /// <summary>
    /// COM-visible contract for the program-level operations, which KNmCgrca implements alongside
    /// the provider-style AS_ methods of its other interface.
    /// </summary>
    [ComVisible(true), Guid("EC7FABEC-960D-4CC9-BBA8-52C0567F2189")]
    public interface IServerGateway
    {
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

    /// <summary>
    /// AutoDual exposes every public member, including the AS_ methods, to COM clients, which
    /// create the class through its ProgId.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("E147A786-F3BF-4481-AFB7-60BD2E1D3FBC"), ProgId("KNmCgrcaBD.KNmCgrca")]
    public class KNmCgrca : IServerGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. A call made while it is null throws
        /// NullReferenceException inside the try, and the general catch reports that as a
        /// COMException.
        /// </summary>
        private ServiceReference.IKNmCgrcaWCF com;
        /// <summary>
        /// Appended after the exception type name when a timeout, or in the program methods a
        /// communication failure, is reported. For example, a timeout in AS_DataRequest yields the
        /// runtime type's full name immediately followed by this text, while BuscarFechaServidor
        /// puts two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer after a reconnect; it
        /// stays null until ProgramLogin has run.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Outputs of the replayed login, which InicializaServer reads to decide whether the
        /// reconnect succeeded.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        private string g_host;
        private string g_port;

        #region Connect_System

        /// <summary>
        /// Callers invoke this from a catch block and then retry their call once. Because it runs
        /// inside that catch, a COMException thrown here, or a failure of the retried call, leaves
        /// the calling method directly instead of reaching its later catch clauses.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the current channel first, so the login and the retried call
            // run on a new channel and therefore a new session.
            Set_Appserver(g_host, g_port);

            // A login result of 1 is treated as failure and surfaces as a COMException carrying
            // the service's error text. A login that fails on communication or timeout returns 0
            // with the integer 0 as its output, and surfaces the same way with the error's message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// The endpoint values are kept so a later reconnect can build the same channel again; the
        /// previous channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            // On the first call com is null, so there is nothing to abort.
            if (com != null)
                ((IClientChannel)com).Abort();
            g_host = host;
            g_port = port;
            // Only the wrapper's Channel is kept; the wrapper object itself is not stored.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmCgrcaWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sends a delta of changes to the named provider. A CommunicationException leads to one
        /// reconnect and retry, while faults, timeouts and other errors become COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result comes back to COM as DBNull rather than a null reference; the
                // retry path below keeps the same mapping.
                return Result == null ? DBNull.Value : Result;
            }
            catch (FaultException exf)
            {
                // FaultException derives from CommunicationException, so this clause has to stay
                // ahead of that one. A service fault carries its own message, so it is passed on
                // without a type prefix.
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                // ErrorCount and OwnerData are filled by the retried call, since the failed
                // attempt returned nothing.
                InicializaServer();

                var Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return Result == null ? DBNull.Value : Result;
            }
            catch (TimeoutException exf)
            {
                // Timeouts are not retried here; only the text is built from the type name and
                // Message.
                throw new COMException(exf.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Fetches records from a provider after coercing COM arguments into the contract's shapes.
        /// Unlike the other methods, it also reconnects and retries on a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A missing command text is sent as an empty string rather than null.
            if (CommandText == null)
                CommandText = "";

            // DBNull becomes an empty string, which the next step wraps: Params = DBNull gives
            // _Params = { "" }.
            if (Params is DBNull)
                Params = "";


            object[] _Params;

            // An existing object[] is sent as is, and any other single value is wrapped, so the
            // integer 5 becomes { 5 }.
            if (Params is object[] && !(Params is DBNull))
                _Params = (object[])Params;
            else
            {
                _Params = new object[1];
                _Params[0] = Params;
            }

            try
            {
                var Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                // On every successful path the caller's Params comes back as an empty string; the
                // array the service returns through _Params stays local.
                Params = "";
                return Result;
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                var Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (TimeoutException)
            {
                // Same reconnect-and-retry as the communication branch, so a slow server gets a
                // second attempt on a fresh channel.
                InicializaServer();

                var Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _Data;

            // Data must be DBNull or an object[]. DBNull becomes { "" }, and because this cast
            // runs before the try, any other type escapes as InvalidCastException rather than
            // COMException.
            if (!(Data is DBNull))
                _Data = (object[])Data;
            else
            {
                _Data = new object[1];
                _Data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (TimeoutException exf)
            {
                throw new COMException(exf.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Lists the provider names, with the same reconnect-once handling as AS_ApplyUpdates.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try 
	        {	        
		        return com.AS_GetProviderNames();
	        }
	        catch (FaultException exf)
	        {		
        		throw new COMException(exf.Message);
	        }
	        catch (CommunicationException)
	        {
                InicializaServer();

		        return com.AS_GetProviderNames();
	        }
	        catch (TimeoutException exf)
	        {		
        		throw new COMException(exf.GetType().FullName + Message);
	        }
	        catch (Exception Ex)
	        {		
            		throw new COMException(Ex.GetType().FullName + Ex.Message);
	        }

        }

        /// <summary>
        /// Returns a provider's parameters, and OwnerData travels both ways through the service
        /// call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try 
	        {	        
		        return com.AS_GetParams(ProviderName,ref OwnerData);
	        }
	        catch (FaultException exf)
	        {		
		        throw new COMException(exf.Message);
	        }
	        catch (CommunicationException)
	        {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
	        }
	        catch (TimeoutException exf)
	        {		
        		throw new COMException(exf.GetType().FullName + Message);
	        }
	        catch (Exception Ex)
	        {		
            		throw new COMException(Ex.GetType().FullName + Ex.Message);
	        }
        }

        /// <summary>
        /// Row is forwarded without conversion, unlike Data in AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException exf)
            {
                throw new COMException(exf.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Unlike most AS_ methods, this does not reconnect on a communication failure.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException cex)
            {
                // Only the exception's message is carried, with no type name and no Message text.
                throw new COMException(cex.Message);
            }
            catch (TimeoutException exf)
            {
                throw new COMException(exf.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }
        #endregion

        #region Interfaz_Programa

        /// <summary>
        /// Logs in on the current channel.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast so that even a rejected login is what
                // InicializaServer later replays. The input must be an object[] or null; any other
                // type fails the cast and is rethrown as a COMException with just its message.
                g_data_in = p_data_in;

                object[] d_in = (object[])p_data_in;
                object[] d_out;

                int i = com.ProgramLogin(d_in, out d_out, out p_txtError);
                p_data_out = d_out;

                return i;
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException exc)
            {
                // A communication failure does not throw here; it returns 0 with a boxed 0 as the
                // output, so callers must inspect the outputs instead of relying on an exception.
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch (TimeoutException exf)
            {
                p_data_out = 0;
                p_txtError = exf.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Runs a general-purpose request without any reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] DataIN;
            // DBNull input is sent as { "" }. Any other input must be an object[], and that cast
            // sits before the try, so a wrong type is not converted to COMException.
            if (pDataIN is DBNull)
            {
                DataIN = new object[1];
                DataIN[0] = "";
            }
            else
            {
                DataIN = (object[])pDataIN;
            }

            try
            {
                object[] DataOUT;

                int i = com.Generic(DataIN, out DataOUT);
                pDataOUT = DataOUT;
                return i;
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException cex)
            {
                // Reported with the runtime type name followed directly by Message, with no
                // separator.
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException exf)
            {
                throw new COMException(exf.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. Failures are reported as type name, two spaces and
        /// a message, without reconnecting.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exf)
            {
                throw new COMException(exf.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the program code as is, reporting failures in the same format as
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exf)
            {
                throw new COMException(exf.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[], and the array the service fills is handed back through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _Programa = (object[])pArrPrograma;
                object[] _DataOut;

                com.BuscarPathProgramaArreglo(_Programa, pStParams, pStTipUsua, pStCodUsua, out _DataOut);
                pDataOUT = _DataOut;
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exf)
            {
                throw new COMException(exf.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result for the given object[] input, with no reconnect on
        /// failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] _Data = (object[])pDataIN;
                return com.GenerarRMT(_Data);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exf)
            {
                throw new COMException(exf.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The input must be an object[]; a wrong type fails inside the try and is reported as a
        /// COMException with its type name.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] _Data = (object[])pDataIN;
                com.AsignaEmpresa(_Data);
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exf)
            {
                throw new COMException(exf.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs SQL through the service, reconnecting and retrying once on a communication failure.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] _DataIN;
                object[] _DataOut;

                _DataIN = (object[])pDataIN;

                int i = com.EjecutarSQL(_DataIN, out _DataOut, out pStError);
                pDataOUT = _DataOut;
                return i;
            }
            catch (FaultException exf)
            {
                throw new COMException(exf.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The try block's locals are out of scope in the catch, so the input is cast again
                // here before the repeated call.
                object[] _DataIN;
                object[] _DataOut;

                _DataIN = (object[])pDataIN;

                int i = com.EjecutarSQL(_DataIN, out _DataOut, out pStError);
                pDataOUT = _DataOut;
                return i;
            }
            catch (TimeoutException exf)
            {
                throw new COMException(exf.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Closing a faulted WCF channel throws, so a faulted channel is aborted instead,
                // while any other state is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
