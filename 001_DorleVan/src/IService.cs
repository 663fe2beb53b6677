/*
 * Declares a WCF service contract. Every member carries OperationContract, so a client proxy built
 * from this interface can call each one remotely. Three calls take a login and an HWD string, and
 * two of those return no value.
 */
using System;

using System.ServiceModel;

namespace DorleVan
{
    [ServiceContract]
    public interface IService
    {
        [OperationContract]
        bool DoWork();
        [OperationContract]
        bool DoLogin(string Login, string pasword, string Producte, string HWD);
        [OperationContract]
        String DoUpdate(string Producte, string Ver );
        [OperationContract]
        int DoPostMethod(string Login);
        [OperationContract]
        String DoUrlLink();
        [OperationContract]
        int DoMsgBoxLength();
        [OperationContract]
        byte[] DoMsgBox();

        [OperationContract]
        String Test(String TxT);

        [OperationContract]
        bool DoAuthOpen(String Alogin, String HWD);
        [OperationContract]
        void DoAuthPing(String Alogin, String HWD );
        [OperationContract]
        void DoAuthClose(String Alogin, String HWD );
      
    }
}
