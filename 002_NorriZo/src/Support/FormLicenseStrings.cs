/*
 * Message texts for the license dialog, most read through EmbeddedData.cp when the type is
 * initialized, plus a holder class for mail fields.
 */
namespace Support
{
    using System.Windows.Forms;

    internal static class AppTexts
    {
        /// <summary>
        /// Default product name for the dialog and its license file name, and caption of several
        /// message boxes.
        /// </summary>
        public static string AppProductName = Application.ProductName;
        /// <summary>
        /// Used as a format string with the product name as its argument when a key is accepted.
        /// </summary>
        public static string ActivationSuccessMessage = EmbeddedData.cp(13511);
        /// <summary>
        /// Shown by button_OK_Click when a long serial fails the check.
        /// </summary>
        public static string ActivationFailedMessage = EmbeddedData.cp(14696);
        /// <summary>
        /// Put before the exception text when SaveLicense cannot write the file.
        /// </summary>
        public static string SaveErrorPrefix = EmbeddedData.cp(14846);
        public static string ReservedMessageA = EmbeddedData.cp(10486);
        public static string ReservedMessageB = EmbeddedData.cp(14933);
        public static string ReservedMessageC = EmbeddedData.cp(14976);
        public static string ReservedMessageD = EmbeddedData.cp(15043);
        public static string ReservedMessageE = EmbeddedData.cp(15104);
        public static string ReservedMessageF = EmbeddedData.cp(15161);
        public static string ReservedMessageG = EmbeddedData.cp(15204);
    }

    /// <summary>
    /// Settable mail sender, subject, body and result texts, with no behaviour of its own.
    /// </summary>
    internal class MailTemplate
    {
        public string sFromName { get; set; }

        public string sFromMail { get; set; }

        public string sMailSubject { get; set; }

        public string sBody { get; set; }

        public string sErrorText { get; set; }

        public string sSuccessText { get; set; }
    }
}
