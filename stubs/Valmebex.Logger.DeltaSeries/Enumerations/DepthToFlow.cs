// Stand-in for the maker's Delta logger library (Valmebex.Logger.DeltaSeries.Enumerations): what an analogue channel's derived data is.
namespace Valmebex.Logger.DeltaSeries.Enumerations
{
    /// <summary>
    /// The data that an analogue channel derives from its readings.
    /// </summary>
    public enum DepthToFlow
    {
        None,
        VelocityandDepth,
    }
}
