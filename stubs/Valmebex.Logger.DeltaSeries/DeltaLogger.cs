// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries): one Delta Series logger.
namespace Valmebex.Logger.DeltaSeries
{
    /// <summary>
    /// A Delta Series logger.
    /// </summary>
    public class DeltaLogger
    {
    }
}
