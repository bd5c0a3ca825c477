// Stand-in for the maker's communications library (Valmebex.Communications.FTP): an FTP client over the framework's own.
using System;
using System.Net;

namespace Valmebex.Communications.FTP
{
    /// <summary>
    /// Where an FTP client connects to and as whom.
    /// </summary>
    public class FtpClientSettings
    {
        public FtpClientSettings(string address, NetworkCredential credentials)
        {
            Address = address;
            Credentials = credentials;
        }

        /// <summary>
        /// Gets the server's host name or address, with a port and the "ftp://" scheme where given.
        /// </summary>
        public string Address { get; private set; }

        public NetworkCredential Credentials { get; private set; }
    }

    /// <summary>
    /// A client of an FTP server.
    /// </summary>
    public class FtpClient
    {
        private readonly FtpClientSettings m_Settings;
        private Exception m_LastException;

        public FtpClient(FtpClientSettings settings)
        {
            m_Settings = settings;
        }

        /// <summary>
        /// Logs in to the server and lists its root, trying again up to <paramref name="retries"/> times; false
        /// when it cannot, with the reason in <see cref="GetLastException"/>: for a refusal by the server, its
        /// reply, which starts with the FTP status code ("530 ...").
        /// </summary>
        public bool Connect(int retries)
        {
            for (int attempt = 0; attempt <= retries; attempt++)
            {
                try
                {
                    string address = m_Settings.Address.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase)
                        ? m_Settings.Address : "ftp://" + m_Settings.Address;
                    var request = (FtpWebRequest)WebRequest.Create(new Uri(address.TrimEnd('/') + "/"));
                    request.Method = WebRequestMethods.Ftp.ListDirectory;
                    request.Credentials = m_Settings.Credentials;
                    request.Timeout = 15000;
                    using (request.GetResponse())
                    {
                        m_LastException = null;
                        return true;
                    }
                }
                catch (WebException ex)
                {
                    var response = ex.Response as FtpWebResponse;
                    string description = response == null ? string.Empty : (response.StatusDescription ?? string.Empty).Trim();
                    m_LastException = description.Length == 0 ? ex
                        : new WebException(char.IsDigit(description[0]) ? description : (int)response.StatusCode + " " + description, ex);
                }
                catch (UriFormatException ex)
                {
                    m_LastException = ex;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets why the last connection failed, or null.
        /// </summary>
        public Exception GetLastException()
        {
            return m_LastException;
        }
    }
}
