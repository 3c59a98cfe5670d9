using System;
using System.ServiceModel;

namespace ZENSANIA.Distributed
{
    /// <summary>
    /// The update service, in the namespace and with the actions of SmartUpdateClient's SOAP
    /// methods, so one service answers both clients.
    /// </summary>
    [ServiceContract(Namespace = "http://updates.example/webservices/")]
    public interface IUpdateService
    {
        [OperationContract(Action = "http://updates.example/webservices/GetSmartUpdateTime")]
        DateTime GetSmartUpdateTime();

        [OperationContract(Action = "http://updates.example/webservices/GetSmartFileCount")]
        int GetSmartFileCount(DateTime lastTime);

        [OperationContract(Action = "http://updates.example/webservices/GetSmartUpdateConfig")]
        string GetSmartUpdateConfig();

        [OperationContract(Action = "http://updates.example/webservices/DownloadSmartFile")]
        byte[] DownloadSmartFile(string smartFileName);
    }
}
