/*
 * Gathers the site name, serial number, phone number and logger type for a new site and validates
 * each field inside its setter. Each setter first removes its own key from Errors, then re-runs
 * the Validation helpers and raises change notification for IsValid. Changing SelectedLoggerType
 * reassigns PhoneNumber to itself, so the phone rules are re-checked against the new type's
 * HasModem. ForceValidation uses the same self-assignment to run every field's checks at once, and
 * GetSiteArgs packages the final values.
 */
using System.Collections.Generic;
using Valmebex.MVVM;
using Valmebex.MVVM.Threading;
using Valmebex.Logger.DeltaSeries;

namespace Valmebex.Logger.DeltaSeries.UI.ViewModels
{
    public class CreateSiteViewModel : ViewModelBase
    {
         private const int MAX_NAME_LENGTH = 30;
        private const int MAX_PHONENUMBER_LENGTH = 30;
        private string m_SiteName = string.Empty;
        private string m_PhoneNumber = string.Empty;
        private string m_SerialNumber = string.Empty;

        private DeltaManager m_Manager;
        private ContextCollection<LoggerType> m_AvaliableLoggerTypes;
        private LoggerType m_SelectedLoggerType;

        public bool IsValid
        {
            get
            {
                // The phone number is required only for logger types with a modem; empty fields
                // fail here even before any setter has recorded an error in Errors.
                if (PhoneNumber.Length == 0 && SelectedLoggerType.HasModem)
                {
                    return false;
                }

                if (SiteName.Length == 0)
                {
                    return false;
                }

                if (SerialNumber.Length == 0)
                {
                    return false;
                }

                if (Errors.Count > 0)
                {
                    return false;
                }

                return true;
            }
        }

        public LoggerType SelectedLoggerType
        {
            get { return m_SelectedLoggerType; }
            set
            {
                m_SelectedLoggerType = value;
                OnPropertyChanged("IsValid");
                // Self-assignment re-runs phone validation, so switching to a type without a modem
                // drops a previous phone error and switching to one with a modem applies the
                // checks.
                PhoneNumber = PhoneNumber;
                OnPropertyChanged("SelectedLoggerType");

            }
        }

        public ContextCollection<LoggerType> AvaliableLoggerTypes
        {
            get { return m_AvaliableLoggerTypes; }

            set
            {
                m_AvaliableLoggerTypes = value;
                OnPropertyChanged("AvaliableLoggerTypes");
            }

        }

        public string SerialNumber
        {
            get { return m_SerialNumber; }
            set
            {
                m_SerialNumber = value;
                bool hasValidCharacters = true;
                Errors.Remove("SerialNumber");

                //validate the serial number
                List<char> invalidCharacters = new List<char>();
                // Every non-digit character is collected; for example "12A4B6" yields 'A' and 'B'
                // for the invalid-character error.
                foreach (char c in m_SerialNumber)
                {
                    if (!char.IsDigit(c))
                    {
                        invalidCharacters.Add(c);
                    }
                }

                if (invalidCharacters.Count > 0)
                {
                    Validation.SetInvalidCharacterError(this, "SerialNumber",
                                                        invalidCharacters,
                                                        Resources.String_LoggerInformation_SerialNumber);
                    hasValidCharacters = false;
                }

                // The length check with 6 runs only when all characters are digits, including for
                // an empty string.
                if (hasValidCharacters)
                {
                    Validation.ValidateStringLength(this, "SerialNumber",
                                                    m_SerialNumber,
                                                    Resources.String_LoggerInformation_SerialNumber, 6, false);
                }

                OnPropertyChanged("IsValid");
                OnPropertyChanged("SerialNumber");
            }
        }

        public string PhoneNumber
        {
            get { return m_PhoneNumber; }
            set
            {
                m_PhoneNumber = value;
                Errors.Remove("PhoneNumber");

                //validate phone number
                if (SelectedLoggerType.HasModem &&
                    Validation.ValidateStringLength(this, "PhoneNumber",
                                                    m_PhoneNumber, Resources.String_LoggerInformation_PhoneNumber,
                                                    MAX_PHONENUMBER_LENGTH, false))
                {
                    Validation.ValidatePhoneNumber(this, "PhoneNumber",
                                                   m_PhoneNumber, MAX_PHONENUMBER_LENGTH, false);
                }

                OnPropertyChanged("IsValid");
                OnPropertyChanged("PhoneNumber");
            }
        }

        public string SiteName
        {
            get { return m_SiteName; }
            set
            {
                // ALWAYS trim trailing space characters
                m_SiteName = value.TrimEnd();

                Errors.Remove("SiteName");

                //validate name
                if (Validation.ValidateStringLength(this, "SiteName", m_SiteName, Resources.String_SiteName, MAX_NAME_LENGTH, false))
                {
                    // The GSM 7-bit character check runs only after the name passes the length
                    // check.
                    Validation.ValidateGSM7Bit(this, "SiteName", Resources.String_SiteName, m_SiteName);
                }



                OnPropertyChanged("IsValid");
                OnPropertyChanged("SiteName");
            }
        }

        public CreateSiteViewModel(IContext context, DeltaManager manager)
        {
            m_Manager = manager;
            AvaliableLoggerTypes = new ContextCollection<LoggerType>(context);
            AvaliableLoggerTypes.AddRange(LoggerType.AllTypes);
            // Requires LoggerType.AllTypes to be non-empty; a type must be selected before the
            // PhoneNumber setter is triggered, because that setter reads
            // SelectedLoggerType.HasModem.
            SelectedLoggerType = AvaliableLoggerTypes[0];
        }

        public void ForceValidation()
        {
            // Each self-assignment re-runs that field's setter validation without changing the
            // value.
            SiteName = SiteName;
            PhoneNumber = PhoneNumber;
            SerialNumber = SerialNumber;
        }

        public NewLoggerArguments GetSiteArgs()
        {
            // For types without a modem an empty phone number is passed, even if one was entered.
            return new NewLoggerArguments(SiteName,SerialNumber,SelectedLoggerType.HasModem?PhoneNumber:string.Empty,SelectedLoggerType);
        }

    }
}
