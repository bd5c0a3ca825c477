// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): the ways of talking to a logger.
namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// How the software talks to a logger: on its local line (USB or Ethernet), by SMS over the cellular network
    /// (GSM), by FTP (its serial data link), or by whichever of the remote ways the logger uses.
    /// </summary>
    public enum CommunicationMethod
    {
        Local = 0,
        Ethernet = Local,
        SMS = 1,
        GSM = SMS,
        Cellular = SMS,
        FTP = 2,
        DataLink = FTP,
        Serial = FTP,
        Either = Local,
    }
}
