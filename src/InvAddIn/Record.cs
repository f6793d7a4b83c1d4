using System;

namespace InvAddIn
{
    /// <summary>
    /// Zaznam do statistiky je pro konkretni dokument. Obsahuje cas posledni uzavreni dokumnetu a cas, ktery v tomto dokumentu byl strante stravan
    /// </summary>
    class Record
    {
        public DateTime DocsLastTimeStamp { get; set; }
        public TimeSpan DocSessionDuration { get; set; }

        /// <summary>
        /// The second argument is stored as the initial accumulated duration; callers pass a zero
        /// span to start a fresh record.
        /// </summary>
        public Record(DateTime lastTimeStamp, TimeSpan sessionDuration)
        {
            DocsLastTimeStamp = lastTimeStamp;
            DocSessionDuration = sessionDuration;
        }
    }
}
