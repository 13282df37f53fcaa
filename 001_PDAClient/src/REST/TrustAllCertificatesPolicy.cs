/*
 * Certificate policy for web requests that logs every check and accepts a certificate only when
 * the reported problem code is zero.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;


namespace PDAClient.REST
{
   public class TrustAllCertificatesPolicy : ICertificatePolicy
   {

       public TrustAllCertificatesPolicy()
		{}
       public bool CheckValidationResult (ServicePoint sp,
       X509Certificate cert, WebRequest req, int problem)
       {
           ExceptionLoggingService.Instance.WriteLog(3, "TrustAllCertificatesPolicy.CheckValidationResult");
           return problem == 0;
       }
   }
}
