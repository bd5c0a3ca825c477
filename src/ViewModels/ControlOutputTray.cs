/*
 * Builds one ControlOutputConfigViewModel for each control output in the logger's configuration
 * and combines their validation state into the tray's. Populate clears and rebuilds the
 * collection, populating each view model before adding it, then shows the tray only when at least
 * one output exists. GetValidationErrors and IsValid walk the same collection. Each includes the
 * tray's own errors plus the errors of every output view model and of its automatic and regular
 * sub-configurations.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class ControlOutputTray : LoggerConfigTrayModule
    {
        #region Variables

        /// <summary>
        /// Field for <see cref="ControlOutputConfigs"/>
        /// </summary>
        private ContextCollection<ControlOutputConfigViewModel> m_ControlOutputConfigs;

        #endregion Variables

        #region Events

        #endregion Events

        #region Properties

        /// <summary>
        /// The collection of available configured control outputs.
        /// </summary>
        public ContextCollection<ControlOutputConfigViewModel> ControlOutputConfigs
        {
            get
            {
                // Lazily created with the tray's Context, so reading this before Populate gives an
                // empty collection rather than null.
                return m_ControlOutputConfigs ??
                       (m_ControlOutputConfigs = new ContextCollection<ControlOutputConfigViewModel>(Context));
            }
            set
            {
                m_ControlOutputConfigs = value;
                OnPropertyChanged(() => this.ControlOutputConfigs);
            }
        }

        #endregion Properties

        #region Constructors

        public ControlOutputTray(DeltaLogger logger, IContext context)
            : base(logger, context)
        {
            // Initial visibility comes from the raw configuration count; Populate later recomputes
            // it from the collection it actually built.
            IsTrayShown = (Logger.Config.ControlOutputs.Count > 0);
            DisplayName = Resources.String_ControlOutput_TrayTitle;
        }

        #endregion Constructors

        #region Methods

        public override void HookEvents()
        {
        }

        public override void UnhookEvents()
        {
        }

        public override void Populate()
        {
            // Clearing first lets Populate run repeatedly without adding a second view model for
            // the same output.
            ControlOutputConfigs.Clear();
            foreach (ControlOutputConfig config in Logger.Config.ControlOutputs)
            {
                // The view model finds its output configuration by matching config.Index, so the
                // index passed here must be one that exists in Logger.Config.ControlOutputs.
                ControlOutputConfigViewModel controlOutputConfig = new ControlOutputConfigViewModel(Logger, config.Index, Context);
                // Populated before being added, so the view model already holds the
                // configuration's values when it appears in the collection.
                controlOutputConfig.Populate();
                ControlOutputConfigs.Add(controlOutputConfig);
            }

            IsTrayShown = (ControlOutputConfigs.Count > 0);
        }

        public override IEnumerable<ValidationErrorViewModel> GetValidationErrors()
        {
            // Starts from the base tray's errors, then appends each output's errors in collection
            // order.
            List<ValidationErrorViewModel> errors = new List<ValidationErrorViewModel>(base.GetValidationErrors());
            foreach (ControlOutputConfigViewModel config in ControlOutputConfigs)
            {
                // Add control output validation errors
                errors.AddRange(config.Errors.Values.Select(p => new ValidationErrorViewModel(config.DisplayName, p[0])));

                // Add automatic control output validation errors
                errors.AddRange(config.AutomaticConfig.Errors.Values.Select(p => new ValidationErrorViewModel(string.Format("{0} - {1}", config.DisplayName, config.AutomaticConfig.DisplayName), p[0])));

                // Add regular control output config errors
                errors.AddRange(config.RegularConfig.Errors.Values.Select(p => new ValidationErrorViewModel(string.Format("{0} - {1}", config.DisplayName, config.RegularConfig.DisplayName), p[0])));
            }

            return errors;
        }

        /// <summary>
        /// Determines if any of the control output configurations have validation errors.
        /// </summary>
        /// <returns>True if there are no validation errors on any of the view models.</returns>
        public override bool IsValid()
        {
            // Counts error entries rather than messages, so the result is true only when the base,
            // every output view model and both of its sub-configurations all have zero entries.
            int totalErrors = base.Errors.Count;

            foreach (ControlOutputConfigViewModel config in ControlOutputConfigs)
            {
                totalErrors += config.Errors.Count;
                totalErrors += config.AutomaticConfig.Errors.Count;
                totalErrors += config.RegularConfig.Errors.Count;
            }

            return (totalErrors == 0);
        }

        #endregion Methods

    }
}
