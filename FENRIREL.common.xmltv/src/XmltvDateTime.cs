/*
 * Parses timestamps of fourteen digits, year down to second, optionally followed by a signed
 * four-digit hour and minute offset, into a UTC DateTime. It also keeps the raw text and the
 * parsed offset. ToString writes the value back in one of several forms: its original form,
 * converted through a time zone passed in or set earlier with SetTimezone, as a Unix second count,
 * or with a custom format. Equality and hashing use only the UTC instant, so different offsets
 * naming the same moment compare equal.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using FENRIREL.Common;

namespace FENRIREL.common.xmltv
{
     public class XmltvDateTime
     {
          /// <summary>
          /// The UTC instant. It is DateTime.MinValue when the input is null or matches neither
          /// pattern, so all such instances compare equal.
          /// </summary>
          public readonly DateTime Value;
          private TimeZones.Zone _localtimezone;
          /// <summary>
          /// The offset as parsed, kept so ToString can restore the original local time. It is zero
          /// when the input has no offset.
          /// </summary>
          private TimeSpan _offset;
          /// <summary>
          /// True only when a sign was present; this decides whether the original form gets an
          /// offset suffix.
          /// </summary>
          private bool _isSetOffset;
          private bool _valid;
          /// <summary>
          /// The original text, returned by ToString when parsing did not succeed.
          /// </summary>
          private string _rawdate;

          public XmltvDateTime(string value = null)
          {
               _valid = false;
               _rawdate = value;
               _localtimezone = null;
               _isSetOffset = false;
               if (value != null)
               {
                    int year = 0;
                    int month = 0;
                    int day = 0;
                    int hour = 0;
                    int min = 0;
                    int sec = 0;
                    string offsetSign = "";
                    int offsettHour = 0;
                    int offsettMin = 0;
                    Value = DateTime.MinValue;
                    // The offset form is tried first, and whitespace is allowed at both ends and
                    // around the sign. Both patterns are anchored, so there is at most one match
                    // and the loop below runs once or not at all.
                    Regex r = new Regex(@"^\s*(?<year>\d{4})(?<month>\d{2})(?<day>\d{2})(?<hour>\d{2})(?<min>\d{2})(?<sec>\d{2})\s*(?<sign>[-+])\s*(?<offsethour>\d{2})(?<offsetmin>\d{2})\s*$");
                    MatchCollection m = r.Matches(value);
                    if (0 >= m.Count)
                    {
                         r = new Regex(@"^\s*(?<year>\d{4})(?<month>\d{2})(?<day>\d{2})(?<hour>\d{2})(?<min>\d{2})(?<sec>\d{2})\s*$");
                         m = r.Matches(value);
                    }
                    // The patterns check digit counts only, so an out-of-range part such as month
                    // 13 makes the DateTime constructor throw instead of producing a result.
                    if (0 < m.Count)
                    {
                         foreach (Match m2 in m)
                         {
                              foreach (string g in r.GetGroupNames())
                              {
                                   // GetGroupNames also returns the numbered whole-match group 0,
                                   // which this test skips.
                                   if (!Regex.IsMatch(g, @"^\d+$"))
                                   {
                                        switch (g)
                                        {
                                             case "year":
                                                  year = int.Parse(m2.Groups[g].Value);
                                                  break;

                                             case "month":
                                                  month = int.Parse(m2.Groups[g].Value);
                                                  break;

                                             case "day":
                                                  day = int.Parse(m2.Groups[g].Value);
                                                  break;

                                             case "hour":
                                                  hour = int.Parse(m2.Groups[g].Value);
                                                  break;

                                             case "min":
                                                  min = int.Parse(m2.Groups[g].Value);
                                                  break;

                                             case "sec":
                                                  sec = int.Parse(m2.Groups[g].Value);
                                                  break;

                                             case "sign":
                                                  offsetSign = m2.Groups[g].Value;
                                                  break;

                                             case "offsethour":
                                                  offsettHour = int.Parse(m2.Groups[g].Value);
                                                  break;

                                             case "offsetmin":
                                                  offsettMin = int.Parse(m2.Groups[g].Value);
                                                  break;
                                        }
                                   }
                              }
                              Value = new DateTime(year, month, day, hour, min, sec, System.DateTimeKind.Utc);
                              _offset = new TimeSpan(0);
                              if ("+" == offsetSign)
                              {
                                   _offset = new TimeSpan(offsettHour, offsettMin, 0);
                                   _isSetOffset = true;
                              }
                              else if ("-" == offsetSign)
                              {
                                   _offset = new TimeSpan(-offsettHour, -offsettMin, 0);
                                   _isSetOffset = true;
                              }
                              // Subtracting the offset turns local time into UTC. 12:00:00 with
                              // +0130 becomes 10:30:00. With -0130, whose hour and minute are both
                              // negated, it becomes 13:30:00.
                              Value = Value.Subtract(_offset);
                              _valid = true;
                         }
                    }
               }
          }
          public override bool Equals(object obj)
          {
               if (obj == null)
               {
                    return false;
               }
               XmltvDateTime o = obj as XmltvDateTime;
               if ((object)o == null)
               {
                    return false;
               }
               // Only the instant counts: 12:00:00 +0100 equals 11:00:00 +0000 on the same day.
               // GetHashCode uses the same field, so the two stay consistent.
               return Value == o.Value;
          }

          public static bool operator ==(XmltvDateTime a, XmltvDateTime b)
          {
               // If both are null, or both are same instance, return true.
               if (System.Object.ReferenceEquals(a, b))
               {
                    return true;
               }

               // If one is null, but not both, return false.
               if (((object)a == null) || ((object)b == null))
               {
                    return false;
               }

               return a.Equals(b);
          }

          public static bool operator !=(XmltvDateTime a, XmltvDateTime b)
          {
               return !(a == b);
          }

          public override int GetHashCode()
          {
               return Value.GetHashCode();
          }

          public string ToString(TimeZones.Zone timezone = null, string format = null)
          {
               string s = "";
               // Invalid input is given back unchanged, which is null for an instance built from
               // null.
               if (!_valid)
               {
                    s = _rawdate;
               }
               else if (timezone == null && _localtimezone == null)
               {
                    //no zone to convert to, so return same as we got
                    if (_isSetOffset)
                    {
                         // Adding the offset back restores the input's local time. The sign is
                         // written explicitly because a custom TimeSpan format omits it, so -0130
                         // comes out as " -0130" after the digits. A zero offset writes " +0000".
                         s = Value.Add(_offset).ToString("yyyyMMddHHmmss");
                         if (_offset < TimeSpan.Zero)
                         {
                              s += " -";
                         }
                         else
                         {
                              s += " +";
                         }
                         s += _offset.ToString(@"hhmm");
                    }
                    else
                    {
                         // Without a parsed offset, the UTC value is written with no suffix,
                         // matching the input.
                         s = Value.ToString("yyyyMMddHHmmss");
                    }
               }
               else
               {
                    // A zone passed in takes precedence over the one set by SetTimezone.
                    if (timezone == null)
                    {
                         timezone = _localtimezone;
                    }
                    // The format argument is used only on this branch. With no zone passed or set,
                    // it is ignored and the original form is written.
                    if (format == null)
                    {
                         // A zone with the same name as the database's UTC zone gets no offset
                         // suffix.
                         if (TimeZones.Database.GetZone("UTC").Name == timezone.Name)
                         {
                              s = timezone.ConvertToUtc(Value).ToString("yyyyMMddHHmmss");
                         }
                         else
                         {
                              s = timezone.ConvertToLocal(Value).ToString("yyyyMMddHHmmss");
                              // The suffix uses the offset the zone returns for this instant, with
                              // its sign written as in the original-form branch.
                              TimeSpan offset = timezone.GetOffset(Value);
                              if (offset < TimeSpan.Zero)
                              {
                                   s += " -";
                              }
                              else
                              {
                                   s += " +";
                              }
                              s += offset.ToString(@"hhmm");
                         }
                    }
                    else if ("U" == format)
                    {
                         // Unix seconds are counted from the UTC instant, whatever the zone.
                         s = ((long)(Value - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                    }
                    else
                    {
                         // Any other format string is applied as a DateTime format to the zone's
                         // local time.
                         s = timezone.ConvertToLocal(Value).ToString(format);
                    }
               }

               return s;
          }

          /// <summary>
          /// The constructor throws only on out-of-range parts, so this returns false only then.
          /// Text matching neither pattern still returns true, with an instance that formats back
          /// as the raw text.
          /// </summary>
          public static bool TryParse(string value, out XmltvDateTime result)
          {
               bool ret = false;
               try
               {
                    result = Parse(value);
                    ret = true;
               }
               catch (Exception)
               {
                    result = null;
               }
               return ret;
          }

          public static XmltvDateTime Parse(string value)
          {
               return new XmltvDateTime(value);
          }

          /// <summary>
          /// With a null zone this gives the input's original form, since a new instance has no
          /// zone set.
          /// </summary>
          public static string Convert(string value, TimeZones.Zone timezone)
          {
               XmltvDateTime d = new XmltvDateTime(value);
               return d.ToString(timezone);
          }

          /// <summary>
          /// Sets the default zone for ToString; null clears it.
          /// </summary>
          public void SetTimezone(TimeZones.Zone zone)
          {
               _localtimezone = zone;
          }
     }
}
