/*
 * Parses XMLTV timestamps into a UTC DateTime. A timestamp is fourteen digits followed by a space
 * and a signed hhmm offset, or by a space and GMT. The constructor subtracts the offset so that
 * Value holds the UTC instant, and it keeps the offset and the original string. ToString rebuilds
 * the original offset form, a form in a chosen or preset timezone, Unix seconds, or a custom
 * format. Equality and hashing use only Value, so the same instant written with different offsets
 * compares equal. Parse, TryParse and Convert all go through the constructor.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using FENRIREL.timezone;

namespace FENRIREL.xmltv
{
    /// <summary>
    /// XmltvDateTimer model for building and parsing XMLTV date/time values.
    /// </summary>
    public class XmltvDateTime
    {
        // Timezone references: http://www.iana.org/time-zones
        // http://www.thecodingforums.com/threads/converting-a-date-string-from-utc-to-time-zone-using-timezone-database.799944/

        // Properties
        public readonly DateTime Value;
        /// <summary>
        /// Zone set by SetTimezone, used by ToString when no zone argument is given.
        /// </summary>
        private TimeZones.Zone _Timezone = null;
        /// <summary>
        /// Offset parsed from the string. _isTimeSpan records whether a sign was present.
        /// </summary>
        private TimeSpan _Timespan;
        private Boolean _isTimeSpan = false;
        /// <summary>
        /// Set once a pattern has matched. Until then ToString returns _InitString unchanged.
        /// </summary>
        private Boolean _IsConverted = false;
        private String _InitString = null;

        // Constructor
        public XmltvDateTime(String? value = null)
        {
            _IsConverted = false;
            _InitString = value;
            _Timezone = null;
            _isTimeSpan = false;
            if (value != null)
            {
                int year = 0;
                int month = 0;
                int day = 0;
                int hour = 0;
                int min = 0;
                int sec = 0;
                String sign = "";
                int tsHour = 0;
                int tsMin = 0;
                // Stays at MinValue when neither pattern matches.
                Value = DateTime.MinValue;

                // The ^ sits inside the year group and each alternative ends in $, so the whole
                // string must match.
                Regex rx = new Regex(@"(?<year>^\d{4})(?<month>\d{2})(?<day>\d{2})(?<hour>\d{2})(?<min>\d{2})(?<sec>\d{2})(Z?$|\s(?<sign>[+-])(?<tsHour>\d{2})(?<tsMin>\d{2})$)");
                MatchCollection matches = rx.Matches(value);
                // The GMT pattern is tried only when the offset pattern found nothing. rx is
                // replaced so that the group loop below reads the second pattern's group names.
                if (matches.Count <= 0)
                {
                    rx = new Regex(@"(?<year>^\d{4})(?<month>\d{2})(?<day>\d{2})(?<hour>\d{2})(?<min>\d{2})(?<sec>\d{2})(Z?$|\s(?<gmt>GMT$))");
                    matches = rx.Matches(value);
                }

                if (matches.Count > 0)
                {
                    // Both patterns are anchored at the start, so there is at most one match.
                    foreach (Match match in matches)
                    {
                        foreach (String name in rx.GetGroupNames())
                        {
                            // Numbered groups such as 0 and 1 are skipped. Named groups are sorted
                            // by length and first letter, then checked by full name.
                            if (!Regex.IsMatch(name, @"^[\d]+$") && name != null)
                            {
                                switch (name.Length)
                                {
                                    // sign shares length four with year and hour. The three-letter
                                    // gmt group starts with g, so it is ignored and GMT leaves the
                                    // offset at zero.
                                    case 4:
                                        switch (name[0])
                                        {
                                            case 'y':
                                                if (name == "year") year = int.Parse(match.Groups[name].Value);
                                                break;
                                            case 'h':
                                                if (name == "hour") hour = int.Parse(match.Groups[name].Value);
                                                break;
                                            case 's':
                                                if (name == "sign") sign = match.Groups[name].Value;
                                                break;
                                        }
                                        break;
                                    case 3:
                                        switch (name[0])
                                        {
                                            case 'd':
                                                if (name == "day") day = int.Parse(match.Groups[name].Value);
                                                break;
                                            case 'm':
                                                if (name == "min") min = int.Parse(match.Groups[name].Value);
                                                break;
                                            case 's':
                                                if (name == "sec") sec = int.Parse(match.Groups[name].Value);
                                                break;
                                        }
                                        break;
                                    case 5:
                                        if (name == "month") month = int.Parse(match.Groups[name].Value);
                                        break;
                                    case 10:
                                        if (name == "tsHour") tsHour = int.Parse(match.Groups[name].Value);
                                        break;
                                    case 9:
                                        if (name == "tsMin") tsMin = int.Parse(match.Groups[name].Value);
                                        break;
                                }
                            }
                        }

                        // The fields are read as UTC, then the offset is subtracted. For example,
                        // 12:00:00 with +0130 gives Value 10:30 UTC, and with -0130 gives 13:30
                        // UTC.
                        Value = new DateTime(year, month, day, hour, min, sec, DateTimeKind.Utc);
                        _Timespan = TimeSpan.Zero;
                        if ("+" == sign)
                        {
                            _Timespan = new TimeSpan(tsHour, tsMin, 0);
                            _isTimeSpan = true;
                        }
                        else if ("-" == sign)
                        {
                            // Both parts are negated, so -0130 becomes minus 1 h 30 min rather
                            // than minus 1 h plus 30 min.
                            _Timespan = new TimeSpan(-tsHour, -tsMin, 0);
                            _isTimeSpan = true;
                        }
                        Value = Value.Subtract(_Timespan);
                        _IsConverted = true;
                    }
                }
            }
        }

        // Operators: equals
        public override Boolean Equals(Object? obj)
        {
            if (obj == null) return false;
            XmltvDateTime? xdt = obj as XmltvDateTime;
            if (xdt == null)
                return false;
            // Only the UTC instant is compared; the offset, zone and original text are ignored.
            return Value == xdt.Value;
        }

        public static Boolean operator ==(XmltvDateTime a, XmltvDateTime b)
        {
            // ReferenceEquals covers two nulls. The casts to object keep the null checks from
            // calling this operator again.
            if (ReferenceEquals(a, b))
                return true;
            if ((object)a == null || (object)b == null)
                return false;
            return a.Equals(b);
        }

        public static Boolean operator !=(XmltvDateTime a, XmltvDateTime b)
        {
            return !(a == b);
        }

        // Operators: compare
        // None

        // Equal
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        // ToSTring
        public String ToString(TimeZones.Zone? timezone = null, String? format = null)
        {
            String str = "";
            // Input that did not parse, including null, is returned exactly as given.
            if (!_IsConverted)
                str = _InitString;
            else
            {
                // With no zone from the argument or from SetTimezone, the input form is rebuilt.
                // Adding the offset back restores local time, so 10:30 UTC with +0130 prints as
                // 120000 +0130. A GMT-form value prints as bare digits.
                if (timezone == null && _Timezone == null)
                {
                    if (_isTimeSpan)
                    {
                        str = Value.Add(_Timespan).ToString("yyyyMMddHHmmss");
                        // The sign is written separately because the custom hhmm TimeSpan format
                        // prints only the magnitude.
                        if (_Timespan < TimeSpan.Zero)
                            str += " -";
                        else
                            str += " +";
                        str += _Timespan.ToString(@"hhmm");
                    }
                    else
                        str = Value.ToString("yyyyMMddHHmmss");
                }
                else
                {
                    // An explicit timezone argument takes precedence over the one from
                    // SetTimezone.
                    if (timezone == null)
                        timezone = _Timezone;

                    // A null format gives the XMLTV form, and "unix" gives whole seconds since the
                    // Unix epoch, truncated toward zero. Any other string is a DateTime format
                    // applied to the zone's local time.
                    if (format == null)
                    {
                        // For some reason, FENRIREL.timezone uses UTC for Australia/Sydney
                        if (TimeZones.Database.GetZone("Australia/Sydney").Name == timezone.Name)
                            str = timezone.ConvertToUtc(Value).ToString("yyyyMMddHHmmss");
                        else
                        {
                            // Prints local time followed by the zone's offset at that instant, in
                            // the same ±hhmm form as the input.
                            str = timezone.ConvertToLocal(Value).ToString("yyyyMMddHHmmss");
                            TimeSpan ts = timezone.GetOffset(Value);
                            if (ts < TimeSpan.Zero)
                                str += " -";
                            else
                                str += " +";
                            str += ts.ToString(@"hhmm");
                        }
                    }
                    else if ("unix" == format)
                        str = ((long)(Value - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                    else
                        str = timezone.ConvertToLocal(Value).ToString(format);
                }
            }
            return str;
        }

        // Parsing
        public static Boolean TryParse(String value, out XmltvDateTime result)
        {
            // This fails only when the constructor throws, for example on month 13. Text that
            // matches neither pattern still succeeds, giving Value DateTime.MinValue and a
            // ToString that returns the original text.
            Boolean success = false;
            try
            {
                result = Parse(value);
                success = true;
            }
            catch (Exception)
            {
                result = null;
            }
            return success;
        }

        /// <summary>
        /// Never returns null, because it is the constructor under another name.
        /// </summary>
        public static XmltvDateTime Parse(String value)
        {
            return new XmltvDateTime(value);
        }

        // Convert to a specific timescale
        public static String Convert(String value, TimeZones.Zone timezone)
        {
            // Parses and then formats with the given zone. Text that does not parse comes back
            // unchanged.
            XmltvDateTime xdt = new XmltvDateTime(value);
            return xdt.ToString(timezone);
        }

        // Properties
        public void SetTimezone(TimeZones.Zone zone)
        {
            // Affects only later ToString calls; Value and equality do not change.
            _Timezone = zone;
        }
    }
}
