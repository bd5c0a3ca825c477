/*
 * Tests that the remote data tray view model writes the modem power schedule, SMS numbers and FTP
 * details into the logger's configuration, and refuses bad input. Each test builds a fresh
 * DeltaLogger and a tray bound to it, edits tray or FTP details properties, then reads the values
 * back from logger.Config. Refused input appears in an Errors dictionary keyed by the property
 * name. Refused input also leaves the configuration value unchanged.
 */
using System;
using System.Linq;
using Valmebex.Logger.DeltaSeries.Commands;
using Valmebex.Logger.DeltaSeries.UI.ViewModels;
using Valmebex.MVVM.Threading;
using Xunit;

namespace Valmebex.Logger.DeltaSeries.UI.Tests
{
    public class RemoteDataTrayTests
    {
        /// <summary>
        /// Sets HasModem on the logger before the tray is built, then calls HookEvents before
        /// Populate. The helper can be called again on the same logger to read back what an earlier
        /// tray stored.
        /// </summary>
        private static RemoteDataTray CreateTray(DeltaLogger logger)
        {
            logger.Config.LoggerInformation.HasModem.Value = true;
            var tray = new RemoteDataTray(logger, new DispatcherContext());
            tray.HookEvents();
            tray.Populate();
            return tray;
        }

        [Fact]
        public void WindowsAndTheirWeekDaysLandInTheModemSchedule()
        {
            var logger = new DeltaLogger();
            RemoteDataTray tray = CreateTray(logger);

            tray.TransmitStart = new DateTime(2026, 1, 1, 7, 0, 0);
            tray.TransmitEnd = new DateTime(2026, 1, 1, 7, 30, 0);
            tray.TransmitInterval = TimeInterval.EighteenHours;
            // Only flags 0 and 4 are set, so the stored day string has a 1 at positions 0 and 4
            // ("1000100"). AllDays then reads as null rather than false because the set of days is
            // mixed.
            tray.TransmitDaysViewModel.DaysFlags[0].Value = true;
            tray.TransmitDaysViewModel.DaysFlags[4].Value = true;
            tray.ReceiveStart = new DateTime(2026, 1, 1, 20, 0, 0);
            // AllDays set to true sets all seven flags, giving "1111111".
            tray.ReceiveDaysViewModel.AllDays = true;
            tray.StandbyEnd = new DateTime(2026, 1, 1, 23, 15, 0);

            ModemPowerSchedule schedule = logger.Config.ModemPowerSchedule;
            Assert.Equal(TimeInterval.EighteenHours, schedule.TransmitInterval.Value);
            // Only TimeOfDay is compared, so the date part of the stored DateTime is not checked.
            Assert.Equal(new TimeSpan(7, 30, 0), schedule.TransmitWindowEnd.Value.TimeOfDay);
            Assert.Equal("1000100", schedule.TransmitWindowDayFlags.ToString());
            Assert.Null(tray.TransmitDaysViewModel.AllDays);
            Assert.Equal("1111111", schedule.RecieveWindowDayFlags.ToString());
            Assert.Equal(new TimeSpan(20, 0, 0), schedule.RecieveWindowStart.Value.TimeOfDay);
            Assert.Equal(new TimeSpan(23, 15, 0), schedule.StandbyWindowEnd.Value.TimeOfDay);
        }

        [Fact]
        public void TransmittingDailyOpensTheWindowEveryDayForFiveMinutes()
        {
            var logger = new DeltaLogger();
            RemoteDataTray tray = CreateTray(logger);

            tray.TransmitStart = new DateTime(2026, 1, 1, 6, 0, 0);
            // Turning on daily transmit sets the interval to Daily and enables all seven days. It
            // also closes the window five minutes after the start, so a 06:00 start gives a 06:05
            // end.
            tray.TransmitDaily = true;

            ModemPowerSchedule schedule = logger.Config.ModemPowerSchedule;
            Assert.Equal(TimeInterval.Daily, schedule.TransmitInterval.Value);
            Assert.Equal("1111111", schedule.TransmitWindowDayFlags.ToString());
            Assert.Equal(new TimeSpan(6, 5, 0), schedule.TransmitWindowEnd.Value.TimeOfDay);
            // A second tray populated from the same logger reports TransmitDaily as true, so the
            // flag is read back from the stored schedule.
            Assert.True(CreateTray(logger).TransmitDaily);
        }

        [Fact]
        public void AnIntervalThatIsNotOfferedIsRefused()
        {
            var logger = new DeltaLogger();
            RemoteDataTray tray = CreateTray(logger);

            // NineHours is refused, and the schedule keeps its starting value of
            // TimeInterval.None.
            tray.TransmitInterval = TimeInterval.NineHours;

            Assert.Contains("TransmitInterval", tray.Errors.Keys);
            Assert.Equal(TimeInterval.None, logger.Config.ModemPowerSchedule.TransmitInterval.Value);
        }

        [Fact]
        public void SmsNumbersLandInTheSmsConfigurationAndBadOnesAreRefused()
        {
            var logger = new DeltaLogger();
            RemoteDataTray tray = CreateTray(logger);

            tray.HostNumber = "+447700900123";
            tray.AlarmNumber = "07700900456";
            // This number has a letter O where a zero belongs, so it is refused. AlarmNumber2
            // stays empty and the whole tray becomes invalid.
            tray.AlarmNumberTwo = "0770O900456";

            SMSConfiguration sms = logger.Config.SMSConfiguration;
            Assert.Equal("+447700900123", sms.HostNumber1.Value);
            Assert.Equal("07700900456", sms.AlarmNumber1.Value);
            Assert.Equal(string.Empty, sms.AlarmNumber2.Value);
            Assert.Contains("AlarmNumberTwo", tray.Errors.Keys);
            Assert.False(tray.IsValid());

            // With UseXMS on, the host number becomes the first carrier number and the alarm
            // number is cleared. Turning it off restores the numbers typed earlier, so the tray
            // keeps them.
            tray.UseXMS = true;
            Assert.Equal(tray.AvaliableCarrierNumbers[0].Number, sms.HostNumber1.Value);
            Assert.Equal(string.Empty, sms.AlarmNumber1.Value);
            tray.UseXMS = false;
            Assert.Equal("+447700900123", sms.HostNumber1.Value);
            Assert.Equal("07700900456", sms.AlarmNumber1.Value);
        }

        [Fact]
        public void FtpDetailsAreAppliedToTheConfigurationAndBadOnesRefused()
        {
            var logger = new DeltaLogger();
            RemoteDataTray tray = CreateTray(logger);
            var details = new FTPDetailsViewModel(logger, tray);

            // An address with a port is accepted. After the apply command runs, the command can no
            // longer execute, and the tray mirrors the username.
            details.FtpAddress = "ftp.example.org:2121";
            details.FtpUsername = "logger";
            details.FtpPassword = "secret";
            Assert.True(details.ApplyToConfigCommand.CanExecute(null));
            details.ApplyToConfigCommand.Execute(null);

            FTPConfiguration ftp = logger.Config.FTPConfiguration;
            Assert.Equal("ftp.example.org:2121", ftp.FTPServerUrl.Value);
            Assert.Equal("logger", tray.FtpUsername);
            Assert.Equal("#FTP=ftp.example.org:2121,logger,secret", ftp.ToString());
            Assert.False(details.ApplyToConfigCommand.CanExecute(null));

            // Each bad value gives its own error: a space in the host, a 31-character username and
            // a 21-character password. The keys are sorted before comparing, so the test does not
            // depend on the order Errors keeps.
            details.FtpAddress = "bad host";
            details.FtpUsername = new string('u', 31);
            details.FtpPassword = new string('p', 21);
            Assert.Equal(new[] { "FtpAddress", "FtpPassword", "FtpUsername" }, details.Errors.Keys.OrderBy(k => k));
            Assert.False(details.ApplyToConfigCommand.CanExecute(null));
        }

        [Fact]
        public void QueryingByDataLinkNeedsValidFtpDetails()
        {
            var logger = new DeltaLogger();
            RemoteDataTray tray = CreateTray(logger);
            var details = new FTPDetailsViewModel(logger, tray);
            var query = new QueryRemoteCommsViewModel(details);
            // A bad FTP address does not affect the query's validity until the mode is DataLink.
            details.FtpAddress = "bad host";

            Assert.True(query.IsValid());
            query.CommsMode = CommunicationMethod.DataLink;
            Assert.False(query.IsValid());
        }
    }
}
