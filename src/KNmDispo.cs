using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.ServiceModel;
using System.Runtime.InteropServices;


namespace KNmDispoBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [GuidAttribute("95FEEA73-1660-4B73-9B9F-2443C6F05476")]
    [ProgId("KNmDispoBD.KNmDispo")]
    public class KNmDispo : IKNmDispo, Midas.IAppServer, System.IDisposable
    {
        private KNmDispoBD.ServiceReference.IDispoService com;
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_host;
        private string g_port;
           

        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region Constructor
        public KNmDispo()
        {
            
        }
        #endregion

       
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
    
        public void Set_Appserver(string host, string port)
        {
            this.g_host = host;
            this.g_port = port;

            if (com != null)
                ((IClientChannel)com).Abort();

            com = new KactusDiscovery.ServiceWrapper<KNmDispoBD.ServiceReference.IDispoService>(host, port).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region mtdAS_
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Stopwatch sent = Stopwatch.StartNew();
            try
            {
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Result == null)
                    return DBNull.Value;
                else
                    return Result;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message + "");
            }

            catch (CommunicationException)
            {
                InicializaServer();

                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (Result == null)
                    return DBNull.Value;
                else
                    return Result;
            }
            // A timeout sooner than the channel's own is a lost connection (so Mono reports one): log in again
            // and send again. A real timeout is not sent again, as the server may have done the call already.
            catch (TimeoutException) when (sent.Elapsed < ((IClientChannel)com).OperationTimeout)
            {
                InicializaServer();

                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                    return DBNull.Value;
                else
                    return Result;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message + "");
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message + "");
            }
            
             
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] pAp;

            if (Params is object[] && !(Params is DBNull))
                pAp = (object[])Params;
            else
            {
                pAp = new object[1];
                pAp[0] = Params;
            }

                
            try
            {
                object lData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pAp, ref OwnerData);
                Params = "";
                return lData;
             
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message + "");
            }

            catch (CommunicationException)
            {
                InicializaServer();

                object lData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pAp, ref OwnerData);

                Params = "";
                return lData;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object lData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pAp, ref OwnerData);
                Params = "";
                return lData;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message + "");
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pAp;

            if (!(Data is DBNull))
                pAp = (object[])Data;
            else
            {
                pAp = new object[1];
                pAp[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pAp);               
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message + "");
            }

            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, pAp);   
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message + "");
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message + "");
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message + "");
            }

            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message + "");
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message + "");
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message + "");
            }

            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);   
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message + "");
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message + "");
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message + "");
            }

            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message + "");
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message + "");
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message + "");
            }

            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message + "");
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message + "");
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message + "");
            }
        }
#endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;

                object[] pDataOUT;
                int r = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return r;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
               

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pAP;

            if (pDataIN is DBNull)
            {
                pAP = new object[1];
                pAP[0] = "";
            }
            else
                pAP = (object[])pDataIN;
            
            try
            {
                object[] pRetornaDatos;
 
                int r = com.Generic(pAP, out pRetornaDatos);

                pDataOUT = pRetornaDatos;
                return r;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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

       
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pAP = (object[])pArrPrograma;
                object[] pRetornaDatos;

                com.BuscarPathProgramaArreglo(pAP, pStParams, pStTipUsua, pStCodUsua, out pRetornaDatos);

                pDataOUT = pRetornaDatos;
             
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
                object[] pAP = (object[])pDataIN;
                return com.GenerarRMT(pAP);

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
                object[] pAP = (object[])pDataIN; 

                com.AsignaEmpresa(pAP);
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
            Stopwatch sent = Stopwatch.StartNew();
            try
            {
                object[] pAP = (object[])pDataIN;

                object[] pRetornoDatos;

                int r = com.EjecutarSQL(pAP, out pRetornoDatos, out pStError);

                pDataOUT = pRetornoDatos;

                return r;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object[] pAP = (object[])pDataIN;

                object[] pRetornoDatos;

                int r = com.EjecutarSQL(pAP, out pRetornoDatos, out pStError);

                pDataOUT = pRetornoDatos;

                return r;
            }
            // A timeout sooner than the channel's own is a lost connection (so Mono reports one): log in again
            // and send again. A real timeout is not sent again, as the server may have done the call already.
            catch (TimeoutException) when (sent.Elapsed < ((IClientChannel)com).OperationTimeout)
            {
                InicializaServer();
                
                object[] pAP = (object[])pDataIN;

                object[] pRetornoDatos;

                int r = com.EjecutarSQL(pAP, out pRetornoDatos, out pStError);

                pDataOUT = pRetornoDatos;

                return r;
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
                    try
                    {
                        ((IClientChannel)com).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                    catch (TimeoutException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                }
            }
        }
    }
}

namespace KNmDispoBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmDispoWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IDispoService
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmDispoWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmDispoWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmDispoWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmDispoWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/AS_GetParams", ReplyAction="http://kactus/IKNmDispoWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmDispoWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/AS_Execute", ReplyAction="http://kactus/IKNmDispoWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmDispoWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmDispoWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/Generic", ReplyAction="http://kactus/IKNmDispoWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmDispoWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmDispoWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmDispoWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDispoWCF/GenerarRMT", ReplyAction="http://kactus/IKNmDispoWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmDispoWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmDispoWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmDispoWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmDispoWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
         int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
