/*
 * Computes donators' license credit balances and expiry dates from a timeline of donations and
 * license debits, and handles the file formats that feed it. Credits calls BuildEventTimeline to
 * merge donations, custom license periods, license additions and past consumption into one
 * date-sorted list. It then walks that list, lowering the balance at a yearly rate and applying
 * coupling and reset rules, and PrintUserCreditStatement turns the list and the resulting credit
 * arrays into a text report. Price_List_Value supplies dated prices to both and to the fee logic
 * behind NetAmountFinal. The constructors fill shared static state (donators, file clients, raw
 * donations text) and parse past consumption and add-on records from Azure file shares, where
 * CreateAddonList and Add also delete expired entries. Smaller helpers shift text with a per-user
 * key, extract regex matches, and add or strip a byte-order mark.
 */
namespace FENRIREL.donators
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Security.Cryptography;
    using Azure;
    using Azure.Storage.Files.Shares;
    using WG.azure;
    using SerializableDictionary;
    using Strings;

    /// <summary>
    /// Holds static shared state (donator list, share file clients, donations text, the last
    /// timeline) used by the static methods, plus two per-instance dictionaries of consumed credits
    /// and add-on licenses filled by the constructors.
    /// </summary>
    public class Utils
    {
        private static Donators donators;

        private static ShareFileClient donators_File;

        private static ShareFileClient donations_File;

        /// <summary>
        /// contains all credits consummed for each wgid.
        /// </summary>
        private SerializableDictionary<string, List<Donator.Credit_Consumed>> dlcc;

        /// <summary>
        /// It contains all data about current licenses additions.
        /// </summary>
        private SerializableDictionary<string, SerializableDictionary<string, License_Additions>> dla;

        /// <summary>
        /// Raw text of the donations file; the four-argument constructor fills it from the share,
        /// and Past_Credits_Consumed parses consumption records out of text like it.
        /// </summary>
        private static string all_Donations;

        /// <summary>
        /// Copied from Donators.DonationSiteIni when the type is initialized.
        /// </summary>
        public static readonly string wg_donations_filename = Donators.DonationSiteIni;

        /// <summary>
        /// Fee pair read by NetAmount: index 0 is a percentage taken from the amount, and index 1
        /// is a fixed sum subtracted before the percentage is applied.
        /// </summary>
        public static List<float> PayPalFee = new List<float>() { 3.42f, 0.37f };

        /// <summary>
        /// Same layout as PayPalFee; NetAmountFinal uses it for donations on or after its cutoff
        /// date, unless the currency tag carries an exact fee.
        /// </summary>
        public static List<float> StripeFee = new List<float>() { 2.9f, 0.25f };

        private static bool isRepairContext = false;

        private static bool logCredits = false;

        public static Donators Donators
        {
            get { return donators; }
            set { donators = value; }
        }

        public static ShareFileClient Donators_File
        {
            get { return donators_File; }
            set { donators_File = value; }
        }

        public static ShareFileClient Donations_File
        {
            get { return donations_File; }
            set { donations_File = value; }
        }

        public SerializableDictionary<string, List<Donator.Credit_Consumed>> Dl_Credit_Consumed
        {
            get { return dlcc; }
            set { dlcc = value; }
        }

        public SerializableDictionary<string, SerializableDictionary<string, License_Additions>> Dd_License_Additions
        {
            get { return dla; }
            set { dla = value; }
        }

        public static bool IsRepairContext
        {
            get { return isRepairContext; }
            set { isRepairContext = value; }
        }

        public static bool LogCredits
        {
            get { return logCredits; }
            set { logCredits = value; }
        }

        public static string allDonations
        {
            get { return all_Donations; }
            set { all_Donations = value; }
        }

        /// <summary>
        /// Leaves the static state and both instance dictionaries unset.
        /// </summary>
        public Utils()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Utils class.
        /// </summary>
        public Utils(Donators dntrs, string allDonations, ShareFileClient cf_donators, ShareFileClient cf_donations, List<ShareDirectoryClient> lcfd_addon)
        {
            // The file clients are stored statically, so every Utils instance and the static
            // helpers see the clients from the most recent construction.
            Donators_File = cf_donators;
            Donations_File = cf_donations;

            // 1. Read the Donators containing WG IDs, PayPal IDs 
            Donators = dntrs;
            // 1.1 Credits consumed in the past
            Utils.Past_Credits_Consumed(allDonations, out SerializableDictionary<string, List<Donator.Credit_Consumed>> d);
            // Consumption records keyed by the id captured in each record; the dictionary is empty
            // if the text holds none.
            Dl_Credit_Consumed = d;

            // 2. Process the License_Additions library which contains SiteInis with the site names and website logins
            License_Additions la = new License_Additions();
            // CreateAddonList may delete add-on folders whose records have all expired, and it
            // removes them from lcfd_addon, so this constructor can shorten the caller's list.
            la.CreateAddonList(lcfd_addon, out SerializableDictionary<string, SerializableDictionary<string, License_Additions>> dla);
            Dd_License_Additions = dla;
        }

        /// <summary>
        /// Initializes a new instance of the Utils class.
        /// </summary>
        public Utils(Donators dntrs, ShareFileClient cf_donators, ShareFileClient cf_donations, List<ShareDirectoryClient> lcfd_addon)
        {
            // 0. load the wiz donations
            WG_Azure.DownloadFile(cf_donations, out string donations_content, out DateTime last_donations_file_change, out bool result);
            // The downloaded text is stored in the static allDonations before being handed on to
            // the full constructor.
            allDonations = donations_content;

            new Utils(dntrs, allDonations, cf_donators, cf_donations, lcfd_addon);
        }

        /// <summary>
        /// Kinds of timeline entries. When dates are equal, only Donation is placed first; the
        /// other values keep no order among themselves.
        /// </summary>
        public enum EventType
        {
            Donation = 0,
            StartCustomLicense = 1,
            StartLicenseAddition = 2,
            StartConsumed = 3,
            Now = 4
        }

        /// <summary>
        /// One timeline entry. Amount is a donation or a debit in dollars. YearValue is the yearly
        /// rate from the price list for a donation, or the rate a debit was priced at. EndDate is
        /// the end of the period a debit covers.
        /// </summary>
        public class LicenseEvent
        {
            public DateTime Date { get; set; }
            public EventType Type { get; set; }
            public float Amount { get; set; }
            public float YearValue { get; set; }
            public string Key { get; set; }
            public bool Reset { get; set; } // When a donation attempt to nullify a pending debt
            public bool Coupled { get; set; } // When a donation is of exact equivalent amount to a pending debt
            /// <summary>
            /// Left at DateTime.MinValue for donations and the NOW entry. For debits, the coupling
            /// search only matches donations dated before this value.
            /// </summary>
            public DateTime EndDate { get; set; }
        }

        /// <summary>
        /// Replaced by each Credits call with the timeline it built, so the last computed timeline
        /// can still be read after the call, for example by PrintUserCreditStatement.
        /// </summary>
        public static List<LicenseEvent> events = new List<LicenseEvent>();

        /// <summary>
        /// Returns the user remaining license credit values in $ and the expiry date of the credit.
        /// </summary>
        public static void Credits(string user, Dictionary<DateTime, float> donations, List<Donator.Credit_Consumed> lcc, Custom_License cl, Dictionary<string, License_Additions> dla, out SerializableDictionary<string, float[]> credits, out DateTime expiry_date, out bool expired, bool logResult, TimeSpan? tsCouple = null)
        {
            // Every output is assigned up front so all paths leave them defined; expired starts as
            // true and is recomputed only at the end.
            credits = new SerializableDictionary<string, float[]>();
            expiry_date = DateTime.MinValue;
            expired = true;
            TimeSpan coupleWindow = tsCouple ?? TimeSpan.FromDays(1000); // Maximum time period between donation and debt to consider them as coupled. Max 1,000 days apart.

            // Build a timeline of events: donations, license start, license expiry dates
            events = BuildEventTimeline(donations, lcc, cl, dla, coupleWindow);

            // credit is the running dollar balance and year_value the current yearly burn rate.
            // The rate stays 0 until the first nonzero donation sets it, so no time-based cost
            // builds up before then.
            float credit = 0;
            float year_value = 0;
            // The timeline holds at least the NOW entry, because that entry is dated before the
            // final filter in BuildEventTimeline reads the clock again, so index 0 exists.
            DateTime prevDate = events[0].Date; // initialize with first event date
            // Updated at every donation, zero ones included, and used to cap the expiry at two
            // years after the last donation.
            DateTime lastdonation = events[0].Date;

            // Decides whether a remaining-value row for the custom license is added after the
            // walk; a license that expires today still counts.
            bool has_pending_credit_dd = cl == null ? false : cl.Expiry >= DateTime.Now.Date;

            // Only additions that are still running count for the remaining-value rows. A null
            // input becomes an empty dictionary, so the loop after the walk needs no null check.
            Dictionary<string, License_Additions> local_dla = dla == null ? null :
               dla.Where(kv => kv.Value != null && kv.Value.Expiry > DateTime.Now)
                  .ToDictionary(kv => kv.Key, kv => kv.Value);
            if (local_dla == null)
                local_dla = new Dictionary<string, License_Additions>();

            // Balance carried into each event, indexed by timeline position, so a later coupled
            // donation can see what the balance was when its debt was entered.
            var creditCheckpoints = new Dictionary<int, float>();

            // Log Credit calculated results
            if (logResult)
            {
                Console.WriteLine(Donators.newline + user);
                // Column header for the per-event trace written when logResult is true; each row
                // below fills nine columns.
                Console.WriteLine(StringTable.GetString40(), "Type", "Date", "Amount", "Diff", "Credit", "Resulting", "Reset", "Couple", "Resulting");
            }

            for (int idx = 0; idx < events.Count; idx++)
            {
                LicenseEvent ev = events[idx];

                float credit_before = credit;

                // Stored before both the time decay and this event's own amount, so a checkpoint
                // reflects the balance carried in rather than the event's effect.
                creditCheckpoints[idx] = credit_before;

                float credit_after;
                // NaN means no reset happened. It is replaced by credit_after before logging, so
                // otherwise the column shows the balance after decay.
                float credit_after_reset = float.NaN;

                bool couple = false;
                float last_expense = float.NaN;

                // Time decay between neighbouring events: 73.05 days at 30 per year removes 73.05
                // * 30 / 365.25 = 6.00 from the balance.
                double days = (ev.Date - prevDate).TotalDays;

                // Nothing is charged before the first rated donation or between events at the same
                // instant; the sorted timeline never gives a negative gap.
                if (days > 0 && year_value > 0)
                {
                    credit -= (float)(days * year_value / 365.25);
                }

                // Balance after decay but before this event, kept for the log.
                credit_after = credit;

                switch (ev.Type)
                {
                    case EventType.Donation:
                        // Zero donations still update lastdonation and pass through the shared
                        // addition below, but they skip coupling, reset and the rate change.
                        bool isZeroDonation = ev.Amount == 0;

                        lastdonation = ev.Date;

                        if (!isZeroDonation)
                        {
                            // Determine whether a coupling rule has to be applied:
                            int match_idx = -1;
                            // Searches backwards from the donation, so the nearest earlier debit
                            // wins. That debit must be uncoupled, still running at the donation
                            // date, and started no more than coupleWindow before it.
                            for (int j = idx - 1; j >= 0; j--)
                            {
                                var ev2 = events[j];
                                if (ev2.Type == EventType.StartCustomLicense || ev2.Type == EventType.StartLicenseAddition || ev2.Type == EventType.StartConsumed)
                                {
                                    if (!ev2.Coupled && ev.Date >= ev2.Date && ev.Date < ev2.EndDate && ev.Date - ev2.Date <= coupleWindow) // Coupling donation with debt within the couple window
                                    {
                                        match_idx = j;
                                        break; // Found matching preceding custom license or addition event 
                                    }
                                }
                            }
                            if (credit < 0 && match_idx != -1) // If the targeted event has the same credit value as the donation, then nullify it as well
                            {
                                LicenseEvent targetEvent = events[match_idx];
                                // Balance as it stood just before the matched debit was entered.
                                float targetEventCreditsCheckpoint = creditCheckpoints[match_idx];

                                if (targetEventCreditsCheckpoint < 0) // only once per event
                                {
                                    // Worked case: checkpoint -10, target rate 36.525 per year,
                                    // donation 100 days later. This gives last_expense = -10 - 100
                                    // * 36.525 / 365.25 = -20, and subtracting it raises the
                                    // balance by 20 before the donation is added.
                                    double days_to_target = (ev.Date - events[match_idx].Date).TotalDays;
                                    last_expense = targetEventCreditsCheckpoint;
                                    if (days_to_target > 0 && events[match_idx].YearValue > 0)
                                    {
                                        last_expense -= (float)(days_to_target * events[match_idx].YearValue / 365.25);
                                    }
                                    credit -= last_expense; // remove last expense
                                }

                                // The amount is added here because the break below leaves the
                                // switch before the shared addition further down, so on the
                                // coupled path the donation is counted exactly once.
                                credit += ev.Amount; // add donation
                                year_value = ev.YearValue;
                                couple = true;

                                targetEvent.Coupled = true; //mark target event as coupled to avoid being the target of other matching donation
                                break;
                            }

                            // Reached only when no coupling applied. BuildEventTimeline sets Reset
                            // on every nonzero donation, so any negative balance is written off to
                            // zero before the amount is added: a balance of -5 and a donation of
                            // 20 leave 20, not 15.
                            if (!isZeroDonation && ev.Reset == true && credit < 0)
                            {
                                credit_after_reset = 0; // credit wasted
                                credit = 0;
                            }
                        }

                        // Shared path for uncoupled donations; a zero donation adds nothing here.
                        credit += ev.Amount;

                        if (!isZeroDonation)
                        {
                            // The rate from this donation's price list becomes the burn rate until
                            // the next nonzero donation.
                            year_value = ev.YearValue;
                        }

                        break;

                    case EventType.StartConsumed:
                        // Debits subtract their precomputed amount at once. The time decay that
                        // follows keeps using the donation rate, not this event's YearValue.
                        credit -= ev.Amount;
                        break;

                    case EventType.StartCustomLicense:
                    case EventType.StartLicenseAddition:
                        credit -= ev.Amount;
                        break;

                    // The NOW entry carries no amount; it exists so the decay runs up to the
                    // current moment.
                    case EventType.Now:
                        break;
                }

                if (float.IsNaN(credit_after_reset))
                    credit_after_reset = credit_after;

                // Log Credit calculated results
                if (logResult == true)
                {
                    // Each logged row shows the date, type and amount, then the matched expense
                    // (blank unless a coupling adjusted it). It also shows the balance carried in,
                    // after decay, after any reset, the final balance, and whether the donation
                    // was coupled.
                    Console.WriteLine("| {0,20:" + FENRIREL.donators.Donators.DateTimeFormat + "} | {1,-10} | {2,8:+0.00;-0.00;0.00} | {3,8} | {4,9:+0.00;-0.00;0.0000} | {5,9:+0.00;-0.00;0.00} | {6,5} | {7,5} | {8,9:+0.00;-0.00;0.0000} |",
                        ev.Date, ev.Type, ev.Amount,
                        float.IsNaN(last_expense) ? Donators.EmptyString : (object)last_expense,
                        credit_before,
                        credit_after,
                        credit_after_reset,
                        credit,
                        couple ? "Yes" : Donators.EmptyString);
                }
                // Moving the reference point after every event keeps each decay interval limited
                // to the gap between neighbouring events.
                prevDate = ev.Date;
            }

            // Slot 0 holds the final burn rate and slot 2 the balance. The custom license and
            // addition rows below use the same three slots: rate, full value, remaining value.
            credits[Donators.AllCreditsKey] = new float[3];
            credits[Donators.AllCreditsKey][0] = year_value;
            credits[Donators.AllCreditsKey][1] = float.NaN; // to show an empty cell in the CSV export.
            credits[Donators.AllCreditsKey][2] = credit;

            if (has_pending_credit_dd)
            {
                // Worked case: a 730-day license at 30 per year is worth 730 / 365.25 * 30 =
                // 59.96. With 365 days left, frac is 0.5 and the remaining value is 29.98.
                float custom_license_full_value = ((cl.Expiry - cl.Start).Days / 365.25f) * cl.Year_Value;
                float frac = (float)(cl.Expiry - DateTime.UtcNow.Date).Days / (float)(cl.Expiry - cl.Start).Days;
                // Clamped so the remaining value is never negative.
                float pending_credit = Math.Max(0, frac * custom_license_full_value);
                credits[Donators.CustomLicenseKey] = new float[3];
                credits[Donators.CustomLicenseKey][0] = cl.Year_Value;
                credits[Donators.CustomLicenseKey][1] = custom_license_full_value;
                credits[Donators.CustomLicenseKey][2] = pending_credit;
            }

            // Rows are keyed by SiteIniName, so for two additions with the same name only the last
            // one enumerated is kept.
            foreach (var la in local_dla)
            {
                // Worked case: a 365.25-day addition at 12 per year is priced at 12. After 91.3
                // days the expense is about 3.00, leaving about 9.00.
                float full_price = (float)((la.Value.Expiry - la.Value.Start).TotalDays * la.Value.YearPrice / 365.25);
                float expense = (float)((DateTime.Now - la.Value.Start).TotalDays * la.Value.YearPrice / 365.25);
                float pending_credit = Math.Max(0, full_price - expense);

                credits[la.Value.SiteIniName] = new float[3];
                credits[la.Value.SiteIniName][0] = la.Value.YearPrice;
                credits[la.Value.SiteIniName][1] = full_price;
                credits[la.Value.SiteIniName][2] = pending_credit;
            }

            // Compute expiry date
            if (year_value > 0)
            {
                // Days the balance lasts at the current rate: 15 at 30 per year lasts 15 * 365.25
                // / 30 = 182.6 days. A negative balance gives a date in the past.
                double days_left = credit * 365.25 / year_value;
                // Truncated to midnight, so a balance that runs out before the end of today
                // already counts as expired below.
                expiry_date = DateTime.Now.AddDays(days_left).Date;

                // Additional check to prevent issue with donations made far ahead in time !!!
                if (lastdonation.AddYears(2) < expiry_date)
                {
                    // Caps the expiry at two years after the most recent donation, however large
                    // the balance.
                    expiry_date = lastdonation.AddYears(2);
                }

                expired = expiry_date < DateTime.Now;
            }
            else
            {
                // Without a rated donation there is no rate to spread the balance over, so the
                // result is expired as of today, whatever the balance.
                expiry_date = DateTime.Now.Date;
                expired = true;
            }
        }

        /// <summary>
        /// Temporal breakdown
        /// Builds a unified chronological timeline of license-related events:
        /// - Inserts Donation events for each donation date and amount
        /// - Inserts StartCustomLicense and StartLicenseAddition events with debits computed based on yearly price and prorated remaining days
        /// - Inserts StartConsumed events for past-consumed credit entries
        /// - Adds a NOW pointer for current date
        /// - Sorts all events by their time chronological order
        /// This timeline is used to evaluate the credit balance over time and determine if there are any deficits or excess credits.
        /// It takes into account the yearly price and the duration of licenses to compute debits, prorated for remaining days, ensuring that consumed credits are considered in the final assessment.
        /// </summary>
        public static List<LicenseEvent> BuildEventTimeline(
            Dictionary<DateTime, float> donations,
            List<Donator.Credit_Consumed> lcc,
            Custom_License cl,
            Dictionary<string, License_Additions> dla,
            TimeSpan tsCouple)
        {
            // A local list; the static events field is assigned only by Credits, from the returned
            // value.
            List<LicenseEvent> events = new List<LicenseEvent>();
            // Minutes subtracted from now for each debit moved up to the present. It counts down
            // after each use: the first moved event sits 10 minutes before now, the next 9 minutes
            // before, and so on.
            int second = 10;

            // Insert Donations
            foreach (var don in donations)
            {
                bool isZeroDonation = don.Value == 0;

                // Yearly rate in force on the donation date; Credits makes it the burn rate once
                // the donation is processed.
                float priceValue = Price_List_Value(FENRIREL.donators.Donators.GlobalPriceLists, "Price SiteIni Next Year", don.Key);

                events.Add(new LicenseEvent
                {
                    Date = don.Key,
                    Type = EventType.Donation,
                    Amount = don.Value,
                    YearValue = priceValue,
                    Key = Donators.AllCreditsKey,
                    Reset = !isZeroDonation
                });
            }

            // Insert CustomLicense
            if (cl != null && cl.Expiry > DateTime.Now)
            {
                // Walks the license in one-year slices from its start and stops once a slice
                // begins at or after now. A license started five months ago therefore yields only
                // one slice here, covering its first year.
                DateTime d = cl.Start;
                // The enclosing check requires a future expiry, so until is in effect now here.
                DateTime until = DateTime.Now < cl.Expiry ? DateTime.Now : cl.Expiry;
                while (d < until)
                {
                    DateTime d2 = d.AddYears(1);
                    if (d2 > cl.Expiry) d2 = cl.Expiry;
                    float yearValue = cl.Year_Value;
                    // Debit for the slice: a 365-day slice at 30 per year costs 365 * 30 / 365.25
                    // = 29.98.
                    float debit = (float)((d2 - d).TotalDays * yearValue / 365.25);

                    DateTime d_ = d.Date.AddHours(23).AddMinutes(59).AddSeconds(59); // last hour of day license start date
                    // A slice whose start day has not finished is dated a few minutes before now
                    // instead, so it passes the final filter that drops future events. d is set to
                    // now as well, but d2 replaces it below.
                    if (d_ > DateTime.Now)
                    {
                        d = DateTime.Now;
                        d_ = d.AddMinutes(-second);
                        second--;
                    }

                    events.Add(new LicenseEvent
                    {
                        Date = d_, EndDate = d2,
                        Type = EventType.StartCustomLicense,
                        Amount = debit,
                        YearValue = yearValue,
                        Key = StringTable.GetString19(),
                        Reset = false,
                        Coupled = false
                    });
                    d = d2;
                }
            }

            // Insert License_Additions
            if (dla != null)
            {
                // Each addition gets one debit for its whole term rather than yearly slices, so
                // the full price is charged on its start day.
                foreach (var lic in dla)
                {
                    var lic_Value = lic.Value;
                    // Expired or null additions add nothing, the same filter Credits applies to
                    // its remaining-value rows.
                    if (lic_Value != null && lic_Value.Expiry > DateTime.Now)
                    {
                        // Example: a 182.625-day addition at 20 per year debits 10.
                        float debit = (float)((lic_Value.Expiry - lic_Value.Start).TotalDays * lic_Value.YearPrice / 365.25);
                        DateTime d_ = lic_Value.Start.Date.AddHours(23).AddMinutes(59).AddSeconds(59); // last hour of day license start date
                        if (d_ > DateTime.Now)
                        {
                            d_ = DateTime.Now;
                            d_ = d_.AddMinutes(-second);
                            second--;
                        }

                        events.Add(new LicenseEvent
                        {
                            Date = d_, EndDate = lic_Value.Expiry,
                            Type = EventType.StartLicenseAddition,
                            Amount = debit,
                            YearValue = lic_Value.YearPrice,
                            Key = lic.Key,
                            Reset = false,
                            Coupled = false
                        });
                    }
                }
            }

            // Insert consumed credits (past only)
            if (lcc != null)
            {
                foreach (var consumed in lcc)
                {
                    // Entries not flagged Past are ignored here.
                    if (consumed.Past)
                    {
                        // The consumed value is turned into a yearly rate over its own span: 20
                        // consumed over two years gives 10 per year, debited as two slices of
                        // about 10 each.
                        double years = (consumed.Expiry - consumed.Start).TotalDays / 365.25;
                        // A zero or negative span falls back to the raw value, but then the loop
                        // below adds no slice.
                        float yearValue = years > 0 ? (float)(consumed.Value / years) : consumed.Value;

                        DateTime d = consumed.Start;
                        // Unlike the custom license, these slices are not stopped at now; slices
                        // that start in the future are removed by the final filter.
                        while (d < consumed.Expiry)
                        {
                            DateTime d2 = d.AddYears(1);
                            if (d2 > consumed.Expiry) d2 = consumed.Expiry;
                            float debit = (float)((d2 - d).TotalDays * yearValue / 365.25);

                            DateTime d_ = d.Date.AddHours(23).AddMinutes(59).AddSeconds(59); // last hour of day license start date
                            events.Add(new LicenseEvent
                            {
                                Date = d_, EndDate = d2,
                                Type = EventType.StartConsumed,
                                Amount = debit,
                                YearValue = yearValue,
                                Key = consumed.Item,
                                Reset = false,
                                Coupled = false
                            });
                            d = d2;
                        }
                    }
                }
            }

            // Adjust events so they are contiguous with no date gaps
            if (cl != null && cl.Expiry > DateTime.Now)
            {
                // The slice loop stops at now, so the latest slice can end before the license
                // expiry, and the rest up to expiry is charged as one extra debit dated just
                // before now. For a license started five months ago and ending in two years, the
                // first slice ends seven months from now and the remaining seventeen months are
                // charged here.
                var latestEvent = events
                    .Where(e => e.Type == EventType.StartCustomLicense)
                    .OrderByDescending(e => e.EndDate)
                    .FirstOrDefault();

                if (latestEvent != null && latestEvent.EndDate < cl.Expiry)
                {
                    DateTime start = latestEvent.EndDate;
                    DateTime end = cl.Expiry;
                    // Span in days of the uncovered remainder; AddDays(0) leaves the date
                    // unchanged.
                    double debit_ = (end.AddDays(0) - start).TotalDays;
                    if (debit_ > 0)
                    {
                        float debit = (float)(debit_ * cl.Year_Value / 365.25);
                        DateTime d = DateTime.Now;
                        // Uses the same countdown of minutes as the other debits moved up to now.
                        DateTime d_ = d.AddMinutes(-second);

                        events.Add(new LicenseEvent
                        {
                            Date = d_,
                            EndDate = end.AddDays(0),
                            Type = EventType.StartCustomLicense,
                            Amount = debit,
                            YearValue = cl.Year_Value,
                            Key = StringTable.GetString19(),
                            Reset = false,
                            Coupled = false
                        });

                        second--;
                    }
                }
            }
            // Same gap filling for each running addition, matched to its events by dictionary key.
            // A gap appears only if the latest matching event ends before the addition's expiry.
            if (dla != null)
            {
                foreach (KeyValuePair<string, License_Additions> dataBody in dla)
                {
                    License_Additions la = dataBody.Value;
                    if (la != null && la.Expiry > DateTime.Now)
                    {
                        // Find latest StartLicenseAddition event for this la
                        var latestLaEvent = events
                            .Where(e => e.Type == EventType.StartLicenseAddition && e.Key == dataBody.Key)
                            .OrderByDescending(e => e.EndDate)
                            .FirstOrDefault();

                        if (latestLaEvent != null && latestLaEvent.EndDate < la.Expiry)
                        {
                            DateTime start = latestLaEvent.EndDate;
                            DateTime end = la.Expiry;
                            double debit_ = (end - start).TotalDays;
                            if (debit_ > 0)
                            {
                                float debit = (float)(debit_ * la.YearPrice / 365.25);
                                DateTime d = DateTime.Now;
                                DateTime d_ = d.AddMinutes(-second);

                                events.Add(new LicenseEvent
                                {
                                    Date = d_,
                                    EndDate = end,
                                    Type = EventType.StartLicenseAddition,
                                    Amount = debit,
                                    YearValue = la.YearPrice,
                                    Key = dataBody.Key,
                                    Reset = false,
                                    Coupled = false
                                });

                                second--;
                            }
                        }
                    }
                }
            }

            // Add NOW pointer
            events.Add(new LicenseEvent
            {
                Date = DateTime.Now, Type = EventType.Now, Amount = 0, YearValue = 0, Key = Donators.EmptyString, Reset = false
            });

            // Sort chronologically
            events = events
                .Where(e => e.Date <= DateTime.Now) // ensure we don't include future events
                .OrderBy(e => e.Date)
                .ThenBy(e => e.Type != EventType.Donation ? 1 : 0)  // donations first
                .ToList();
            // Returned sorted by date, with donations ahead of debits at the same instant, so a
            // donation is credited before a debit dated at the same moment. Entries dated after
            // now, such as future donations or future consumption slices, have been dropped.
            return events;
        }

        /// <summary>
        /// Builds a detailed credit statement for a user based on the timeline of events.
        /// The statement lists the donations made, the balance remaining, a breakdown of the
        /// consumed amounts per license, addition and past consumption, and the credits
        /// remaining per key with their expiry dates and their total.
        /// </summary>
        public static string PrintUserCreditStatement(string user, List<LicenseEvent> events, Dictionary<string, float[]> credits)
        {
            var sb = new StringBuilder();
            // Separator placed between the columns of every table row below.
            string HeaderColumnSpacer = Donators.DollarColumnSpacer;
            // String placed on both sides of the site and item names in row labels.
            string Bracket = StringTable.GetString63();

            sb.AppendLine($"Wg Ld User ID {user}");
            sb.AppendLine("Detailed Credit Assessment");
            sb.AppendLine("Sum of donations made showing credits received:");
            sb.AppendLine($"{StringTable.GetString57(),-11} {StringTable.GetString58(),10}");
            sb.AppendLine(new string('-', 25));

            float sum_donations = 0;
            // Only amounts above zero are listed and summed.
            foreach (var ev in events.Where(e => e.Type == EventType.Donation && e.Amount > 0))
            {
                sb.AppendLine($"{ev.Date.ToString(Donators.DateTimeFormat),-11} {ev.Amount.ToString(Donators.DollarCredit),10}");
                sum_donations += ev.Amount;
            }

            // The consumption breakdown and discrepancy check run only when the credits hold the
            // all-credits row; otherwise the balance line below shows the plain donation sum.
            if (credits.TryGetValue(Donators.AllCreditsKey, out float[] credits_total))
            {
                float balance_consumed_computed = 0;
                List<(string Kind, DateTime From, DateTime To, float Amount)> rows = new List<(string, DateTime, DateTime, float)>();

                // A). Cost of the time elapsed since the first donation

                DateTime? donation_first_date = events
                    .Where(e => e.Type == EventType.Donation)
                    .OrderBy(e => e.Date)
                    .FirstOrDefault()?.Date;

                DateTime now = DateTime.Now;
                float cc = 0;
                // Look for cc from donation_first_date advancing year by year until now
                if (donation_first_date.HasValue)
                {
                    // Prices the time since the first donation year by year, at the rate in force
                    // at the start of each year: two full years at 30 and then 36 come to about
                    // 66.
                    DateTime period_walker = donation_first_date.Value;
                    while (period_walker < now)
                    {
                        DateTime nextYear = period_walker.AddYears(1);
                        if (nextYear > now)
                            nextYear = now;

                        float priceValue = Price_List_Value(FENRIREL.donators.Donators.GlobalPriceLists, "Price SiteIni Next Year", period_walker);
                        cc = cc + (float)((nextYear - period_walker).TotalDays * priceValue / 365.25);
                        period_walker = nextYear;
                    }
                    // One row covers the whole span from the first donation to now.
                    rows.Add((Donators.CreditsBalance, donation_first_date.Value, now, cc));
                }

                // B). Custom licenses

                LicenseEvent first_custom = events
                    .Where(e => e.Type == EventType.StartCustomLicense)
                    .OrderBy(e => e.Date)
                    .FirstOrDefault();

                // All custom license debits, including any gap-filling debit, are collapsed into
                // one row from the first slice's date to the latest end.
                if (first_custom != null)
                {
                    DateTime end_date = events
                        .Where(e => e.Type == EventType.StartCustomLicense)
                        .Max(e => e.EndDate);
                    float custom_sum = events
                        .Where(e => e.Type == EventType.StartCustomLicense)
                        .Sum(e => e.Amount);
                    rows.Add((Donators.AllCustomLicensesKey, first_custom.Date, end_date, custom_sum));
                }

                // C). License additions
                foreach (var group in events.Where(e => e.Type == EventType.StartLicenseAddition).GroupBy(e => e.Key).ToDictionary(g => g.Key, g => g.ToList()))
                {
                    // One row per addition key, with the earliest event date, the latest end and
                    // the summed debits.
                    var firtsEvent = group.Value.MinBy(e => e.Date);
                    var lastEvent = group.Value.MaxBy(e => e.EndDate);
                    var sumAmount = group.Value.Sum(e => e.Amount);

                    // The label keeps the key up to two characters past its first colon, or the
                    // whole key when there is no colon: abc:12xyz becomes abc:12, wrapped in
                    // Bracket.
                    int colon_pos = group.Key.IndexOf(":");
                    string SiteIni = colon_pos >= 0 ? group.Key.Substring(0, colon_pos + 3) : group.Key;
                    SiteIni = Bracket + SiteIni + Bracket;

                    rows.Add(("License_Addition " + SiteIni, firtsEvent.Date, lastEvent.EndDate, sumAmount));
                }

                // D). Past consumed
                foreach (var group in events.Where(e => e.Type == EventType.StartConsumed).GroupBy(e => e.Key))
                {
                    DateTime firstDate = group.Min(e => e.Date);
                    DateTime lastDate = group.Max(e => e.EndDate);
                    float sumAmount = group.Sum(e => e.Amount);
                    // A blank item falls back to a string-table label, and an item equal to the
                    // key used by custom license events gets a suffix.
                    string WgDlWizId = String.IsNullOrWhiteSpace(group.Key) ? StringTable.GetString65() : group.Key;
                    if (WgDlWizId == StringTable.GetString19()) { WgDlWizId += " credit"; }
                    WgDlWizId = Bracket + WgDlWizId + Bracket;
                    rows.Add(("Consumed " + WgDlWizId, firstDate, lastDate, sumAmount));
                }

                foreach (var row in rows)
                {
                    // Sum of all breakdown rows: elapsed cost, custom license, additions and past
                    // consumption.
                    balance_consumed_computed += row.Amount;
                }

                // Compares the walk's final balance with donations minus the breakdown. With
                // donations of 100, a breakdown of 70 and a final balance of 25, the discrepancy
                // is 25 - (100 - 70) = -5, which is printed and added to the remaining balance,
                // making it 95.
                float balance_consumed_discrepancy = credits_total[2] - (sum_donations - balance_consumed_computed);
                // Differences of up to one cent are treated as rounding and not shown.
                if (Math.Abs(balance_consumed_discrepancy) > 0.01f)
                {
                    sb.AppendLine($"{Donators.BalanceDiscrepancy,-12}{HeaderColumnSpacer}{balance_consumed_discrepancy.ToString(Donators.DollarCredit),10}");
                    sum_donations += balance_consumed_discrepancy;
                }
            }

            sb.AppendLine(new string('-', 25));
            sb.AppendLine($"{Donators.BalanceRemaining,-12}{HeaderColumnSpacer}{sum_donations.ToString(Donators.DollarCredit),10}{Donators.newline}");
            sb.AppendLine("A detailed penny-by-penny statement, of the balance consumed, is being shown now as follows:");
            sb.AppendLine(string.Format(StringTable.GetString72(), StringTable.GetString73(), StringTable.GetString74(), StringTable.GetString75(), StringTable.GetString58()));
            sb.AppendLine(new string('-', 70));

            float sumN = 0;

            // The same four kinds of rows are rebuilt here for the itemized table, independently
            // of the all-credits row, so this table appears even when the earlier breakdown was
            // skipped.
            List<(string Kind, DateTime From, DateTime To, float Amount)> rows2 = new List<(string, DateTime, DateTime, float)>();

            // A). Cost of the time elapsed since the first donation

            DateTime? donation_first_date_ = events
                .Where(e => e.Type == EventType.Donation)
                .OrderBy(e => e.Date)
                .FirstOrDefault()?.Date;

            DateTime now2 = DateTime.Now;
            float cc2 = 0;
            // Look for cc from donation_first_date advancing year by year until now
            if (donation_first_date_.HasValue)
            {
                DateTime period_walker = donation_first_date_.Value;
                while (period_walker < now2)
                {
                    DateTime nextYear = period_walker.AddYears(1);
                    if (nextYear > now2)
                        nextYear = now2;

                    float priceValue = Price_List_Value(FENRIREL.donators.Donators.GlobalPriceLists, "Price SiteIni Next Year", period_walker);
                    cc2 = cc2 + (float)((nextYear - period_walker).TotalDays * priceValue / 365.25);
                    period_walker = nextYear;
                }
                rows2.Add((Donators.CreditsBalance, donation_first_date_.Value, now2, cc2));
            }

            // B). Custom licenses
            LicenseEvent first_custom2 = events
                .Where(e => e.Type == EventType.StartCustomLicense)
                .OrderBy(e => e.Date)
                .FirstOrDefault();

            if (first_custom2 != null)
            {
                DateTime end_date2 = events
                    .Where(e => e.Type == EventType.StartCustomLicense)
                    .Max(e => e.EndDate);
                float custom_sum2 = events
                    .Where(e => e.Type == EventType.StartCustomLicense)
                    .Sum(e => e.Amount);
                rows2.Add((Donators.AllCustomLicensesKey, first_custom2.Date, end_date2, custom_sum2));
            }

            // C). License additions
            foreach (var groupx in events.Where(e => e.Type == EventType.StartLicenseAddition).GroupBy(e => e.Key).ToDictionary(g => g.Key, g => g.ToList()))
            {
                var firtsEvent = groupx.Value.MinBy(e => e.Date);
                var lastEvent = groupx.Value.MaxBy(e => e.EndDate);
                var sumAmount = groupx.Value.Sum(e => e.Amount);

                int colon_pos = groupx.Key.IndexOf(":");
                string SiteIni = colon_pos >= 0 ? groupx.Key.Substring(0, colon_pos + 3) : groupx.Key;
                SiteIni = Bracket + SiteIni + Bracket;

                rows2.Add(("License_Addition " + SiteIni, firtsEvent.Date, lastEvent.EndDate, sumAmount));
            }

            // D). Past consumed
            foreach (var group2 in events.Where(e => e.Type == EventType.StartConsumed).GroupBy(e => e.Key))
            {
                DateTime firstDate = group2.Min(e => e.Date);
                DateTime lastDate = group2.Max(e => e.EndDate);
                float sumAmount = group2.Sum(e => e.Amount);
                string key = String.IsNullOrWhiteSpace(group2.Key) ? StringTable.GetString65() : group2.Key;
                if (key == StringTable.GetString19()) { key += " credit"; }
                key = Bracket + key + Bracket;
                rows2.Add(("Consumed " + key, firstDate, lastDate, sumAmount));
            }

            // Show the rows sorted ascending so that the oldest ones come first
            foreach (var row in rows2.OrderBy(t => t.From))
            {
                sb.AppendLine($"{row.Kind,-31}{HeaderColumnSpacer}{row.From.ToString(Donators.DateTimeFormat)}{HeaderColumnSpacer}{row.To.ToString(Donators.DateTimeFormat)}{HeaderColumnSpacer}{row.Amount.ToString(Donators.DollarCredit),10}");
                // sumN adds up the consumption rows only.
                sumN += row.Amount;
            }

            sb.AppendLine(new string('-', 70));
            // The total printed here is the sum of the consumption rows, not the donation balance
            // printed earlier.
            sb.AppendLine($"{Donators.BalanceRemaining,-31}{HeaderColumnSpacer}{Donators.EmptyString,-10}{HeaderColumnSpacer}{Donators.EmptyString,-10}{HeaderColumnSpacer}{sumN.ToString(Donators.DollarCredit),10}{Donators.newline}");
            sb.AppendLine($"Show all this as of {DateTime.Now.ToString(Donators.DateTimeFormat)}{StringTable.GetString77()}");
            sb.AppendLine(StringTable.GetString78());
            sb.AppendLine(new string('-', 57));

            float sum_credits = 0;

            if (credits.TryGetValue(Donators.AllCreditsKey, out float[] allCredits))
            {
                // Recomputes the expiry the same way as Credits, from the stored rate and balance,
                // capped two years after the newest donation; unlike Credits, it is not truncated
                // to midnight.
                DateTime expiryDate = DateTime.Now;
                bool expired = true;
                float year_value = allCredits[0];
                float credit = allCredits[2];
                var donation = events
                    .Where(e => e.Type == EventType.Donation)
                    .OrderByDescending(e => e.Date)
                    .FirstOrDefault();

                // Without a rate or a donation, the row shows the empty date marker.
                if (year_value > 0 && donation != null)
                {
                    double days_left = credit * 365.25 / year_value;
                    expiryDate = DateTime.Now.AddDays(days_left);
                    if (donation.Date.AddYears(2) < expiryDate)
                    {
                        expiryDate = donation.Date.AddYears(2);
                    }
                    expired = expiryDate < DateTime.Now;
                }

                string expiry_date = expired ? Donators.EmptyDate : expiryDate.ToString(Donators.DateTimeFormat);

                sb.AppendLine($"{Donators.CreditsBalance,-31}{HeaderColumnSpacer}{expiry_date,-10}{HeaderColumnSpacer}{allCredits[2].ToString(Donators.DollarCredit),10}");
                sum_credits += allCredits[2];
            }

            if (credits.TryGetValue(Donators.CustomLicenseKey, out float[] cl))
            {
                // The custom license expiry shown is the latest end among its debit events. It is
                // MinValue when there are none, which prints as the empty date.
                DateTime expiry_date = events
                    .Where(e => e.Type == EventType.StartCustomLicense)
                    .Select(e => e.EndDate)
                    .DefaultIfEmpty(DateTime.MinValue)
                    .Max();

                string expdate = expiry_date > DateTime.Now ? expiry_date.ToString(Donators.DateTimeFormat) : Donators.EmptyDate;

                sb.AppendLine($"{Donators.AllCustomLicensesKey,-31}{HeaderColumnSpacer}{expdate,-10}{HeaderColumnSpacer}{cl[2].ToString(Donators.DollarCredit),10}");
                sum_credits += cl[2];
            }

            // Every other row is an addition. Its expiry is looked up among addition events whose
            // key equals the credits key, and its label is cut two characters past the first
            // colon, as in the breakdown.
            foreach (var kvp in credits.Where(kvp => kvp.Key != Donators.AllCreditsKey && kvp.Key != Donators.CustomLicenseKey))
            {
                DateTime expiry_date = events
                    .Where(e => e.Type == EventType.StartLicenseAddition && e.Key == kvp.Key)
                    .Select(e => e.EndDate)
                    .DefaultIfEmpty(DateTime.MinValue)
                    .Max();

                string expdate = expiry_date > DateTime.Now ? expiry_date.ToString(Donators.DateTimeFormat) : Donators.EmptyDate;
                int pos = kvp.Key.IndexOf(":");
                string remain = pos >= 0 ? kvp.Key.Substring(0, pos + 3) : kvp.Key;
                sb.AppendLine($"{Donators.LicenseAdditionsKey + remain + Bracket,-31}{HeaderColumnSpacer}{expdate,-10}{HeaderColumnSpacer}{kvp.Value[2].ToString(Donators.DollarCredit),10}");
                sum_credits += kvp.Value[2];
            }

            sb.AppendLine(new string('-', 57));
            // The final line totals the remaining value of every row listed above.
            sb.AppendLine($"{Donators.DonationsFinal,-31}{HeaderColumnSpacer}{Donators.EmptyString,-10}{HeaderColumnSpacer}{sum_credits.ToString(Donators.DollarCredit),10}{Donators.newline}");

            return sb.ToString();
        }

        /// <summary>
        /// Shorthand for the five-argument form with force set to false.
        /// </summary>
        public static float NetAmount(float grossamount, List<float> fee, DateTime donationdate, SerializableDictionary<DateTime, SerializableDictionary<string, float>> priceLists)
        {
            return NetAmount(grossamount, fee, donationdate, priceLists, false);
        }

        /// <summary>
        /// Applies a fee pair to a gross amount: the fixed part is taken off first, then the
        /// percentage, and the result is rounded to cents. With the PayPal pair, 100 becomes (100 -
        /// 0.37) * 96.58 / 100 = 96.22.
        /// </summary>
        public static float NetAmount(float grossamount, List<float> fee, DateTime donationdate, SerializableDictionary<DateTime, SerializableDictionary<string, float>> priceLists, bool force)
        {
            float netamount = grossamount;
            float float_frac;

            // The fee is skipped when the Price Transaction Fee Offset value in force on the
            // donation date is zero, unless force is set; a nonzero value or force applies it.
            if (!(Price_List_Value(priceLists, "Price Transaction Fee Offset", donationdate) == 0 && !force))
            {
                // Subtract fee as per percentage
                netamount = (float)Math.Round((float)((grossamount - fee[1]) * (100 - fee[0]) / 100), 2);

                // Amounts whose cents fall between 0.96 and 0.99 are rounded up to the next whole
                // dollar, so a net of 20.97 becomes 21 while 20.95 stays.
                float_frac = (float)Math.Round(netamount - (float)Math.Truncate(netamount), 2);
                if (float_frac >= 0.96f && float_frac <= 0.99f)
                {
                    netamount = (float)Math.Ceiling(netamount);
                }
            }

            return netamount;
        }

        /// <summary>
        /// Picks the fee rule for a donation from its currency tag and date. Some tags and negative
        /// amounts pass through unchanged. Donations before a cutoff date use the PayPal pair, tags
        /// that carry an explicit Stripe fee subtract it, and all others use the Stripe pair.
        /// </summary>
        public static float NetAmountFinal(float grossAmount, List<float> paypalFee, List<float> stripeFee, DateTime donationDate, string currency, SerializableDictionary<DateTime, SerializableDictionary<string, float>> priceLists, bool force = false)
        {
            if (currency == Donators.WeLoveDonators ||
                currency == Donators.Anonymous ||
                currency == Donators.Cash ||
                grossAmount < 0)
            {
                return grossAmount;
            }

            // The cutoff is a date parsed from a string-table entry; every earlier donation is
            // treated with the PayPal fee, whatever its tag.
            if (donationDate < DateTime.Parse(StringTable.GetString86()))
            {
                return NetAmount(grossAmount, paypalFee, donationDate, priceLists, force);
            }

            // A tag of the form name-cents carries the exact fee: with 175 after the dash, a gross
            // of 50 nets 48.25. The price-list switch and cent rounding of NetAmount are not
            // applied on this path, and any other tag shape falls through to the percentage rule.
            if (currency.Contains(Donators.StripeFeeKey))
            {
                var parts = currency.Split('-');
                if (parts.Length == 2 && long.TryParse(parts[1], out long feeInCents))
                {
                    float stripeFeeAmount = feeInCents / 100.0f;
                    return grossAmount - stripeFeeAmount;
                }
            }

            return NetAmount(grossAmount, stripeFee, donationDate, priceLists, force);
        }


        /// <summary>
        /// Looks up one priced item for a date by walking the dated price lists in the order
        /// Reverse() yields them. Each list dated on or before the date overwrites the kept value,
        /// and the walk stops at the first list dated after it, returning what was kept.
        /// </summary>
        public static float Price_List_Value(SerializableDictionary<DateTime, SerializableDictionary<string, float>> Price_Lists, string item, DateTime donation_date)
        {
            // Final value Price List Value will be returned to client
            float out_plv = 0;

            // Go through all Price Lists
            foreach (var kvp in Price_Lists.Reverse())
            {
                // Current Price List is more recent than donation date, thus invalid.
                // Return last price list that was valid for that date.
                if (kvp.Key > donation_date)
                {
                    return out_plv;
                }

                // Overwrite previous price list values with the current price list.
                out_plv = kvp.Value[item];
            }
            return 0;
        }

        /// <summary>
        /// Serializes an object with XmlSerializer for the given type and returns the XML bytes as
        /// Base64, so it can travel as a single-line string; StringToObject reverses this.
        /// </summary>
        public static string ObjectToString(object obj, Type type)
        {
            using (var ms = new MemoryStream())
            {
                var serializer = new XmlSerializer(type);
                serializer.Serialize(ms, obj);
                return Convert.ToBase64String(ms.ToArray());
            }
        }


        /// <summary>
        /// Decodes Base64 and deserializes the XML as the given type; the caller casts the returned
        /// object.
        /// </summary>
        public static object StringToObject(string base64String, Type type)
        {
            byte[] bytes = Convert.FromBase64String(base64String);
            using (var stream = new MemoryStream(bytes, 0, bytes.Length))
            {
                stream.Write(bytes, 0, bytes.Length);
                // The write moved the position to the end, so it is set back to zero before
                // deserializing.
                stream.Position = 0;

                var serializer = new XmlSerializer(type);
                return serializer.Deserialize(stream);
            }
        }


        public static void Extract(string data, string pattern, RegexOptions ro, int matchnbr, out int nbrofmatches, out int pos, out int line, out string value)
        {
            pos = 0;
            line = 0;
            value = Donators.EmptyString;
            MatchCollection matches = Regex.Matches(data, pattern, ro);
            nbrofmatches = matches.Count;

            // With fewer matches, value stays empty and pos and line stay 0, while nbrofmatches
            // still reports the count.
            if (matches.Count > matchnbr)
            {
                if (matches[matchnbr].Groups.Count > 1)
                {
                    value = matches[matchnbr].Groups[1].Value;
                    pos = matches[matchnbr].Groups[1].Index;
                }
                else
                {
                    value = matches[matchnbr].Groups[0].Value;
                    pos = matches[matchnbr].Groups[0].Index;
                }
            }

            // The line number is the count of newline characters before the value's offset.
            for (int i = 0; i <= pos - 1; i++)
            {
                if (data[i] == '\n')
                {
                    line = line + 1;
                }
            }
        }

        /// <summary>
        /// Inverse of Scramble with the same key. Each of the eight key characters shifts every
        /// eighth position starting at its own index, and a result below zero wraps by adding 127.
        /// Example: 40 minus key character f (102) is -62, plus 127 gives 65, which is A.
        /// </summary>
        public static void Descramble(string username, string scrambled_content, out string content)
        {
            content = Donators.EmptyString;
            // Every position is filled through the key loop, so the output is as long as the
            // input.
            char[] unscrambled = new char[scrambled_content.Length];
            char[] username_chars = scramble_key(username.ToLower()).ToCharArray();
            int j = 0;
            foreach (char ukj in username_chars)
            {
                for (int i = j; i < scrambled_content.Length; i += 8)
                {
                    int num = scrambled_content[i] - ukj;
                    if (num < 0) num += 127;
                    unscrambled[i] = Convert.ToChar(num);
                }
                j++;
            }

            content = new string(unscrambled);
        }

        /// <summary>
        /// Shifts each character up by a key character chosen by position (position i uses key
        /// character i mod 8) and wraps sums above 127 by subtracting 127. A (65) with key
        /// character f (102) gives 167 - 127 = 40.
        /// </summary>
        public static void Scramble(string username, string plain_content, out string content)
        {
            content = Donators.EmptyString;
            char[] scrambled = new char[plain_content.Length];
            // The key depends only on the lowercased username, so the username's case does not
            // change the result.
            char[] username_chars = scramble_key(username.ToLower()).ToCharArray();
            int j = 0;
            foreach (char ukj in username_chars)
            {
                for (int i = j; i < plain_content.Length; i += 8)
                {
                    int num = ukj + plain_content[i];
                    if (num > 127)
                        num -= 127;
                    scrambled[i] = Convert.ToChar(num);
                }
                j++;
            }

            content = new string(scrambled);
        }

        /// <summary>
        /// Derives an eight-character key: the username is joined with the first nine digits of a
        /// fixed start date's tick count, hashed, and eight hex characters from index 11 are kept.
        /// </summary>
        private static string scramble_key(string username)
        {
            string ticksModKey = DateTime.Parse(Donators.DonatorsTicksStartDate).Ticks.ToString().Substring(0, 9); // !!!! Any further adjustments to this Epoch would make existing licenses obsolete.
            // The hex string is 64 lowercase characters, so eight characters from index 11 stay in
            // range and each key character is 0-9 or a-f.
            return HashHex(username + ticksModKey).Substring(11, 8);
        }

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes as lowercase hex, two characters per byte.
        /// </summary>
        private static string HashHex(string value)
        {
            using (var sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(value));
                var builder = new StringBuilder(bytes.Length * 2);
                foreach (byte b in bytes)
                {
                    builder.Append(b.ToString("x2"));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Collects consumption records from the donations text, grouped by the id captured between
        /// the two activations markers. Every record is marked Past, so BuildEventTimeline debits
        /// it.
        /// </summary>
        public static void Past_Credits_Consumed(string donators_data, out SerializableDictionary<string, List<Donator.Credit_Consumed>> dlcc)
        {
            dlcc = new SerializableDictionary<string, List<Donator.Credit_Consumed>>(); // List of credits consumed per wgid. The result of support in the past.

            // Extract credits consumed
            var matches = Regex.Matches(donators_data, @"%activations%([0-9\,\.\;\|]+)%activations%,\d+;\d+;\d+\.\d+,(\d{1,2}/\d{1,2}/\d{4} \d{1,2}:\d{2}:\d{2}),(\d{1,2}/\d{1,2}/\d{4} \d{1,2}:\d{2}:\d{2}),(-?\d+(?:\.\d+)?);");
            // We must process each match
            foreach (Match match in matches)
            {
                string wgid = match.Groups[1].Value;

                if (!dlcc.ContainsKey(wgid))
                {
                    dlcc.Add(wgid, new List<Donator.Credit_Consumed>());
                }

                Donator.Credit_Consumed cc = new Donator.Credit_Consumed();
                // Item, dates and value are read by position from the comma-split match text
                // rather than from the regex groups.
                string[] parts = match.Value.Split(',');
                cc.Item = parts[1];
                cc.Start = DateTime.Parse(parts[2]);
                cc.Expiry = DateTime.Parse(parts[3]);
                // A pipe in the value text is turned into a comma before parsing.
                cc.Value = float.Parse(parts[4].Replace("|", ","));
                cc.Past = true;
                // Several records for the same id are collected in one list.
                dlcc[wgid].Add(cc);
            }
        }

        /// <summary>
        /// Transforms the content so that it is csv compatible. 
        /// If <paramref name="removebom"/> is true, it removes the BOM from the head of the content.
        /// Default encoding <paramref name="encoding"/> is Utf8
        /// </summary>
        /// <returns>The converted content.</returns>
        public static string Csv(string content, Encoding encoding, bool removebom)
        {
            string allData = content;
            if (removebom)
            {
                if (encoding == null)
                {
                    encoding = Encoding.UTF8;
                }
                // Encoding the string gives leading mark bytes only if the text itself starts with
                // the U+FEFF character, because GetBytes adds no preamble of its own.
                byte[] bytesInContent = encoding.GetBytes(allData);
                byte[] preambleBytes = encoding.GetPreamble();
                // The preamble is searched for anywhere in the bytes; when it is found, the first
                // three bytes are dropped and the rest is decoded as UTF-8.
                if (CheckPatternInArray(bytesInContent, preambleBytes))
                {
                    bytesInContent = bytesInContent.Skip(3).ToArray();
                    allData = Encoding.UTF8.GetString(bytesInContent);
                }
            }
            return allData;
        }

        /// <summary>
        /// Transforms the content so that it is csv compatible. 
        /// It adds the BOM to the head of the content if it is missing.
        /// Default encoding <paramref name="encoding"/> is Utf8
        /// </summary>
        /// <returns>The converted content.</returns>
        public static string Csv(string content, Encoding encoding)
        {
            string allData = content;
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }
            byte[] bytesInContent = encoding.GetBytes(allData);
            byte[] preambleBytes = encoding.GetPreamble();
            // When the preamble is absent, it is prepended and the bytes are decoded as UTF-8, so
            // with the default encoding the returned string starts with U+FEFF.
            if (!Utils.CheckPatternInArray(bytesInContent, preambleBytes))
            {
                byte[] bytes = new byte[preambleBytes.Length + bytesInContent.Length];
                Array.Copy(preambleBytes, bytes, preambleBytes.Length);
                Array.Copy(bytesInContent, 0, bytes, preambleBytes.Length, bytesInContent.Length);
                allData = Encoding.UTF8.GetString(bytes);
            }
            return allData;
        }

        /// <summary>
        /// Transforms the content so that it is csv compatible. 
        /// Default encoding is Utf8
        /// </summary>
        /// <returns>The converted content.</returns>
        public static string Csv(string content)
        {
            // The two-argument form treats null as UTF-8, so this adds the UTF-8 mark when it is
            // missing.
            return Csv(content, null);
        }

        /// <summary>
        /// Reports whether pattern occurs as a run in array: a counter advances on each equal byte
        /// and resets on a mismatch, and FindIndex returns the index of the byte that completes the
        /// run, or -1. For bytes EF BB BF 41 and pattern EF BB BF the run completes at index 2,
        /// which passes the length-minus-one test.
        /// </summary>
        public static bool CheckPatternInArray(byte[] array, byte[] pattern)
        {
            int pattern_index = 0;
            int maxIndex = Array.FindIndex(array, 0, array.Length, p => { pattern_index = p == pattern[pattern_index] ? pattern_index + 1 : 0; return pattern_index == pattern.Length; });
            return maxIndex >= pattern.Length - 1;
        }

        /// <summary>
        /// License settings read from an XML document, with a yearly value priced from the global
        /// price lists at the license start date.
        /// </summary>
        [Serializable]
        public class Custom_License
        {
            public string UserName { get; set; }
            public string PassWord { get; set; }
            public DateTime Start { get; set; }
            public DateTime Expiry { get; set; }
            public string Channels { get; set; }
            public string SiteInis { get; set; }
            public string Mdb { get; set; }
            public string Rex { get; set; }
            public string Decrypt_Type { get; set; }
            public string Decrypt_Mode { get; set; }
            public bool SiteIni_Debug { get; set; }
            public bool Hwid_Match_Enable { get; set; }
            public bool Expired { get; set; }
            public float Year_Value { get; set; }
            public string Message { get; set; }

            public Custom_License()
            {
            }

            /// <summary>
            /// Initializes a new instance of the Custom_License (Lic.txt) class.
            /// </summary>
            public Custom_License(string content)
            {
                // Every element and attribute read below must be present; SelectSingleNode returns
                // null for a missing one, and reading from that null throws.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(content);
                XmlNode Node;

                // <start>
                Node = doc.SelectSingleNode("CustomLicense/start");
                this.Start = DateTime.Parse(Node.InnerText);

                // <username>
                Node = doc.SelectSingleNode("CustomLicense/username");
                UserName = Node.InnerText;

                // <password>
                Node = doc.SelectSingleNode("CustomLicense/password");
                PassWord = Node.InnerText;

                // <expiry>
                Node = doc.SelectSingleNode("CustomLicense/expiry");
                this.Expiry = DateTime.Parse(Node.InnerText);
                // Expired is fixed when the object is built and is not updated later.
                this.Expired = this.Expiry < DateTime.Now ? true : false;
                if (this.Expired)
                {
                    this.Message += "Wizzard Dl: Judging by the license expiry date your license has been expired since, " + this.Expiry.ToString(FENRIREL.donators.Donators.DateTimeFormat);
                }
                // During the last fourteen days before expiry, a warning from the string table is
                // appended to Message.
                if (this.Expiry < DateTime.Now.AddDays(14) && this.Expiry >= DateTime.Now)
                {
                    this.Message += StringTable.GetString101() + this.Expiry.ToString(StringTable.GetString102());
                }

                // <channels plan>
                Node = doc.SelectSingleNode("CustomLicense/Channels");
                XmlAttribute xa = Node.Attributes["plan"];
                this.Channels = xa.Value;

                // <sites plan>
                Node = doc.SelectSingleNode("CustomLicense/Websites");
                this.SiteInis = Node.InnerText;

                // <Mdb plan>
                Node = doc.SelectSingleNode("CustomLicense/MdbDecrypt");
                xa = Node.Attributes["plan"];
                this.Mdb = xa.Value;
                xa = Node.Attributes["Rex"];
                this.Rex = xa.Value;

                // <Decrypt plan>
                Node = doc.SelectSingleNode("CustomLicense/Decryption");
                xa = Node.Attributes["plan"];
                this.Decrypt_Mode = xa.Value;
                xa = Node.Attributes["Algorithm"];
                this.Decrypt_Type = xa.Value;

                Node = doc.SelectSingleNode("CustomLicense/SiteIni_Debug");
                this.SiteIni_Debug = Boolean.Parse(Node.InnerText);

                // <machine binding>
                Node = doc.SelectSingleNode("CustomLicense/machine_binding");
                this.Hwid_Match_Enable = Boolean.Parse(Node.InnerText);

                // Price lists are loaded into the global store the first time they are needed,
                // then read at the license start date.
                if (FENRIREL.donators.Donators.GlobalPriceLists == null)
                {
                    FENRIREL.donators.Donators.SetGlobalPriceLists(FENRIREL.donators.Donators.PriceListLoader.Load(FENRIREL.donators.Donators.az));
                }

                // These defaults are overwritten by the price list lookups below.
                float Price_Channels_250 = 20;
                float Price_Channels_250_Addon = 6;
                float Price_Sites_5 = 6;

                Price_Channels_250 = Price_List_Value(FENRIREL.donators.Donators.GlobalPriceLists, "Price Channels 250", this.Start);
                Price_Channels_250_Addon = Price_List_Value(FENRIREL.donators.Donators.GlobalPriceLists, "Price Channels 250 Addon", this.Start);
                Price_Sites_5 = Price_List_Value(FENRIREL.donators.Donators.GlobalPriceLists, "Price Sites 5", this.Start);
                float Price_SiteIni_Debug = Price_List_Value(FENRIREL.donators.Donators.GlobalPriceLists, "Price SiteIni Debug", this.Start);

                // The base yearly price is charged only when machine binding is off; with binding
                // on, it drops to zero.
                float hpmbpy = Price_Channels_250;
                if (this.Hwid_Match_Enable)
                {
                    hpmbpy = 0;
                }
                // The debug add-on price is charged only when SiteIni debug is on.
                float sdpy = Price_SiteIni_Debug;
                if (!this.SiteIni_Debug)
                {
                    sdpy = 0;
                }

                // Yearly value: the add-on price per 250 channels above 250, plus the five-site
                // price per 5 sites above 15, plus the two optional charges. With prices 20, 6 and
                // 6, 500 channels, 25 sites and both options off, it is 250/250*6 + 10/5*6 + 20 =
                // 38; counts below the thresholds lower the value.
                float yv = ((int.Parse(this.Channels) - 250) / 250f) * Price_Channels_250_Addon + ((int.Parse(this.SiteInis) - 15) / 5f) * Price_Sites_5 + hpmbpy + sdpy;

                this.Year_Value = yv;
            }
        }

        /// <summary>
        /// One add-on site license bought for a user, with its login, term and yearly price, read
        /// from an add-on record or from the add-on list file.
        /// </summary>
        [Serializable]
        public class License_Additions
        {
            public string SiteIniName { get; set; }
            public string UserName { get; set; }
            public string PassWord { get; set; }
            public DateTime Start { get; set; }
            public DateTime Expiry { get; set; }
            public float YearPrice { get; set; }
            public string Url { get; set; }

            public License_Additions()
            {
            }

            /// <summary>
            /// Donation_Formatted: don,SiteIniName,UserName,PassWord,Start.Ticks,Expiry.Ticks,YearPrice,Url
            /// </summary>
            /// <param name="fields"></param>
            public License_Additions(string[] fields)
            {
                // Only records tagged don are read, and any other tag leaves the object empty with
                // default dates. Start and expiry are stored as tick counts, and an unreadable
                // price becomes 0.
                if (fields[0] == "don")
                {
                    SiteIniName = fields[1];
                    UserName = fields[2];
                    PassWord = fields[3];
                    Start = new DateTime(Int64.Parse(fields[4]));
                    Expiry = new DateTime(Int64.Parse(fields[5]));
                    float yearprice;
                    if (!float.TryParse(fields[6], out yearprice))
                    {
                        YearPrice = 0;
                    }
                    else
                    {
                        YearPrice = yearprice;
                    }
                    Url = fields[7];
                }
            }

            /// <summary>
            /// Builds a map from user id to add-ons out of the add-on folders, deleting folders
            /// whose records have all expired.
            /// </summary>
            public void CreateAddonList(List<ShareDirectoryClient> lcfd, out SerializableDictionary<string, SerializableDictionary<string, License_Additions>> ddla)
            {
                ddla = new SerializableDictionary<string, SerializableDictionary<string, License_Additions>>();
                License_Additions la = new License_Additions();
                string user_name = null;

                for (int i = 0; i < lcfd.Count; i++)
                {
                    var directory = lcfd[i];
                    if (directory.Name.EndsWith(Donators.DoNotDeleteAddonsDictionaryExtensionsName)) continue; //skip this folder because it contains Donation Links that we do not want to alter!

                    // Read the content of each addon file
                    WG_Azure.DownloadFile(directory, Donators.DonationSiteIniAddonName, out string content);
                    if (content != Donators.EmptyString)
                    {
                        SerializableDictionary<string, License_Additions> dla = new SerializableDictionary<string, License_Additions>();
                        // Records are split on the record delimiter and fields on commas; field 2
                        // of the first record is taken as the user for the whole folder.
                        var parts = content.Split(new[] { Donator.recordDelimiter }, StringSplitOptions.RemoveEmptyEntries);
                        // Process each field in the content
                        for (int j = 0; j < parts.Length; j++)
                        {
                            string part = parts[j];
                            string[] fields = part.Split(',');

                            // The key joins name, password, start ticks, expiry ticks and price,
                            // so the same site bought for another term gets its own entry.
                            string key = fields[1] + fields[3] + fields[4] + fields[5] + fields[6];

                            if (j == 0)
                            {
                                user_name = fields[2];
                            }
                            la = new License_Additions(fields);

                            // Add each SiteIni to Dictionary by username key, only if not expired
                            if (la.Expiry > DateTime.UtcNow)
                            {
                                dla.Add(key, la);
                            }
                        }

                        if (dla.Count > 0) // in case there are non-expired SiteInis in the Addon file
                        {
                            if (!String.IsNullOrWhiteSpace(user_name)) // Check in case there is an item inside the donators file link that has an invalid WG Id (string.Empty).
                            {
                                ddla.Add(user_name, dla);
                            }
                        }
                        else
                        {
                            // directory has no non-expired license additions anymore
                            WG_Azure.DeleteFolder(directory, Donators.DonatorID_NotFound, out bool result);
                            // The folder is removed from the caller's list, and the index is
                            // stepped back so the element that moved into this slot is not
                            // skipped.
                            lcfd.Remove(directory);
                            i--;
                        }
                    }
                }
            }

            /// <summary>
            /// Rebuilds the map from user id to add-ons from a text list. A line starting with WG
            /// ID: opens a user block, and the user id is its second comma field. Each following
            /// data line holds pipe-separated name, password, start, expiry and yearly price, and
            /// the line after it gives the URL in its second pipe field.
            /// </summary>
            public void CreateAddonList(ShareFileClient sfc, out SerializableDictionary<string, SerializableDictionary<string, License_Additions>> ddla)
            {
                ddla = new SerializableDictionary<string, SerializableDictionary<string, License_Additions>>();
                SerializableDictionary<string, License_Additions> dla = null;
                License_Additions la;

                // Read the content of the addon control file
                WG_Azure.DownloadFile(sfc, out string content);
                List<String> lines = content.Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList<string>();

                // Process each field in the content
                for (int l = 0; l < lines.Count; l++)
                {
                    if (l > lines.Count) { break; }
                    string line = lines[l];
                    if (line.StartsWith("WG ID:"))
                    {
                        dla = new SerializableDictionary<string, License_Additions>();
                        string user = line.Split(',')[1].Trim();

                        while (true)
                        {
                            l++;
                            // A block ends before the last line, which is read only as a URL line,
                            // or before the next WG ID: header. In the second case l is left on
                            // the line before the header, so the outer loop lands on it.
                            if (l >= lines.Count - 1) { break; }
                            line = lines[l];
                            // Link lines and the SiteIni Name, column header are not treated as
                            // data rows.
                            if (!line.StartsWith("[Link],"))
                            {
                                string nextLine = lines[l + 1];
                                if (nextLine.StartsWith("WG ID:"))
                                {
                                    break;
                                }

                                if (!line.StartsWith("SiteIni Name,"))
                                {
                                    la = new License_Additions();
                                    string[] fields = line.Split('|');
                                    la.UserName = user;
                                    la.SiteIniName = fields[0];
                                    la.PassWord = fields[1];
                                    la.Start = DateTime.Parse(fields[2]);
                                    la.Expiry = DateTime.Parse(fields[3]);
                                    la.YearPrice = float.Parse(fields[4]);
                                    la.Url = nextLine.Split('|')[1];
                                    // The key is built from name, password, both tick counts and
                                    // the price formatted to two decimals.
                                    string key = la.SiteIniName + la.PassWord + la.Start.Ticks.ToString() + la.Expiry.Ticks.ToString() + la.YearPrice.ToString(@"0.00");

                                    dla.Add(key, la);
                                }
                            }
                        }
                        ddla.Add(user, dla);
                    }
                }
            }

            /// <summary>
            /// Writes the add-on list as text to the add-ons directory. It starts with a revision
            /// header; then, for each user, come a WG ID: line, a column header, and for each
            /// add-on a pipe-separated data line followed by a link line.
            /// </summary>
            public void CreateAddonCsvFile(SerializableDictionary<string, SerializableDictionary<string, License_Additions>> ddla)
            {
                List<string> fileLines = new List<string>
                { "Donerly Donation Addon Links Display   Revised  " + DateTime.UtcNow.ToString(@"yyyy-MM-dd HH:mm:ss") + "       Max 1"
                };

                // fileLinesLogin refers to the same list as fileLines, so every line added through
                // it ends up in the written content.
                List<string> fileLinesLogin = fileLines;
                string username = String.Empty;

                List<string> lu_list = new List<string>();
                List<string> usi_list = new List<string>();
                List<Donator> lrel = new List<Donator>(); //lrel = list of revised entries

                // Loads the donator list on demand so ids can be resolved to user names.
                if (Utils.Donators == null)
                {
                    Utils.Donators = FENRIREL.donators.Donators.Read_Donators();
                }

                foreach (var item in ddla)
                {
                    username = item.Key; // Wizzard Id
                    Donator donator;
                    int donator_index;
                    // Resolves the dictionary key to a donator; the block is headed by that
                    // donator's user name, not the raw key.
                    Donator.FindDonator(Utils.Donators, username, out donator, out donator_index);
                    if (!lrel.Contains(donator))
                    {
                        lrel.Add(donator);
                    }
                    username = donator.UserName;
                    if (!lu_list.Contains(username))
                    {
                        lu_list.Add(username);
                    }
                    License_Additions li = new License_Additions();
                    fileLinesLogin.Add("WG ID: " + username);
                    fileLinesLogin.Add("SiteIni Name|Password|Start|Expiry|Year Paid in USD|[Link]     Remaining");
                    foreach (var ii in item.Value)
                    {
                        li = ii.Value;
                        if (!usi_list.Contains(li.SiteIniName))
                        {
                            usi_list.Add(li.SiteIniName); // li.SiteIniName == Website name in Wiz box
                        }

                        fileLinesLogin.Add(li.SiteIniName + "|" + li.PassWord + "|" + li.Start.ToString(FENRIREL.donators.Donators.DateTimeFormat) + "|" + li.Expiry.ToString(FENRIREL.donators.Donators.DateTimeFormat) + "|" + li.YearPrice.ToString());
                        // When there is no URL, the link line shows a string-table placeholder.
                        if (String.IsNullOrEmpty(li.Url))
                        {
                            fileLinesLogin.Add(StringTable.GetString128());
                        }
                        else
                        {
                            fileLinesLogin.Add(FENRIREL.donators.Donators.DonationLinkLabel + li.Url);
                        }
                    }
                }

                string fileContent = Donators.EmptyString;
                foreach (string line in fileLines)
                {
                    // Lines are joined with the newline string, and the last line is followed by
                    // one too.
                    fileContent += line + Donators.newline;
                }

                Azure.Storage.Files.Shares.ShareFileClient sfc_addon = null;
                var wg_azure = FENRIREL.donators.Donators.az;

                // Csv adds the UTF-8 byte-order mark, if missing, before the upload.
                fileContent = FENRIREL.donators.Utils.Csv(fileContent);
                WG_Azure.UploadFile(wg_azure.License_AddonsDir, "wg_addons.csv", fileContent, true, out sfc_addon);
            }

            /// <summary>
            /// Reads the addon file of the directory, collects its license additions for the donator
            /// and removes the expired ones from the share.
            /// </summary>
            public void Add(ShareDirectoryClient cfd, Donators donators, out Donator donator, out int index, out bool new_data, out string log)
            {
                string username = Donators.EmptyString;
                new_data = false;
                License_Additions si = null;
                index = -1;
                donator = null;
                log = Donators.EmptyString;

                WG_Azure.DownloadFile(cfd, Donators.DonationSiteIniAddonName, out string content);

                Donator d = null;
                SerializableDictionary<string, License_Additions> dla = new SerializableDictionary<string, License_Additions>();
                SerializableDictionary<string, License_Additions> dla_d = new SerializableDictionary<string, License_Additions>();

                // Empty content leaves donator null, index -1 and new_data false.
                if (content != Donators.EmptyString)
                {
                    var parts = content.Split(new[] { Donator.recordDelimiter }, StringSplitOptions.RemoveEmptyEntries);
                    bool missing_credits = false;
                    for (int j = 0; j < parts.Length; j++)
                    {
                        missing_credits = false;
                        string part = parts[j];
                        string[] fields = part.Split(',');

                        // The first record names the user; each record is compared against that
                        // donator's existing add-ons, or an empty map if they have none.
                        if (j == 0)
                        {
                            username = fields[2];
                            Donator.FindDonator(donators, username, out d, out index);
                            dla = d.License_Additions;
                            if (dla == null)
                            {
                                dla = new SerializableDictionary<string, License_Additions>();
                            }
                        }

                        // Same key format as in CreateAddonList, so keys match the donator's
                        // stored add-ons.
                        string key = fields[1] + fields[3] + fields[4] + fields[5] + fields[6];

                        // Add each SiteIni to Dictionary by username key
                        if (fields[0] == "don")
                        {
                            si = new License_Additions(fields);
                            // A key the donator does not have yet counts as new data.
                            if (!dla.ContainsKey(key))
                            {
                                dla_d.Add(key, si);
                                log = "Adding " + fields[1] + " License Addition. WG ID:" + fields[2];
                                new_data = true;
                            }
                            else if (si.Expiry < DateTime.UtcNow)
                            {
                                // For an expired add-on the donator already has, the donator's
                                // consumption entries for that site are marked past, the site's
                                // file is deleted from the folder, and the record is removed from
                                // parts before the content is rebuilt.
                                foreach (Donator.Credit_Consumed cc in d.Credits_Consumed)
                                {
                                    if (cc.Item == si.SiteIniName)
                                    {
                                        cc.Past = true;
                                    }
                                }
                                WG_Azure.DeleteFile(cfd, si.SiteIniName);
                                parts[j] = Donators.EmptyString;
                                // Blanking the record and then filtering out empty entries
                                // compacts parts, so the rebuilt content leaves the removed record
                                // out.
                                parts = parts.Where(f => //custom filter
                                {
                                    return !string.IsNullOrEmpty(f);
                                }).ToArray();
                                missing_credits = true;
                            }
                            else
                            {
                                // An add-on the donator already has that is still running is kept.
                                dla_d.Add(key, si);
                            }
                        }

                        if (missing_credits)
                        {
                            // Rebuild the addon content without the removed entries
                            string fileContent = Donators.EmptyString;
                            foreach (var entry in parts)
                            {
                                fileContent += entry + Donator.recordDelimiter;
                            }
                            fileContent = fileContent.TrimEnd();
                            // If fileContent is empty, then there are no more addons for this WG ID in this directory. Therefore delete the addon file.
                            if (fileContent == Donators.EmptyString)
                            {
                                WG_Azure.DeleteFile(cfd, Donators.DonationSiteIniAddonName);
                            }
                            // and now check if the directory is empty...
                            WG_Azure.ListFiles(cfd, out List<string> split_funding_fn);
                            if (split_funding_fn.Count == 0)
                            {
                                // ... If so delete the user's file in the control directory.
                                WG_Azure.DeleteFile(FENRIREL.donators.Donators.az.ControlDir, username);
                            }
                        }
                    }

                    // A count that differs from the donator's previous map, for example after
                    // expired entries were dropped, also counts as new data.
                    if (dla_d.Count != dla.Count)
                    {
                        new_data = true;
                    }

                    // The returned donator is built from the found donator and the surviving
                    // add-ons.
                    donator = new Donator(d, dla_d);
                }
            }
        }
    }
}
