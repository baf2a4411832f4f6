// Stand-in for the vendor's activation web service (the SOAP service behind JaldeMex.CCTV.Activation's RCActivationService proxy,
// method ActivateLicense(licenseInfo, activationID) in namespace http://tempuri.org/). The real server can't be
// had: this one listens on 127.0.0.1:<port> and answers every request with a SOAP 1.1 fault, so every online
// activation is refused. Point the setting PelviVel_Activation_RCActivation_RCActivation at
// http://127.0.0.1:<port>/rcactivate/activationservice/rcactivationservice.asmx
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ActivationServer
{
    /// <summary>
    /// Answers every request with the SOAP fault "Activation refused".
    /// </summary>
    public static class Program
    {
        private const string Fault =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault>" +
            "<faultcode>soap:Server</faultcode><faultstring>Activation refused</faultstring><detail />" +
            "</soap:Fault></soap:Body></soap:Envelope>";

        /// <summary>
        /// ActivationServer.exe &lt;port&gt;: serves until the process is ended.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: ActivationServer.exe <port>");
                return 1;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("Activation server stand-in refusing on http://127.0.0.1:{0}/", port);

            byte[] body = Encoding.UTF8.GetBytes(Fault);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    reader.ReadToEnd();
                }
                Console.WriteLine("{0} {1}: refused", context.Request.HttpMethod, context.Request.Url.AbsolutePath);
                context.Response.StatusCode = 500;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
