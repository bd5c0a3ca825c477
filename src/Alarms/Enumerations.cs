namespace Valmebex.Logger.DeltaSeries.UI.Alarms
{
    /// <summary>
    /// The alarm handle type.
    /// </summary>
    public enum HandleType
    {
        Profile,
        /// <summary>
        /// High and low envelope handles are separate values, one for each bound.
        /// </summary>
        EnvelopeHigh,
        EnvelopeLow, 
    }

    /// <summary>
    /// The profile edit mode which indicates the profile or envelope (or both) may be edited.
    /// </summary>
    public enum ProfileEditMode
    {
        ProfileOnly,
        EnvelopeOnly,
        Both, 
    }
}
