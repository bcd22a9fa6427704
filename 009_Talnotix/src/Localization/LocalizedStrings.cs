/*
 * Supplies the updater's user-facing texts in German or English, picking the table anew on each
 * property read from the first two letters of the current thread's UI culture. Both tables use the
 * same keys, and each public property is a plain lookup under its own name. Texts that contain {0}
 * are format strings, which MainWindow fills with the Windows Installer error code through
 * string.Format; titles and button captions are shown as they stand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talnotix.Drive.Setup.Updater.UI;

namespace Localization
{
    internal static class LocalizedStrings
    {
        /// <summary>
        /// English table, and the fallback for every culture that is not matched as German. Its
        /// keys must match GermanMessages, because a property whose key is missing from the
        /// selected table throws KeyNotFoundException. In the product-name texts the doubled braces
        /// are escapes, so string.Format outputs single braces there.
        /// </summary>
        private static readonly Dictionary<string, string> EnglishMessages = new Dictionary<string, string>
        {
            ["Warning"] = "Warning",
            ["Error"] = "Error",
            ["RestartNow"] = "Restart now",
            ["RestartLater"] = "Restart later",
            ["UpdateInProgressTitle"] = "Update in progress",
            ["UpdateInProgressMessage"] = "Please wait until the update is finished. Once the Windows Installer processes have been stopped, you can choose between restarting now or later.",
            ["RestartRequiredTitle"] = "Restart required",
            ["RestartRequiredMessage"] = "Please restart your PC now or later so that the changes can take effect, especially regarding new/updated device drivers.",
            ["RestartRequiredOnFastStartupMessage"] = "Please shut down your PC and start it again after waiting at least 15 seconds. This allows the changes to take effect, especially regarding new/updated device drivers.\r\n\r\nStarting your PC via 'Restart' instead of 'Shut Down' may not work.\r\nAlso, starting your PC via 'Sleep' may prevent the changes from taking effect.",
            ["UpdateFailedMessage"] = "The update process could not be completed successfully.\r\nWindows Installer error code: {0}.",
            ["MsiErrorCode_1500_1618_Message"] = "Another setup process already running.\r\nPlease wait for this or stop this first.\r\nThen restart the update.\r\nWindows Installer error code: {0}.",
            ["MsiErrorCode_1631_Message"] = "This version of Talnotix Drive'({{$ProductName}}) is not compatible with the operating system you're running. Check the Windows version this version of Talnotix Drive supports.\r\nWindows Installer error code: {0}.",
            ["MsiErrorCode_1632_Message"] = "Too less space on the disk.\r\nPlease release disk space and restart the update.\r\nWindows Installer error code: {0}.",
            ["MsiErrorCode_1625_Message"] = "Administrative permissions required.\r\nPlease restart the update and confirm the prompt asking for elevated privileges.\r\nWindows Installer error code: {0}.",
            ["MsiErrorCode_1601_1719_Message"] = "Your Windows Installer ist not working properly.\r\nPlease restart it and try again then.\r\nIf it still doesn't work, restart your computer, too.\r\nWindows Installer error code: {0}.",
            ["MsiErrorCode_1923_Message"] = "Missing or incomplete registry entries.\r\nPlease correct them and try again then.\r\nWindows Installer error code: {0}.",
            ["MsiErrorCode_1730_Message"] = "Windows restart needed.\r\nPlease restart Windows and try it again then.\r\nWindows Installer error code: {0}.",
            ["MsiErrorCode_1704_Message"] = "No or invalid installation data available.\r\nPlease try it again then.\r\nWindows Installer error code: {0}."
        };

        /// <summary>
        /// German table, chosen only when the culture prefix equals
        /// Configuration.GermanCultureCode. Adding a text means adding the same key here, in
        /// EnglishMessages and as a property below.
        /// </summary>
        private static readonly Dictionary<string, string> GermanMessages = new Dictionary<string, string>
        {
            ["Warning"] = "Warning",
            ["Error"] = "Fehler",
            ["RestartNow"] = "Jetzt neu starten",
            ["RestartLater"] = "Später neu starten",
            ["UpdateInProgressTitle"] = "Update wird durchgeführt",
            ["UpdateInProgressMessage"] = "Bitte warten Sie, bis das Update abgeschlossen ist. Sobald die Windows Installer-Prozesse beendet wurden, können Sie sich zwischen jetzt oder später Neustarten entscheiden.",
            ["RestartRequiredTitle"] = "Neustart erforderlich",
            ["RestartRequiredMessage"] = "Bitte starten Sie Ihren PC später oder jetzt neu, damit die Änderungen wirksam werden können, insbesondere im Hinblick auf neue/aktualisierte Gerätetreiber.",
            ["RestartRequiredOnFastStartupMessage"] = "Bitte fahren Sie Ihren PC herunter und starten Sie ihn nach mindestens 15 Sekunden neu. Dadurch können die Änderungen wirksam werden, insbesondere im Hinblick auf neue/aktualisierte Gerätetreiber.\r\n\r\nDas Starten Ihres PCs über 'Neu starten' anstelle von 'Herunterfahren' funktioniert eventuell nicht.\r\nAuch das Starten Ihres PCs über 'Energie sparen' (Sleep bzw. Standby) kann ein Wirksamwerden der Änderungen verhindern.",
            ["UpdateFailedMessage"] = "Der Aktualisierungsvorgang konnte nicht erfolgreich abgeschlossen werden.\r\nWindows Installer Fehlercode: {0}.",
            ["MsiErrorCode_1500_1618_Message"] = "Ein anderer Installationsvorgang wird bereits ausgeführt.\r\nBitte warten Sie, bis dieser abgeschlossen ist oder stoppen Sie diesen zunächst.\r\nStarten Sie die Aktualisierung danach erneut.\r\nWindows Installer Fehlercode: {0}.",
            ["MsiErrorCode_1631_Message"] = "Diese Version von Talnotix Drive'({{$ProductName}}) ist nicht mit dem von Ihnen verwendeten Betriebssystem kompatibel.\r\nTipp: Prüfen Sie welche Windows-Version von dieser Version von Talnotix Drive unterstützt wird.\r\nWindows Installer Fehlercode: {0}.",
            ["MsiErrorCode_1632_Message"] = "Der verfügbare Speicherplatz auf Ihrer Festplatte ist nicht ausreichend.\r\nBitte geben Sie Speicherplatz frei und starten Sie die Aktualisierung dann erneut.\r\nWindows Installer Fehlercode: {0}.",
            ["MsiErrorCode_1625_Message"] = "Diese Operation erfordert administrative Rechte.\r\nStarten Sie die Aktualisierung bitte erneut und bestätigen Sie die Nachfrage mit Administratorrechten erteilt werden sollen.\r\nWindows Installer Fehlercode: {0}.",
            ["MsiErrorCode_1601_1719_Message"] = "Ihr Windows Installer funktioniert nicht richtig.\r\nBitte starten Sie ähm neu und versuchen Sie es dann erneut.\r\nFalls es nicht funktioniert, starten Sie auch den Computer neu.\r\nWindows Installer Fehlercode: {0}.",
            ["MsiErrorCode_1923_Message"] = "Fehlende oder unvollständige Registry-Einträge.\r\nBitte beheben Sie die Probleme und versuchen Sie es dann erneut.\r\nWindows Installer Fehlercode: {0}.",
            ["MsiErrorCode_1730_Message"] = "Windows-Neustart nötig.\r\nBitte starten Sie Windows neu und versuchen Sie es dann erneut.\r\nWindows Installer Fehlercode: {0}.",
            ["MsiErrorCode_1704_Message"] = "Fehlende oder ungültige Installationsdaten verfügbar.\r\nBitte versuchen Sie es erneut.\r\nWindows Installer Fehlercode: {0}."
        };

        /// <summary>
        /// Evaluated on every access and never cached, so a culture set by App.SetUiCulture before
        /// a text is read is honoured. The culture name is cut to two letters and lowercased:
        /// "de-AT" gives "de" and "en-US" gives "en", and only a prefix equal to
        /// Configuration.GermanCultureCode picks German. The name needs at least two characters,
        /// because Substring throws otherwise, as it does for the invariant culture with its empty
        /// name.
        /// </summary>
        private static Dictionary<string, string> CurrentMessages => Thread.CurrentThread.CurrentUICulture.Name.Substring(0, 2).ToLowerInvariant() == Configuration.GermanCultureCode ? GermanMessages : EnglishMessages;

        /// <summary>
        /// Caption of the notice shown when the user delays the restart while fast startup counts
        /// as enabled.
        /// </summary>
        public static string Warning => CurrentMessages["Warning"];

        /// <summary>
        /// Caption of the error box shown for any exit code that is not a restart code.
        /// </summary>
        public static string Error => CurrentMessages["Error"];

        /// <summary>
        /// This title and the message below are shown from the window's construction until an exit
        /// code arrives.
        /// </summary>
        public static string UpdateInProgressTitle => CurrentMessages["UpdateInProgressTitle"];

        public static string UpdateInProgressMessage => CurrentMessages["UpdateInProgressMessage"];

        /// <summary>
        /// Captions of the two buttons that become visible once a restart code has been read.
        /// </summary>
        public static string RestartNow => CurrentMessages["RestartNow"];

        public static string RestartLater => CurrentMessages["RestartLater"];

        /// <summary>
        /// These replace the in-progress title and message once a restart code arrives.
        /// </summary>
        public static string RestartRequiredTitle => CurrentMessages["RestartRequiredTitle"];

        public static string RestartRequiredMessage => CurrentMessages["RestartRequiredMessage"];

        /// <summary>
        /// Shown before closing when the user picks restart later and fast startup counts as
        /// enabled.
        /// </summary>
        public static string RestartRequiredOnFastStartupMessage => CurrentMessages["RestartRequiredOnFastStartupMessage"];

        /// <summary>
        /// Fallback for codes without their own text; for 1603, for example, the result ends with
        /// "Windows Installer error code: 1603."
        /// </summary>
        public static string UpdateFailedMessage => CurrentMessages["UpdateFailedMessage"];

        /// <summary>
        /// Both 1500 and 1618 map to this text, as 1601 and 1719 map to the combined text further
        /// down; each name lists the codes it covers.
        /// </summary>
        public static string MsiErrorCode_1500_1618_Message => CurrentMessages["MsiErrorCode_1500_1618_Message"];

        /// <summary>
        /// Each single-code text is chosen by the code in its name, in the switch of
        /// MainWindow.GetMessageTextForErrorCode.
        /// </summary>
        public static string MsiErrorCode_1631_Message => CurrentMessages["MsiErrorCode_1631_Message"];

        public static string MsiErrorCode_1632_Message => CurrentMessages["MsiErrorCode_1632_Message"];

        public static string MsiErrorCode_1625_Message => CurrentMessages["MsiErrorCode_1625_Message"];

        public static string MsiErrorCode_1601_1719_Message => CurrentMessages["MsiErrorCode_1601_1719_Message"];

        public static string MsiErrorCode_1923_Message => CurrentMessages["MsiErrorCode_1923_Message"];

        public static string MsiErrorCode_1730_Message => CurrentMessages["MsiErrorCode_1730_Message"];

        /// <summary>
        /// A new error text needs a key in both tables, a property here and a case in that switch.
        /// </summary>
        public static string MsiErrorCode_1704_Message => CurrentMessages["MsiErrorCode_1704_Message"];
    }
}
