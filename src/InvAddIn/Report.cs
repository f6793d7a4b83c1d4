using System;

namespace InvAddIn
{
    /// <summary>
    /// Zaznam do report je za celou sessionu uzavreneho souboru.
    /// Obsahuje: Identifikátor souboru, Pracovní prostředí, Uživatelské jméno, Čas uzavření souboru, Součet času s otevřeným souborem.
    /// </summary>
    class Report
    {
        public string DocIdentificator { get; set; }
        public string DocType { get; set; }
        public string UserName { get; set; }
        public DateTime RecordCompleted { get; set; }
        public TimeSpan ExpendedTime { get; set; }


        /// <summary>
        /// All values are stored as given, with no validation; ExpendedTime carries the summed
        /// session duration for the closed document.
        /// </summary>
        public Report (string docIdentificator, string docType, string userName, DateTime currentTime, TimeSpan docSessionDuration)
        {
            DocIdentificator = docIdentificator;
            DocType = docType;
            UserName = userName;
            RecordCompleted = currentTime;
            ExpendedTime = docSessionDuration;
        }
    }
}
