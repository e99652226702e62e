// Stand-in for the Chronic date parser: Parser.Parse reads a date with an optional time, such as
// "03/14/2021 10:22", "3/4/21 1:05:09 pm", "2021-03-14 10:22" or "14-Mar-2021 10:22", and gives a
// Span whose Start is that moment, or null when the text holds no date it can read.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Chronic
{
    /// <summary>
    /// The span of time a text names; Start is its first moment.
    /// </summary>
    public class Span
    {
        public DateTime? Start { get; }

        public Span(DateTime start)
        {
            Start = start;
        }
    }

    public class Parser
    {
        /// <summary>
        /// A numeric date's first two fields, swapped when the text is no month-first date
        /// (e.g. "25/12/2020").
        /// </summary>
        private const string DAY_FIRST = @"^(\d{1,2})/(\d{1,2})/";

        /// <summary>
        /// Parses the text as a date with an optional time (month first for numeric dates, as
        /// in the US). Returns null when it cannot.
        /// </summary>
        public Span Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            var styles = DateTimeStyles.AllowWhiteSpaces;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, styles, out var result)
                || DateTime.TryParse(Regex.Replace(text, DAY_FIRST, "$2/$1/"), CultureInfo.InvariantCulture, styles, out result))
                return new Span(result);
            return null;
        }
    }
}
