/*
 * Declares the WCF contract through which a client pushes a whole FenverexInfo state object to the
 * service.
 */
using System.ServiceModel;

namespace SLGetFENVEREXInfoNS
{
#pragma warning disable CS0108
    [ServiceContract]
    public interface ISLGetFENVEREXInfoService
    {
        [OperationContract]
        void SetFENVEREXParams(FenverexInfo fenverexInfo);
    }
#pragma warning restore CS0108
}
