// Stands in for cssys.SDate of the author's cssys library: a value that is either a full date (year, month and
// day present) or a span (a length of months, days and time), as CsCalcLib (002), CsCalcNoDateLib (004) and
// CalcTextBox (001) use it. Written from those callers.

namespace cssys
{
    public class SDate
    {
        /// <summary>
        /// The order of the three date fields: year first, or month first.
        /// </summary>
        public enum LocationType
        {
            YMD,
            MDY,
        }

        /// <summary>
        /// The field order used to print dates and to read three date fields (process-wide).
        /// </summary>
        public static LocationType Location { get; set; } = LocationType.YMD;

        /// <summary>
        /// Location by its name ("YMD" or "MDY").
        /// </summary>
        public static string LocationString
        {
            get => Location.ToString();
            set => Location = Enum.Parse<LocationType>(value);
        }

        // A span's months count as the mean Gregorian month (365.2425 days / 12 = 2,629,746 seconds)
        // when read as ticks.
        private const long TicksPerMonth = 2_629_746 * TimeSpan.TicksPerSecond;

        private bool _isFullDate;
        // the full date
        private DateTime _date;
        // the span: whole months, and days with the time as ticks
        private int _months;
        private long _time;

        /// <summary>
        /// Now, as a full date.
        /// </summary>
        public SDate()
            : this(DateTime.Now)
        {
        }

        public SDate(DateTime date)
        {
            _isFullDate = true;
            _date = date;
        }

        /// <summary>
        /// A span of the given number of ticks.
        /// </summary>
        public SDate(long ticks)
        {
            _time = ticks;
        }

        /// <summary>
        /// 0 means absent; a value missing the year, the month or the day is a span of the fields given.
        /// </summary>
        public SDate(int year, int month, int day, int hour, int minute, int second)
        {
            Set(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Reads the text forms that ToString prints: "y/m/d" (or "m/d/y" by Location) with an optional "_h:m[:s]"
        /// ('_', space or tab before the time), "m/d", "d" and "h:m[:s]". '@' makes a span of the fields given
        /// ("@-" a negative one); without it, or with '#', missing fields come from the current date.
        /// </summary>
        public SDate(string text)
        {
            var s = text.Trim();
            var isSpan = s.StartsWith('@');
            if (isSpan || s.StartsWith('#'))
                s = s.Substring(1);
            var negative = isSpan && s.StartsWith('-');
            if (negative)
                s = s.Substring(1);

            var parts = s.Split(['_', ' ', '\t']);
            if (parts.Length > 2)
                throw new FormatException("The date string format is illegal.");
            string datePart = parts[0];
            string timePart = parts.Length > 1 ? parts[1] : null;
            if (timePart == null && datePart.Contains(':'))
            {
                timePart = datePart;
                datePart = null;
            }

            var now = DateTime.Now;
            int year = isSpan ? 0 : now.Year;
            int month = isSpan ? 0 : now.Month;
            int day = isSpan ? 0 : now.Day;
            int hour = 0, minute = 0, second = 0;
            if (datePart != null)
            {
                var date = datePart.Split(['/', '-']).Select(int.Parse).ToArray();
                switch (date.Length)
                {
                    case 1:
                        day = date[0];
                        break;
                    case 2:
                        month = date[0];
                        day = date[1];
                        break;
                    case 3:
                        if (Location == LocationType.YMD)
                        {
                            year = date[0];
                            month = date[1];
                            day = date[2];
                        }
                        else
                        {
                            month = date[0];
                            day = date[1];
                            year = date[2];
                        }
                        break;
                    default:
                        throw new FormatException("The date string format is illegal.");
                }
            }
            if (timePart != null)
            {
                var time = timePart.Split(':').Select(int.Parse).ToArray();
                if (time.Length < 2 || time.Length > 3)
                    throw new FormatException("The time string format is illegal.");
                hour = time[0];
                minute = time[1];
                second = time.Length > 2 ? time[2] : 0;
            }
            Set(year, month, day, hour, minute, second);
            if (negative)
            {
                var n = -this;
                _months = n._months;
                _time = n._time;
            }
        }

        private SDate(int months, long time)
        {
            _months = months;
            _time = time;
        }

        private void Set(int year, int month, int day, int hour, int minute, int second)
        {
            if (year != 0 && month != 0 && day != 0)
            {
                _isFullDate = true;
                _date = new DateTime(year, month, day, hour, minute, second);
            }
            else
            {
                _months = year * 12 + month;
                _time = new TimeSpan(day, hour, minute, second).Ticks;
            }
        }

        /// <summary>
        /// Year, month and day are present; otherwise the value is a span.
        /// </summary>
        public bool IsFullDate => _isFullDate;

        /// <summary>
        /// The full date; a span has none.
        /// </summary>
        public DateTime Date => _isFullDate ? _date : throw new InvalidOperationException("A span has no date.");

        /// <summary>
        /// The numeric value: a full date's DateTime ticks, or a span's length in ticks.
        /// </summary>
        public long Ticks => _isFullDate ? _date.Ticks : _months * TicksPerMonth + _time;

        /// <summary>
        /// Date + span gives a date (months first, then days and time); span + span gives a span.
        /// </summary>
        public static SDate operator +(SDate a, SDate b)
        {
            if (a._isFullDate && b._isFullDate)
                throw new ArgumentOutOfRangeException(nameof(b), "A date cannot be added to a date.");
            if (b._isFullDate)
                return b + a;
            if (a._isFullDate)
                return new SDate(a._date.AddMonths(b._months).AddTicks(b._time));
            return new SDate(a._months + b._months, a._time + b._time);
        }

        /// <summary>
        /// Date - date gives the span between them; otherwise a + (-b).
        /// </summary>
        public static SDate operator -(SDate a, SDate b)
        {
            if (a._isFullDate && b._isFullDate)
                return new SDate((a._date - b._date).Ticks);
            return a + -b;
        }

        /// <summary>
        /// The negative span; a date has none.
        /// </summary>
        public static SDate operator -(SDate a)
        {
            if (a._isFullDate)
                throw new ArgumentOutOfRangeException(nameof(a), "A date has no negative.");
            return new SDate(-a._months, -a._time);
        }

        /// <summary>
        /// A date as "y/m/d" or "m/d/y" (by Location), a span as "d", "m/d" or "h:mm[:ss]"; a non-zero time
        /// follows after '_' ("y/m/d_h:mm[:ss]"). A negative span starts with '-'. Spans carry no '@' here:
        /// SCValue.String puts it before them.
        /// </summary>
        public override string ToString()
        {
            if (_isFullDate)
            {
                var date = Location == LocationType.YMD
                    ? $"{_date.Year}/{_date.Month}/{_date.Day}"
                    : $"{_date.Month}/{_date.Day}/{_date.Year}";
                return Join(date, Time(_date.Hour, _date.Minute, _date.Second));
            }

            var months = _months;
            var time = _time;
            var sign = string.Empty;
            if (months <= 0 && time <= 0 && (months != 0 || time != 0))
            {
                sign = "-";
                months = -months;
                time = -time;
            }
            var t = new TimeSpan(time);
            var times = Time(t.Hours, t.Minutes, t.Seconds);
            if (months == 0 && t.Days == 0 && times != null)
                return sign + times;
            return sign + Join(months != 0 ? $"{months}/{t.Days}" : t.Days.ToString(), times);
        }

        private static string Time(int hour, int minute, int second)
        {
            if (hour == 0 && minute == 0 && second == 0)
                return null;
            return second == 0 ? $"{hour}:{minute:00}" : $"{hour}:{minute:00}:{second:00}";
        }

        private static string Join(string date, string time) => time == null ? date : date + "_" + time;
    }
}
