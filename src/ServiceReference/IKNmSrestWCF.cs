namespace KNmSrestBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmSrestWCF", SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IKNmSrestWCF
    {
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmSrestWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmSrestWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmSrestWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmSrestWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmSrestWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmSrestWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/AS_Execute", ReplyAction = "http://kactus/IKNmSrestWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmSrestWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/Generic", ReplyAction = "http://kactus/IKNmSrestWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmSrestWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmSrestWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmSrestWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmSrestWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmSrestWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmSrestWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmSrestWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
