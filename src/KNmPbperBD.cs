/*
 * Exposes a COM class that forwards each call to a session-based WCF channel of IKNmPbperWCF,
 * converting COM variants (object, DBNull) to the object[] shapes the contract expects and turning
 * exceptions into COMException. Set_Appserver must run first to build the channel from valueA and
 * valueB. ProgramLogin keeps its input in g_data_in so that InicializaServer can rebuild the
 * channel and replay the login after a CommunicationException. Several AS_ methods and EjecutarSQL
 * then retry the call once. Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmPbperBD.ServiceReference;

namespace KNmPbperBD
{
    [ComVisible(true)]
    [Guid("74E9C1E9-7012-4911-A16D-8B54744C392D")]
    public interface IKNmPbper
    {
        
        void Set_Appserver(string valueA, string valueB);
        //metodos para montar los datos
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
    [ProgId("KNmPbperBD.KNmPbper")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("BA0B65D8-927B-44FF-B7CC-D163E4E9FB58")]
    public class KNmPbper : IKNmPbper, Midas.IAppServer, IDisposable
    {

        #region IDisposable Members

        /// <summary>
        /// The proxy currently in use. It is null until Set_Appserver runs, and until then each
        /// call fails with a NullReferenceException that the generic catch turns into a
        /// COMException. It is replaced wholesale on every reconnection.
        /// </summary>
        IKNmPbperWCF com;
        
        /// <summary>
        /// User-facing inactivity-timeout text. The AS_ methods and Generic append it directly
        /// after an exception type name with no separator, for example "System.TimeoutException"
        /// followed by this text; the other public methods insert two spaces.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input captured by ProgramLogin and replayed by InicializaServer. g_data_out and
        /// g_Txterror only receive that replay's results.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        public void Dispose()
        {
            // A faulted WCF channel cannot be closed gracefully, because Close on it throws. It is
            // aborted instead, and the return skips the Close below.
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                channel.Close();
            }
        }

        #endregion
        
        #region definicion de rutinas para iniciar parametros
        // Método que inicioaliza los parámetros del Interface
        string g_valueA;
        string g_valueB;
        /// <summary>
        /// Reconnects with the endpoint values saved by the last Set_Appserver, then logs in again
        /// with the saved login data. Only a return value of 1 counts as failure. ProgramLogin
        /// returns 0 on communication or timeout errors, so those do not throw here, and the
        /// caller's retry runs on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {                                
                throw new COMException(g_Txterror); 
            }
        }

        /// <summary>
        /// The endpoint values are stored before anything else so InicializaServer can reuse them.
        /// The new wrapper is built before the old channel is aborted, so if construction throws,
        /// com still holds the previous channel.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            ServiceWrapper<IKNmPbperWCF> serviceWrapper = new ServiceWrapper<IKNmPbperWCF>(valueA, valueB);           
            if (com != null)
                ((IClientChannel)com).Abort();
            com = serviceWrapper.Channel;
        }


        private void OnChannelFaulted(object sender, EventArgs e)
        {            
        }

        #endregion

        #region Midas_IAppServer_Members

        /// <summary>
        /// FaultException derives from CommunicationException, so its catch must stay first or
        /// service faults would trigger a reconnection. TimeoutException is separate and is not
        /// retried here.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object retObj = com.AS_ApplyUpdates( ProviderName,  Delta,  MaxErrors, out  ErrorCount, ref  OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant rather than an empty object reference.
                if (retObj == null)
                    return DBNull.Value;
                else
                    return retObj;
            }
            catch(FaultException  ex)
            {
               throw new COMException (ex.Message);
            }
            catch(CommunicationException )
            {
                // The call is retried once after reconnecting. Exceptions raised by
                // InicializaServer or by the retry are not caught by the sibling catch clauses and
                // reach the COM caller unconverted.
                InicializaServer();
                object retObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retObj == null)
                    return DBNull.Value;
                else
                    return retObj;
             }
            catch(TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch(Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The inputs are normalized so the contract always receives a string and an object[].
            // A DBNull Params becomes "" and is then wrapped. For example, DBNull gives {""}, 5
            // gives {5}, and an existing object[] is passed as is.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] Params1;
            if (Params is object[] && (! (Params is DBNull) ))
                Params1 =(object[]) Params;
            else
            {
                Params1 = new object[1];
                Params1[0] = Params;
            }
            try
            {
                object retObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params1, ref OwnerData);
                // Params is reset to "" after the call, so values the service writes back through
                // Params1 are not returned to the caller.
                Params = "";
                return retObj;
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch(CommunicationException )
            {
                InicializaServer();
                object retObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params1, ref OwnerData);
                Params = "";
                return retObj;
            }
            catch(TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here is also handled by reconnecting and
                // retrying once.
                InicializaServer();
                object retObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params1, ref OwnerData);
                Params = "";
                return retObj;
            }
            catch(Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Data1;
            // Data must be DBNull or an object[]. The cast sits outside the try, so an
            // InvalidCastException reaches the caller unconverted. DBNull becomes {""}, and a null
            // Data is cast to null and sent as is.
            if (!(Data is DBNull))
                Data1 = (object[])Data;
            else
            {
                Data1 = new object[1];
                Data1[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Data1);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Data1);
            }
            catch (TimeoutException ex )
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch(Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException )
            {
                // Reconnects and retries once, like the other AS_ readers.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch(Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry resends OwnerData as left by the failed call.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch(Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row,  RequestType, ref OwnerData);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            } 
            catch (CommunicationException )
            {
                // Reconnects and retries once, with the same unconverted-exception behavior as
                // AS_ApplyUpdates.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch(Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + ex.Message);
            }
        }

        /// <summary>
        /// The only AS_ method that does not reconnect. A communication failure is reported as a
        /// COMException carrying the exception's own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText,  ref Params,  ref OwnerData);
            }
            catch(FaultException ex)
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
            catch(Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + ex.Message);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The input is stored before the call, so even a failed login becomes the data
        /// InicializaServer replays later. p_data_in must be an object[], or the cast fails and is
        /// reported through the last catch.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataOUT; 
                // Judging by InicializaServer, a return value of 1 from the service means the
                // login failed, with the reason in p_txtError.
                int ret = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);    
                p_data_out = pDataOUT;
                return (ret);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication failures and timeouts are reported as a return value of 0 with the
                // message in p_txtError, not as an exception. p_data_out becomes a boxed 0 instead
                // of an array.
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

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pData;
            
            // A DBNull input becomes the one-element array {""}. Any other non-array value fails
            // the cast outside the try.
            if (pDataIN is DBNull)
            {
                pData = new object[1]{""};
            }
            else
            {
                pData = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUT1;
                int ret = com.Generic(pData, out pDataOUT1);
                pDataOUT = pDataOUT1;
                return (ret);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects. A lost channel is reported to the caller with the
                // inactivity message.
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

        public DateTime BuscarFechaServidor()
        {
           
            try
            {
                // Returns the service's DateTime unchanged, with no reconnection on failure.
                return com.BuscarFechaServidor();                
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName  + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  "  + ex.Message);

            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Communication and timeout failures both surface with the inactivity message, and
                // no reconnection is attempted.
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

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT1;    
                // pArrPrograma must be an object[]. A wrong type raises an InvalidCastException
                // that the last catch reports with its type name.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT1);
                pDataOUT = pDataOUT1;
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

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The integer returned by the service is passed through as is. No reconnection is
                // attempted.
                return com.GenerarRMT((object[])pDataIN);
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

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]. Failures are converted like the other non-retrying
                // methods.
                com.AsignaEmpresa((object[])pDataIN);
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

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            try
            {
                object[] pDataOUT1;
                // pStError and pDataOUT come straight from the service. On a FaultException or
                // TimeoutException they are never assigned, because the method throws.
                int ret = com.EjecutarSQL((object[])pDataIN, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return (ret);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and reruns the statement once. If the first attempt reached the
                // server before the channel failed, the statement may run twice.
                InicializaServer();
                object[] pDataOUT1;
                int ret = com.EjecutarSQL((object[])pDataIN, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return (ret);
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
        #endregion
    }

   
}
