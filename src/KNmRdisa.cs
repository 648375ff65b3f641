/*
 * A COM-visible class that passes each call from a COM client to a session-based WCF service and
 * turns every failure into a COMException. Set_Appserver must be called first, because it alone
 * creates the channel in com. ProgramLogin should follow, since its input is kept for later
 * reconnects. Each member converts the COM variant arguments to object[] where the contract needs
 * it, calls the channel and unwraps the out values. On a CommunicationException some members
 * rebuild the channel through InicializaServer and retry once, while others only report the
 * inactivity message. A second failure during a retry is thrown from inside the catch block, so it
 * reaches the caller as the raw WCF exception.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmRdisaBD.ServiceReference;
using Midas;

namespace KNmRdisaBD
{
    #region COM Register and Interface
    // COM CODE
    // REGISTER THIS DLL: regasm /codebase KNmRdisaBD.dll
    [ComVisible(true)]
    [Guid("0E44AAFC-3DE2-45F2-91A8-7A7AB64CC3E5")]
    public interface IKNmRdisa
    {
        /// <summary>
        /// Stores both values for reconnects and replaces any existing channel, so it must be
        /// called before every other member.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);        
        /// <summary>
        /// Returns the service's result code; InicializaServer treats 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);        
        int Generic(object pDataIN, out object pDataOUT);       
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);        
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    #endregion

    /// <summary>
    /// AutoDual exposes the class's own members to early- and late-bound COM clients, and the
    /// ProgId lets scripts create it by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D589E15E-1EC1-4D64-9918-46AF6C884024")]
    [ProgId("KNmRdisaBD.KNmRdisa")]

    public class KNmRdisa : IKNmRdisa, IAppServer, IDisposable
    {
        /// <summary>
        /// The live service channel, null until Set_Appserver runs and replaced on every reconnect;
        /// the code casts it to IClientChannel to abort or close it.
        /// </summary>
        private IAppServerWcf com = null;
        /// <summary>
        /// The last input given to ProgramLogin, replayed by InicializaServer so that a new session
        /// is logged in the same way.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Out values of the replayed login; g_Txterror becomes the COMException message when that
        /// login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Arguments from the last Set_Appserver call, reused to rebuild the channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        #region Delphi Interface Members

        /// <summary>
        /// FaultException is caught before CommunicationException because it derives from it; in
        /// the other order, errors the service reports would trigger a reconnect. A null result
        /// becomes DBNull.Value, which a COM client receives as a null variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (FaultException ex)
            {
                // A service-side fault is passed on with its message only, without the exception
                // type name.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The channel is rebuilt and logged in again, then the update is sent once more.
                this.InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (TimeoutException ex)
            {
                // The server may already have applied the delta, so a timeout reconnects but does
                // not send it again.
                this.InicializaServer();
                // The type name and message are joined with no separator.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Params is normalised to object[] for the contract: DBNull becomes {""}, an existing
        /// object[] passes through, and any other value is wrapped, so 5 becomes {5}. Afterwards
        /// Params is set to "" and any values the service wrote to Parameters are not copied back.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] Parameters;
            if (Params is object[] && !(Params is DBNull))
                Parameters = (object[])Params;
            else
            {
                Parameters = new object[1];
                Parameters[0] = Params;
            }
            object result;

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and repeats the read.
                this.InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Any value other than DBNull is cast to object[] before the try, so a scalar raises
        /// InvalidCastException outside the COMException wrapping. DBNull is sent as {""}, and null
        /// passes through as a null array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Parameters;
            if (!(Data is DBNull))
                Parameters = (object[])Data;
            else
            {
                Parameters = new object[1];
                Parameters[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Parameters);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Retried once on a fresh, logged-in channel; a timeout gets no reconnect.
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, Parameters);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Follows the AS_DataRequest policy: retry once after a communication failure, but only
        /// report a timeout.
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
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same policy: one retry after a communication failure, no reconnect on timeout.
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
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same retry policy as AS_GetParams.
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
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Never reconnects or retries, so a broken channel stays broken until another member or
        /// Set_Appserver replaces it.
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
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// User-facing text appended to the exception type name for timeouts and, in several
        /// members, for communication failures.
        /// </summary>
        private String InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Constructor     
        /// <summary>
        /// COM activation needs a public parameterless constructor; the channel is created later by
        /// Set_Appserver.
        /// </summary>
        public KNmRdisa()
        {
        }
        #endregion

        #region Inicializa Server
        /// <summary>
        /// Rebuilds the channel with the saved values and replays the saved login. ProgramLogin
        /// returns 0 on a communication failure or timeout, so an unreachable server does not throw
        /// here, and the retry that follows fails on the new channel instead.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        #endregion
        #region Inicializar

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The channel being replaced may be faulted, so it is aborted rather than closed.
            if (com != null)
                ((IClientChannel)com).Abort();

            // A new channel is created on every call, even when the values are unchanged.
            com = new ServiceWrapper<IAppServerWcf>(valueA, valueB).Channel;
        }
        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel throws if closed, so it is aborted instead. com is left set, so
        /// calls made after Dispose still reach the closed channel.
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
                {
                    ((IClientChannel)com).Close();
                }
            }
        }


        #region KNmRdisa
        /// <summary>
        /// The input is stored before the cast, so even input that fails the cast is what later
        /// reconnects replay. Communication failures are not retried here, because InicializaServer
        /// calls this method and a retry from it would recurse.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A value that is not object[] fails here; the general catch turns it into a
                // COMException.
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                int ok = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return ok;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On a communication failure or timeout the caller gets a boxed 0, not an array,
                // along with the exception text.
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
        /// DBNull input is sent as {""}. Any other input is cast outside the try, so a non-array
        /// raises a plain InvalidCastException. Communication failures are reported, not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pData;
            if (pDataIN is DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else
                pData = (object[])pDataIN;

            try
            {
                object[] data_out;
                int ok = this.com.Generic(pData, out data_out);
                pDataOUT = data_out;
                return ok;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// From here on, messages put two spaces between the type name and the text. No member in
        /// this group reconnects.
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
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the code unchanged; every failure becomes a COMException.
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
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast is inside the try, so a non-array becomes a COMException prefixed with
                // InvalidCastException's type name.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] data_out;

                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result directly; the input must be an object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                return com.GenerarRMT(pData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the array with no result; failures are wrapped like the members above.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                com.AsignaEmpresa(pData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Only a communication failure leads to a reconnect and one resend. pStError is assigned
        /// only by the service call, so on the wrapped-exception paths the caller gets no error
        /// text through it.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                object[] dataOut;

                int res = com.EjecutarSQL(pData, out dataOut, out pStError);
                pDataOUT = dataOut;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                // The array is cast again because the variables declared in the try block are not
                // in scope in the catch.
                object[] pData = (object[])pDataIN;
                object[] dataOut;

                int res = com.EjecutarSQL(pData, out dataOut, out pStError);
                pDataOUT = dataOut;
                return res;
            }
            catch (TimeoutException ex)
            {
                // Unlike the provider calls with a single retry, a timeout also triggers a
                // reconnect here, but the statement is not resent: the server may already have
                // run it.
                this.InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion
    }
}
