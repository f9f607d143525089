/*
 * Reads CRM metadata through the MetadataService web service proxy. InitParameters takes the
 * server name from the registry, and GetProvider builds a CrmCommunication whose constructor
 * points the proxy at that server once. Each Retrieve method wraps its service call in a delegate
 * and hands it to Call, which retries connection-level failures and reports every failure through
 * Log. Log writes nothing unless an install directory was passed to GetProvider.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Microsoft.Win32;
using CrmDataProvider.CRMMetaData;

namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>The connection settings, read from HKLM\&lt;registryKey&gt;: the CRM server's name (host[:port]).</summary>
    public class InitParameters
    {
        /// <summary>
        /// Stays null when the registry key or its CrmServerName value is absent.
        /// </summary>
        public string CrmServerName;
        /// <summary>
        /// The constructor never sets this, so Call retries only if a caller sets it to true after
        /// construction.
        /// </summary>
        public bool RetryOnConnectionFailed = false;

        public InitParameters(string registryKey)
        {
            // The key is opened read-only, and a missing key comes back as null, which the check
            // below handles.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey, false))
            {
                if (key != null && key.GetValue("CrmServerName") != null)
                    CrmServerName = key.GetValue("CrmServerName").ToString();
            }
        }
    }
}

namespace ALVORIA.CrmDataProvider.Interfaces
{
    /// <summary>CRM 3.0's metadata, read through its MetadataService.</summary>
    public interface ICrmCommunication
    {
        object RetrieveMetadata(MetadataFlags flags);
        object RetrieveEntityMetadata(string entityName, EntityFlags flags);
    }
}

namespace ALVORIA.CrmDataProvider
{
    using ALVORIA.CrmDataProvider.Helper;
    using ALVORIA.CrmDataProvider.Interfaces;

    /// <summary>
    /// Calls the MetadataService of the CRM server that the parameters name. A call that cannot
    /// reach the server is tried again, up to Attempts times in all, when RetryOnConnectionFailed
    /// is set. Failures are written to install.log in installdir, when one is given.
    /// </summary>
    public class CrmCommunication : ICrmCommunication
    {
        /// <summary>
        /// The total number of tries, counting the first one.
        /// </summary>
        public const int Attempts = 3;
        private readonly InitParameters parameters;
        private readonly string installdir;
        private readonly MetadataService service;

        private CrmCommunication(InitParameters parameters, string installdir)
        {
            this.parameters = parameters;
            this.installdir = installdir;
            service = new MetadataService();
            service.Url = "http://" + parameters.CrmServerName + "/mscrmservices/2006/MetadataService.asmx";
            // The requests authenticate as the Windows identity the process runs under.
            service.Credentials = CredentialCache.DefaultCredentials;
        }

        public static ICrmCommunication GetProvider(InitParameters parameters)
        {
            return new CrmCommunication(parameters, null);
        }

        public static ICrmCommunication GetProvider(InitParameters parameters, string installdir)
        {
            return new CrmCommunication(parameters, installdir);
        }

        public object RetrieveMetadata(MetadataFlags flags)
        {
            return Call("RetrieveMetadata", delegate { return service.RetrieveMetadata(flags); });
        }

        public object RetrieveEntityMetadata(string entityName, EntityFlags flags)
        {
            return Call("RetrieveEntityMetadata " + entityName, delegate { return service.RetrieveEntityMetadata(entityName, flags); });
        }

        private object Call(string what, Func<object> call)
        {
            // The loop ends only by return or throw. With retry on and the server down, attempts 1
            // and 2 are logged and followed by a 200 ms sleep, and attempt 3 is logged and
            // rethrown.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return call();
                }
                catch (WebException ex)
                {
                    // Only these three statuses count as unreachable, so any other WebException is
                    // rethrown after its first log line.
                    bool unreachable = ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.NameResolutionFailure
                        || ex.Status == WebExceptionStatus.Timeout;
                    Log(what + " failed (attempt " + attempt + "): " + ex.Message);
                    // A bare throw rethrows the original exception with its stack trace intact.
                    if (!unreachable || !parameters.RetryOnConnectionFailed || attempt >= Attempts)
                        throw;
                    Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    // Any non-WebException, including a SoapException carrying a server fault, is
                    // logged once and never retried.
                    Log(what + " failed: " + ex.Message);
                    throw;
                }
            }
        }

        /// <summary>Appends a line to installdir\install.log as crm_access.f_debug does; a failure here is lost.</summary>
        private void Log(string text)
        {
            if (String.IsNullOrEmpty(installdir))
                return;
            try
            {
                // FileMode.Append creates install.log if it does not exist and positions writes at
                // its end.
                using (FileStream fs = new FileStream(installdir + @"\install.log", FileMode.Append))
                {
                    // GetBytes emits no byte order mark whatever the constructor flag says. Each
                    // entry begins with CRLF, so entries form separate lines and the file does not
                    // end with a newline.
                    byte[] line = new System.Text.UTF8Encoding(true).GetBytes("\r\n" + DateTime.Now.ToString() + "\tCrmDataProvider: " + text);
                    fs.Write(line, 0, line.Length);
                }
            }
            catch
            {
            }
        }
    }
}
