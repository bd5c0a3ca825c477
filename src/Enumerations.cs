namespace Valmebex.Logger.DeltaSeries.UI
{
    /// <summary>
    /// State a command will return.
    /// </summary>
    public enum DialogResult
    {
        /// <summary>
        /// State of the dialog is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Ok was selected on the dialog.
        /// </summary>
        Ok = 1,

        /// <summary>
        /// Cancel was selected on the dialog.
        /// </summary>
        Cancel = 2,

        /// <summary>
        /// Used where the dialog results require Yes
        /// </summary>
        Yes = 3, 

        /// <summary>
        /// Used where the dialog requires No
        /// </summary>
        No = 4
    }

    /// <summary>
    /// Lenght of the description required
    /// </summary>
    public enum DescriptionLength
    {
        /// <summary>
        /// Textual description of value
        /// </summary>
        Long,

        /// <summary>
        /// Short description of value
        /// </summary>
        Short
    }        
}
