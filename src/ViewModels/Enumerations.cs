namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    // A collection of various enumerations used amongst various different UI modules that pertain to and use this
    // accompanying DeltaSeries shared library project.

    /// <summary>
    /// Represents the configuration dialog program state.
    /// </summary>
    public enum ProgramState { Idle = 0, Working = 1, Failed = 2, Success = 3 }

    /// <summary>
    /// Represents the results from DeltaSeries::Signals::SignalTest.Review().
    /// </summary>
    public enum SignalTestResultReview { NoResults = 0, Fail = 1, Borderline = 2, Suitable = 3 }

    /// <summary>
    /// Represents the further breakdown of control output modes for "Standard" and "Modbus" -based outputs, relating to the OutputTypeType field.
    /// </summary>
    /// <remarks>Historical reasons (better naming than we thought of initially for the OutputType field) have made this
    /// necessary for the UI to be able to reference it, since it is referenced in the Configuration UI, and has
    /// separate output datatypes for Standard and Modbus.
    /// </remarks>
    public enum ControlOutputType { Changeover, PulseTrain }

    /// <summary>
    /// Represents the current control output mode.
    /// </summary>
    /// <remarks>Since historical reasons (better naming than we thought of initially for the OutputType field)
    /// have made this necessary for the UI to be able to reference it, since it is referenced in the Configuration UI.
    /// </remarks>
    public enum ControlOutputMode { None, Regular, Automatic, RegularAndAutomatic }
}
