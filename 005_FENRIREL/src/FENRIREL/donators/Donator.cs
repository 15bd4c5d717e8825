/*
 * Keeps one donor's record: identity, dated net donation amounts, an optional custom license,
 * optional license additions, and a ledger of Credit_Consumed entries, each tracking an item over
 * a start-to-expiry span. Most constructors copy another Donator and replace one part, or parse
 * comma-separated donation lines. Each constructor that builds a full record ends by passing the
 * gathered donations, ledger and licenses to Utils.Credits, which writes the Credits, Expiry_Date
 * and Expired backing fields through out parameters. Two reconciliation constructors rebuild the
 * ledger against the current license state, mark entries as past, and append ledger rows to the
 * shared donations file, which is then uploaded to an Azure file share; one of them also deletes
 * expired add-on files. Donations_Update parses one user's donations out of the full donations
 * text, and FindDonator looks a donor up by user name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Security.Cryptography;
using FENRIREL.azure;
using FENRIREL.donators;
using SerializableDictionary;
using Strings;

namespace FENRIREL.donators
{
    /// <summary>
    /// Serializable so whole donor records can be persisted; every field is exposed through a
    /// public get/set property, which the XmlSerializer import also relies on.
    /// </summary>
    [Serializable()]
    public class Donator
    {
        /// <summary>
        /// Backs Credits, keyed by item name ("Custom_License", "Anims" or an add-on's site-ini
        /// name); every reader in this file takes element 1 minus element 2 as the item's credit
        /// value, so each array needs at least three elements.
        /// </summary>
        private SerializableDictionary<string, float[]> ac;
        /// <summary>
        /// Backs Expiry_Date; the constructors only fill it through the out parameters of
        /// Utils.Credits.
        /// </summary>
        private DateTime ad;
        /// <summary>
        /// Backs Expired; like ad, the constructors only set it through Utils.Credits.
        /// </summary>
        private bool ae;
        private string af;
        private string ag;
        private string ah;
        private string ai;
        /// <summary>
        /// Backs Donations: net amounts keyed by donation timestamp, so two donations with the same
        /// timestamp cannot both be stored.
        /// </summary>
        private SerializableDictionary<DateTime, float> aj;
        /// <summary>
        /// Backs Credits_Consumed; may be null for a donor with no ledger, and several constructors
        /// create it lazily before adding entries.
        /// </summary>
        private List<Credit_Consumed> ak;
        /// <summary>
        /// Backs Past_Credits_Consumed: the reconciliation constructors reset it to zero and then
        /// rebuild it from the ledger.
        /// </summary>
        private float al;
        private Utils.Custom_License am;
        /// <summary>
        /// Backs License_Additions; the first reconciliation constructor sets it to null once its
        /// last addition is removed.
        /// </summary>
        private SerializableDictionary<string, Utils.License_Additions> an;

        public string Name
        {
            get { return af; }
            set { af = value; }
        }
        public string UserName
        {
            get { return ag; }
            set { ag = value; }
        }
        public string EMail
        {
            get { return ah; }
            set { ah = value; }
        }
        public string Currency
        {
            get { return ai; }
            set { ai = value; }
        }

        public SerializableDictionary<DateTime, float> Donations
        {
            get { return aj; }
            set { aj = value; }
        }
        public DateTime Expiry_Date
        {
            get { return ad; }
            set { ad = value; }
        }
        public bool Expired
        {
            get { return ae; }
            set { ae = value; }
        }

        public List<Credit_Consumed> Credits_Consumed
        {
            get { return ak; }
            set { ak = value; }
        }
        public float Past_Credits_Consumed
        {
            get { return al; }
            set { al = value; }
        }
        /// <summary>
        /// One ledger row: Item names what was consumed, Start and Expiry bound the span, Value is
        /// the credit amount, and Past marks the row as closed, so its Value counts toward
        /// Past_Credits_Consumed. Rows with Item "default" are placeholders that get renamed to an
        /// add-on's site-ini name when their dates match an addition.
        /// </summary>
        [Serializable()]
        public class Credit_Consumed
        {
            DateTime ao;
            DateTime ap;
            string aq;
            bool ar;
            float at;

            public DateTime Start
            {
                get { return ao; }
                set { ao = value; }
            }
            public DateTime Expiry
            {
                get { return ap; }
                set { ap = value; }
            }
            public string Item
            {
                get { return aq; }
                set { aq = value; }
            }
            public bool Past
            {
                get { return ar; }
                set { ar = value; }
            }
            public float Value
            {
                get { return at; }
                set { at = value; }
            }
        }

        public SerializableDictionary<string, float[]> Credits
        {
            get { return ac; }
            set { ac = value; }
        }
        public Utils.Custom_License Custom_License
        {
            get { return am; }
            set { am = value; }
        }
        public SerializableDictionary<string, Utils.License_Additions> License_Additions
        {
            get { return an; }
            set { an = value; }
        }
        public Donator()
        {
        }
        /// <summary>
        /// Copies a donor but swaps in new license additions; the ledger list is the same List
        /// instance as dntr's, so later edits show up in both. Credits, expiry and expired are then
        /// recomputed by Utils.Credits.
        /// </summary>
        public Donator(Donator dntr, SerializableDictionary<string, Utils.License_Additions> dlao)
        {
            UserName = dntr.UserName;
            Name = dntr.Name;
            EMail = dntr.EMail;
            Currency = dntr.Currency;
            Donations = dntr.Donations;
            Custom_License = dntr.Custom_License;
            Credits_Consumed = dntr.Credits_Consumed;
            Past_Credits_Consumed = dntr.Past_Credits_Consumed;
            License_Additions = dlao;
            Utils.Credits(UserName, Donations, Credits_Consumed, Custom_License, License_Additions, out ac, out ad, out ae, false,null);
        }
        /// <summary>
        /// Copies a donor but replaces the custom license with cl, then recomputes credits, expiry
        /// and expired for the new license.
        /// </summary>
        public Donator(Donator dntr, Utils.Custom_License cl)
        {
            UserName = dntr.UserName;
            Name = dntr.Name;
            EMail = dntr.EMail;
            Currency = dntr.Currency;
            Donations = dntr.Donations;
            License_Additions = dntr.License_Additions;
            Credits_Consumed = dntr.Credits_Consumed;
            Past_Credits_Consumed = dntr.Past_Credits_Consumed;
            Custom_License = cl;
            Utils.Credits(UserName, Donations, Credits_Consumed, Custom_License,License_Additions, out ac, out ad, out ae, false,null);
        }
        /// <summary>
        /// Adds one freshly parsed donation to a copy of dntr. The record layout used throughout
        /// is: index 0 timestamp, 1 name, 3 currency, 4 quoted amount, 5 e-mail.
        /// </summary>
        public Donator(string user, Donator dntr, string[] donation_record)
        {
            UserName = dntr.UserName;
            Name = dntr.Name;
            EMail = dntr.EMail;
            Currency = dntr.Currency;
            Custom_License = dntr.Custom_License;
            License_Additions= dntr.License_Additions;
            Credits_Consumed = dntr.Credits_Consumed;
            Past_Credits_Consumed = dntr.Past_Credits_Consumed;
            Donations = new SerializableDictionary<DateTime, float>();
            // The timestamp must match "yyyy-MM-dd HH:mm:ss" exactly or ParseExact throws.
            DateTime starts = DateTime.ParseExact(donation_record[0], "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US"));
            // Quotes are stripped before parsing, so "\"12.50\"" becomes 12.50; NetAmountFinal
            // then turns the gross amount into a net amount using the fee settings, the donation
            // time, the currency and the global price lists.
            float amt = Utils.NetAmountFinal(float.Parse(donation_record[4].Replace("\"", "")), Utils.PayPalFee, Utils.StripeFee, starts, Currency, Donators.GlobalPriceLists, false);
            // The new donation goes in first, so if an old donation has the same timestamp the
            // loop below skips the old one and the new amount wins.
            Donations.Add(starts, amt);
            foreach (KeyValuePair<DateTime, float> pair in dntr.Donations)
            {
                if (!Donations.ContainsKey(pair.Key))
                    Donations.Add(pair.Key, pair.Value);
            }
            // Credit logging is turned on only when both Utils.IsRepairContext and
            // Utils.LogCredits are true.
            Utils.Credits(user,Donations, Credits_Consumed, Custom_License, License_Additions, out ac, out ad, out ae, Utils.IsRepairContext && Utils.LogCredits,null);
        }
        /// <summary>
        /// Builds a new donor from one donation record; with a null record only UserName is set and
        /// Utils.Credits is not called. With custom_license true it also loads the user's license
        /// file from the users directory.
        /// </summary>
        public Donator(string user, string[] donation_record, bool custom_license)
        {
            UserName = user;
            if (donation_record != null)
            {
                Name = donation_record[1];
                EMail = donation_record[5];
                Currency = donation_record[3];
                Donations = new SerializableDictionary<DateTime, float>();
                DateTime starts = DateTime.ParseExact(donation_record[0], "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US"));
                float amt = Utils.NetAmountFinal(float.Parse(donation_record[4].Replace("\"", "")), Utils.PayPalFee, Utils.StripeFee, starts,Currency,Donators.GlobalPriceLists,false);
                Donations.Add(starts, amt);
                if (custom_license)
                {
                    WG_Azure az = Donators.az;
                    string Dec_File;
                    // The license file is named after the lower-cased user name.
                    WG_Azure.DownloadFile(az.UsersDir, user.ToLower() + ".txt", out Dec_File);
                    // Text without a "<root>" tag is passed through Utils.Descramble, keyed by the
                    // lower-cased user name, before it is parsed.
                    if (!Regex.Match(Dec_File, @"<root>").Success)
                        Utils.Descramble(user.ToLower(), Dec_File, out Dec_File);
                    try
                    {
                        // If the text cannot be parsed into a Custom_License, the catch below
                        // deletes the stored file and the donor keeps no custom license.
                        Utils.Custom_License Cust_Lic = new Utils.Custom_License(Dec_File);
                        Custom_License = Cust_Lic;
                    }
                    catch
                    {
                        WG_Azure.DeleteFile(az.UsersDir, user + ".txt");
                    }
                }               
                // A brand-new donor has no ledger, so the past total starts at zero and
                // Credits_Consumed stays null.
                Past_Credits_Consumed = 0;
                Utils.Credits(user,Donations, Credits_Consumed, Custom_License, License_Additions, out ac, out ad, out ae, false,null);
            }
        }
        /// <summary>
        /// Reconciles dntr's ledger with its current custom license and license additions. In
        /// order, it: retires or refreshes the custom-license row; renames "default" rows; removes
        /// expired additions from the add-on shares; refreshes open add-on rows from dntr.Credits;
        /// closes stale rows while totalling past value; and appends past rows to the donations
        /// file. addon_update reports that an addition was removed; message carries an HTML line
        /// when the custom license has expired.
        /// </summary>
        public Donator(Donator dntr, bool customlic, string allDonations, out bool addon_update, out string message)
        {
            WG_Azure az = Donators.az;
            addon_update = false;
            message = "";
            UserName = dntr.UserName;
            Name = dntr.Name;
            EMail = dntr.EMail;
            Currency = dntr.Currency;
            // Donations and the ledger are shared with dntr rather than copied, so the ledger
            // edits below also change dntr's rows.
            Donations = dntr.Donations;
            Credits_Consumed = dntr.Credits_Consumed;
            if (customlic)
            {
                Custom_License = dntr.Custom_License;
            }
            else
            {
                Custom_License = null;
            }
            License_Additions = dntr.License_Additions;
            // start stays MinValue unless dntr.Credits holds a "Custom_License" entry; the totals
            // loop closes custom-license rows with a different start only when start was actually
            // set.
            DateTime start = DateTime.MinValue;
            Past_Credits_Consumed = 0;
            bool Credits_Consumed_Updated = false;
            if (Custom_License != null)
            {
                bool item_founded = false;
                var vw = dntr.Credits_Consumed;
                // The matching ledger row is the custom-license row whose Start equals dntr's
                // license start; a null ledger gives no match.
                Credit_Consumed cc = vw?.FirstOrDefault(d => (d.Item == "Custom_License" && d.Start == dntr.Custom_License.Start));
                if (cc != null)
                    item_founded = true;
                // With no "Custom_License" credit, a license that expires on or before today's
                // local date is dropped from dntr, its user file is deleted, and its ledger row,
                // if any, is marked past.
                if (!dntr.Credits.Keys.Contains("Custom_License"))
                {
                    if (Custom_License.Expiry <= DateTime.Now.Date)
                    {
                        dntr.Custom_License = null;
                        WG_Azure.DeleteFile(az.UsersDir, UserName.ToLower() + ".txt");
                        message = "<br>" + "Custom_License expiry: " + UserName + StringTable.GetString16();
                        Console.Write("Custom_License expiry:");
                        if (item_founded)
                            cc.Past = true;
                    }
                }
                else
                {
                    float[] lic_weights = dntr.Credits["Custom_License"];
                    // For example, weights [x, 30, 10] give val = 20.
                    float val = lic_weights[1] - lic_weights[2];
                    start = dntr.Custom_License.Start;
                    DateTime expiry = Custom_License.Expiry;
                    // A license whose Start equals the fixed sentinel date parsed here gets no
                    // ledger row at all.
                    if (start != DateTime.Parse("2000-01-01"))
                    {
                        if (item_founded)
                        {
                            cc.Value = val;
                            // A past row whose expiry differs from the license's expiry is treated
                            // as a renewal: it is reopened and val is subtracted. Because the
                            // total starts at zero here, it goes to -val before the totals loop
                            // adds the other past rows.
                            if (cc.Past && cc.Expiry != expiry)
                            {
                                cc.Past = false;
                                cc.Expiry = expiry;
                                Past_Credits_Consumed = Past_Credits_Consumed - val;
                                Credits_Consumed_Updated = true;
                            }
                            else
                            {
                                cc.Expiry = expiry;
                                // Here expiry is compared with the current UTC time, not with
                                // today's local date as above; once it has passed, the row closes
                                // and the license file is removed.
                                if(DateTime.UtcNow > cc.Expiry)
                                {
                                    cc.Past = true;
                                    dntr.Custom_License = null;
                                    WG_Azure.DeleteFile(az.UsersDir, UserName.ToLower() + ".txt");
                                    message = "<br>" + "Custom_License expiry: " + UserName + StringTable.GetString16();
                                    Console.Write("Custom_License expiry:");
                                }
                                else
                                    cc.Past = false;
                            }
                        }
                        else
                        {
                            // No existing row matches this license start, so a new open row is
                            // appended to the shared ledger.
                            cc = new Credit_Consumed();
                            cc.Start = start;
                            cc.Expiry = expiry;
                            cc.Item = "Custom_License";
                            cc.Past = false;
                            cc.Value = val;                           
                            Credits_Consumed.Add(cc);
                        }
                    }
                }
            }
            // licence additions may be new, modified, or deleted
            if (License_Additions != null)
            { 
                // funded is true whenever dntr has a ledger at all, even if no row passes the
                // filter below.
                bool funded = false;
                var yu = dntr.Credits_Consumed;
                // Add-on rows are every row except custom-license and "Anims" rows.
                var searchResults2 = yu?.Where(d => (d.Item != "Custom_License" && d.Item != "Anims"));
                List<Credit_Consumed> excredit;
                if (searchResults2 == null)
                    excredit = null;
                else
                    excredit = searchResults2.ToList();
                if (excredit!=null)
                    funded = true;
                if (funded)
                {
                    List<Credit_Consumed> templist = new List<Credit_Consumed>();
                    foreach (Credit_Consumed cxe in excredit)
                    {
                        // Each "default" row is renamed to the site-ini name of any addition with
                        // the same Start and Expiry. A "default" row matching no addition is left
                        // out of templist, and one matching two additions is added twice.
                        if (cxe.Item == "default")
                        {
                            foreach (KeyValuePair<string, Utils.License_Additions> pair in License_Additions)
                            {
                                if (cxe.Start == pair.Value.Start && cxe.Expiry == pair.Value.Expiry)
                                {
                                    cxe.Item = pair.Value.SiteIniName;
                                    templist.Add(cxe);
                                }
                            }
                        }
                        else
                            templist.Add(cxe);                        

                    }
                    excredit = templist;
                }
                // Each addition that expires on or before today's local date is retired: it gets a
                // past ledger row, and its entry is removed from the owner's add-on directory.
                foreach (KeyValuePair<string, Utils.License_Additions> kvp in License_Additions)
                {
                    bool exislic_pastlic_additions = false;
                    Credit_Consumed cx = new Credit_Consumed();
                    if (kvp.Value.Expiry <= DateTime.Now.Date)
                    {
                        foreach(Credit_Consumed cxe in excredit)
                        {
                            // Reuses an existing past row with the same expiry and item name, so a
                            // repeated reconciliation does not add a second row.
                            if (cxe.Expiry == kvp.Value.Expiry && cxe.Item == kvp.Value.SiteIniName && cxe.Past)
                            {
                                exislic_pastlic_additions = true;
                                cx = cxe;
                                break;
                            }
                        }
                        if (!exislic_pastlic_additions)
                        { 
                            cx = new Credit_Consumed();
                            cx.Item = kvp.Value.SiteIniName;
                            cx.Past = true;
                            cx.Expiry = kvp.Value.Expiry;
                            cx.Start = kvp.Value.Start;
                            // The value is prorated by whole days over a 365.25-day year; for
                            // example, 73 days at a YearPrice of 50 gives 73 × 50 / 365.25 ≈ 9.99.
                            float expire = (kvp.Value.Expiry - kvp.Value.Start).Days * kvp.Value.YearPrice / 365.25f;
                            cx.Value = expire;
                            excredit.Add(cx);
                            // dntr's ledger reference is replaced by excredit, while this
                            // instance's Credits_Consumed still points to the list copied at the
                            // start.
                            dntr.Credits_Consumed = excredit;
                        }
                        List<Azure.Storage.Files.Shares.ShareDirectoryClient> site;
                        // The add-on directories are listed under License_AddonsDir, and the one
                        // named after the addition owner's lower-cased user name is processed.
                        WG_Azure.ListDirs(az.License_AddonsDir, true, out site);
                        foreach (Azure.Storage.Files.Shares.ShareDirectoryClient s in site)
                        {
                            if (s.Name == kvp.Value.UserName.ToLower())
                            {
                                string Dec_File;
                                WG_Azure.DownloadFile(s, "sites.ini", out Dec_File);
                                if (Dec_File != "")
                                {
                                    // Splitting on '\r' and '\n' separately leaves empty strings
                                    // between CRLF pairs; they are kept and joined back below.
                                    List<string> sites = Dec_File.Split(new char[] { '\r', '\n' }).ToList();
                                    for (int i = 0; i < sites.Count; i++)
                                    {
                                        // A section is identified by a line starting with "["
                                        // followed by the item name; that header line is removed.
                                        if (sites[i].StartsWith("[" + cx.Item))
                                        {
                                            sites.Remove(sites[i]);
                                        }
                                    }
                                    // sites.ini is deleted once no lines remain; otherwise it is
                                    // rewritten with CRLF line endings and overwrite set.
                                    if (sites.Count == 0)
                                        WG_Azure.DeleteFile(s, "sites.ini");
                                    else
                                    {
                                        Dec_File = string.Join("\r\n", sites);
                                        WG_Azure.UploadFile(s, "sites.ini", Dec_File, true);
                                    }
                                }
                                else
                                {
                                    WG_Azure.DeleteFile(s, "sites.ini");
                                }
                                // The file named after the item is deleted too, and the directory
                                // itself is deleted once it has no files left.
                                WG_Azure.DeleteFile(s, cx.Item);
                                List<string> files;
                                WG_Azure.ListFiles(s, out files);
                                if (files.Count == 0)
                                {
                                    bool succeed;
                                    WG_Azure.DeleteFolder(s,out succeed);
                                }
                                string skey = "";
                                // The first addition key that begins with the item name is
                                // removed, and the collection becomes null when that was its last
                                // entry.
                                foreach (KeyValuePair<string, Utils.License_Additions> la in License_Additions)
                                {
                                    if (la.Key.StartsWith(cx.Item))
                                    {
                                        skey = la.Key;
                                        break;
                                    }
                                }
                                if (skey != "")
                                {
                                    License_Additions.Remove(skey);
                                    if (License_Additions.Count == 0)
                                        License_Additions = null;
                                }
                                // Tells the caller that the additions changed; break stops after
                                // the first matching directory.
                                addon_update = true;
                                break;
                            }
                        }
                    }
                }
                // Refreshes add-on rows from dntr.Credits: for each credit named after an
                // addition's site-ini name, an open row with the same start and item gets the
                // current value and expiry; otherwise a new open row is added.
                foreach (KeyValuePair<string, float[]> kvp in dntr.Credits)
                {
                    if (kvp.Key != "Anims" && kvp.Key != "Custom_License")
                    {
                        float[] lic_weights = dntr.Credits[kvp.Key];
                        float val = lic_weights[1] - lic_weights[2];
                        if (License_Additions != null)
                        {
                            foreach (KeyValuePair<string, Utils.License_Additions> pair in License_Additions)
                            {
                                if (pair.Value.SiteIniName == kvp.Key)
                                {
                                    DateTime nstart = pair.Value.Start;
                                    DateTime nexpiry = pair.Value.Expiry;
                                    bool found_existed = false;
                                    foreach (Credit_Consumed cc1 in Credits_Consumed)
                                    {
                                        if (cc1.Start == nstart && !cc1.Past && cc1.Item == pair.Value.SiteIniName)
                                        {
                                            cc1.Value = val;
                                            cc1.Expiry = nexpiry;
                                            cc1.Past = false;
                                            found_existed = true;
                                            break;
                                        }
                                    }
                                    if (!found_existed)
                                    {
                                        Credit_Consumed cc1 = new Credit_Consumed();
                                        cc1.Start = nstart;
                                        cc1.Expiry = nexpiry;
                                        cc1.Item = pair.Value.SiteIniName;
                                        cc1.Past = false;
                                        cc1.Value = val;
                                        Credits_Consumed.Add(cc1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Totals the past value and closes stale rows. A row closed here is counted once, in
            // the branch that closes it, because the first check runs before Past changes.
            if (Credits_Consumed != null)
            {
                foreach (Credit_Consumed cc in Credits_Consumed)
                {
                    if (cc.Past)
                        Past_Credits_Consumed += cc.Value;
                    // An open custom-license row is closed when this record keeps no custom
                    // license.
                    if (cc.Item == "Custom_License" && !cc.Past && Custom_License == null)
                    {
                        Past_Credits_Consumed += cc.Value;
                        cc.Past = true;
                        Credits_Consumed_Updated = true;
                    }
                    // An open custom-license row whose Start differs from the current license
                    // start belongs to an earlier license, so it is closed.
                    if (cc.Start != start && cc.Item == "Custom_License" && !cc.Past && start!=DateTime.MinValue)
                    {
                        Past_Credits_Consumed += cc.Value;
                        cc.Past = true;
                        Credits_Consumed_Updated = true;
                    }
                    if (cc.Item != "Custom_License" && !cc.Past && License_Additions != null)
                    {
                        foreach (KeyValuePair<string, Utils.License_Additions> kvp in License_Additions)
                        {
                            if (kvp.Value.SiteIniName == cc.Item)
                            {
                                // Open add-on rows close once their addition's expiry is before
                                // today's UTC date.
                                if (kvp.Value.Expiry < DateTime.UtcNow.Date)
                                {
                                    Past_Credits_Consumed += cc.Value;
                                    cc.Past = true;
                                    Credits_Consumed_Updated = true;
                                }
                            }
                        }
                    }
                }
            }
            //Update the Donations file
            if (Credits_Consumed_Updated || Past_Credits_Consumed != 0)
            {
                // The flag is reused from here on to mean "the donations file needs uploading".
                Credits_Consumed_Updated = false;
                // Empty lines are dropped so that positions line up with the line index that
                // Utils.Extract reports.
                List<string> donations = allDonations.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                foreach (Credit_Consumed cc in Credits_Consumed)
                {
                    if (cc.Past)
                    {
                        Credits_Consumed_Updated = true;
                        // The row key is the quoted item followed by the start and expiry,
                        // formatted with StringTable formats and followed by the user name; it is
                        // used both to detect an existing row and to build the inserted one.
                        string cct = @"""" + cc.Item + @"""" + cc.Start.ToString(StringTable.GetString25()) + @""""
                            + cc.Expiry.ToString(StringTable.GetString25()) + StringTable.GetString26() + UserName;
                        int items;
                        int index;
                        int total;
                        string found;
                        Utils.Extract(allDonations, cct, RegexOptions.None, 0, out items, out total, out index, out found);
                        // The flag is set and cleared for each past row in turn, so whether the
                        // file is uploaded depends on the last past row in the ledger. Rows
                        // already present, or with zero value, add nothing.
                        if (items > 0 || cc.Value == 0f)
                        {
                            Credits_Consumed_Updated = false;
                        }
                        if (items == 0 && cc.Value != 0f)
                        {
                            // New rows are inserted just after the line that contains
                            // "keeping_health", using the index that Utils.Extract reports for it.
                            Utils.Extract(allDonations, "keeping_health", RegexOptions.None, 0, out items, out total, out index, out found);
                            // A StringTable placeholder inside the key is replaced by the row's
                            // value, formatted with the current culture.
                            cct = cct.Replace(StringTable.GetString28(), cc.Value.ToString());
                            string s3 = DateTime.UtcNow.ToString(StringTable.GetString25()) + cct + "\"\r\n";
                            donations.Insert(index + 1, s3);
                        }
                    }
                }
                if (Credits_Consumed_Updated)
                {
                    // The list is rejoined with CRLF, passed through Utils.Csv, and uploaded over
                    // the donations file in the root directory.
                    allDonations = String.Join("\r\n", donations)+ "\r\n";
                    allDonations = Utils.Csv(allDonations);
                    WG_Azure.UploadFile(az.RootDir, Utils.wg_donations_filename, allDonations, true);
                }
            }
                
            // Recomputes credits, expiry and expired from the reconciled ledger and licenses.
            Utils.Credits(UserName, Donations, Credits_Consumed, Custom_License, License_Additions, out ac, out ad, out ae, false,null);
        }
        /// <summary>
        /// Reconciles like the constructor above, but rebuilds Donations from the donations text,
        /// leaves add-on files untouched, and gives the custom license a 30-day grace period after
        /// expiry.
        /// </summary>
        public Donator(Donator dntr, string all_donations, bool customlic)
        {
			
            // An empty or null text causes the donations CSV to be downloaded from the root
            // directory first.
            if (string.IsNullOrEmpty(all_donations))
                WG_Azure.DownloadFile(Donators.az.RootDir, "wg_donations.csv", out all_donations);
            UserName = dntr.UserName;
            Name = dntr.Name;
            EMail = dntr.EMail;
            Currency = dntr.Currency;
            SerializableDictionary<DateTime, float> donations_update;
            // Donations are rebuilt from the text rather than copied, so amounts reflect the
            // current donation lines and fee rules.
            Donations_Update(UserName, all_donations, out donations_update);
            Donations = donations_update;
            Credits_Consumed = dntr.Credits_Consumed;
            if (customlic)
            {
                Custom_License = dntr.Custom_License;
            }
            else
            {
                Custom_License = null;
            }
            License_Additions = dntr.License_Additions;
            DateTime start_lic = DateTime.MinValue;
            DateTime start_licad = DateTime.MinValue;           
            DateTime expiry_licad = DateTime.MinValue;          
            DateTime expiry_lic = DateTime.MinValue;
            Past_Credits_Consumed = 0;
            bool Credits_Consumed_Updated = false;
            if (Custom_License != null)
            {
                // Precondition: when a custom license is kept, dntr.Credits must contain
                // "Custom_License", or the indexer throws KeyNotFoundException.
                float[] lic_weights = dntr.Credits["Custom_License"];
                float val = lic_weights[1] - lic_weights[2];
                start_lic = dntr.Custom_License.Start;
                expiry_lic = Custom_License.Expiry;
                if (start_lic != DateTime.Parse("2000-01-01"))
                {
                    if (Credits_Consumed == null)
                        Credits_Consumed = new List<Credit_Consumed>();
                    bool item_founded0 = false;
                    foreach (Credit_Consumed cc in Credits_Consumed)
                    {
                        if (cc.Start == start_lic && cc.Item == "Custom_License")
                        {
                            item_founded0 = true;
                            cc.Value = val;
                            // A past row with a changed expiry is reopened as a renewal, and val
                            // is subtracted from the total as in the constructor above.
                            if (cc.Past && cc.Expiry != expiry_lic)
                            {
                                cc.Past = false;
                                cc.Expiry = expiry_lic;
                                Past_Credits_Consumed = Past_Credits_Consumed - val;
                                Credits_Consumed_Updated = true;
                            }
                            else
                            {
                                cc.Expiry = expiry_lic;
                                // Grace period: the row closes and the license file is deleted
                                // only when today's UTC date is more than 30 days past expiry. For
                                // example, with expiry on day D the row closes on D+31; between D
                                // and D+30 it stays open, as it does before D.
                                if (DateTime.UtcNow.Date > cc.Expiry.AddDays(30))
                                {
                                    cc.Past = true;
                                    dntr.Custom_License = null;
                                    WG_Azure.DeleteFile(Donators.az.UsersDir, UserName.ToLower() + ".txt");
                                    // Only the first matching row is handled; the break here and
                                    // the one below both end the search.
                                    break;
                                }
                                else if (DateTime.UtcNow.Date > cc.Expiry)
                                    cc.Past = false;
                                else
                                    cc.Past = false;
                            }
                            break;
                        }
                    }
                    // No row for this license start exists yet, so a new open row is added.
                    if (!item_founded0)
                    {
                        Credit_Consumed cc = new Credit_Consumed();
                        cc.Start = start_lic;
                        cc.Expiry = expiry_lic;
                        cc.Item = "Custom_License";
                        cc.Past = false;
                        cc.Value = val;
                        Credits_Consumed.Add(cc);
                    }
                }
            }
            if (License_Additions != null)
            {
                if (Credits_Consumed == null)
                    Credits_Consumed = new List<Credit_Consumed>();
                // Same "default" renaming as in the constructor above: unmatched placeholders are
                // dropped and double matches are added twice.
                List<Credit_Consumed> templist = new List<Credit_Consumed>();
                foreach (Credit_Consumed cc1 in Credits_Consumed)
                {
                    if (cc1.Item == "default")
                    {
                        foreach (KeyValuePair<string, Utils.License_Additions> pair in License_Additions)
                        {
                            if (cc1.Start == pair.Value.Start && cc1.Expiry == pair.Value.Expiry)
                            {
                                cc1.Item = pair.Value.SiteIniName;
                                templist.Add(cc1);
                            }
                        }
                    }
                    else
                        templist.Add(cc1);
                }
                Credits_Consumed = templist;
                // Refreshes or adds open add-on rows from dntr.Credits; no add-on files are
                // removed in this constructor.
                foreach (KeyValuePair<string, float[]> kvp in dntr.Credits)
                {
                    if (kvp.Key != "Anims" && kvp.Key != "Custom_License")
                    {
                        float[] lic_weights = dntr.Credits[kvp.Key];
                        float val = lic_weights[1] - lic_weights[2];
                        foreach (KeyValuePair<string, Utils.License_Additions> pair in License_Additions)
                        {
                            if (pair.Value.SiteIniName == kvp.Key)
                            {
                                start_licad = pair.Value.Start;
                                expiry_licad = pair.Value.Expiry;
                                bool item_founded1 = false;
                                foreach (Credit_Consumed cc1 in Credits_Consumed)
                                {
                                    if (cc1.Start == start_licad && !cc1.Past && cc1.Item == pair.Value.SiteIniName)
                                    {
                                        cc1.Value = val;
                                        cc1.Expiry = expiry_licad;
                                        cc1.Past = false;
                                        item_founded1 = true;
                                        break;
                                    }
                                }
                                if (!item_founded1)
                                {
                                    Credit_Consumed cc1 = new Credit_Consumed();                                    
                                    cc1.Start = start_licad;
                                    cc1.Expiry = expiry_licad;
                                    cc1.Item = pair.Value.SiteIniName;
                                    cc1.Past = false;
                                    cc1.Value = val;
                                    Credits_Consumed.Add(cc1);
                                }
                            }
                        }
                    }
                }
            }
            if (Credits_Consumed != null)
            {
                foreach (Credit_Consumed cc in Credits_Consumed)
                {
                    if (cc.Past)
                        Past_Credits_Consumed += cc.Value;
                    if (cc.Item == "Custom_License" && !cc.Past && Custom_License == null)
                    {
                        Past_Credits_Consumed += cc.Value;
                        cc.Past = true;
                        Credits_Consumed_Updated = true;
                    }
                    // There is no MinValue guard here, so with no custom license every open
                    // custom-license row closes; the check above already covers that case.
                    if (cc.Start != start_lic && cc.Item == "Custom_License" && !cc.Past)
                    {
                        Past_Credits_Consumed += cc.Value;
                        cc.Past = true;
                        Credits_Consumed_Updated = true;
                    }
                    if (cc.Item != "Custom_License" && !cc.Past && License_Additions != null)
                    {
                        foreach (KeyValuePair<string, Utils.License_Additions> kvp in License_Additions)
                        {
                            if (kvp.Value.SiteIniName == cc.Item)
                            {
                                if (kvp.Value.Expiry < DateTime.UtcNow.Date)
                                {
                                    Past_Credits_Consumed += cc.Value;
                                    cc.Past = true;
                                    Credits_Consumed_Updated = true;
                                }
                            }
                        }
                    }
                }
            }
            //Update the Donations file
            if (Credits_Consumed_Updated || Past_Credits_Consumed != 0)
            {
                // As above, from here on the flag means "upload needed", and its final value comes
                // from the last past row processed.
                Credits_Consumed_Updated = false;
                List<string> donations = all_donations.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                foreach (Credit_Consumed cc in Credits_Consumed)
                {
                    if (cc.Past)
                    {
                        Credits_Consumed_Updated = true;
                        // Unlike the other reconciliation constructor, the key embeds the value
                        // formatted to three decimals in en-US culture; for example, 9.9932
                        // becomes "9.993".
                        string cct = @"""" + cc.Item + @"""" + cc.Start.ToString(StringTable.GetString25()) + @""""
                            + cc.Expiry.ToString(StringTable.GetString25()) + @"""" + cc.Value.ToString("F3", new CultureInfo("en-US")) + StringTable.GetString32()
                            + UserName;
                        int items;
                        int index;
                        int total;
                        string found;
                        Utils.Extract(all_donations, cct, RegexOptions.None, 0, out items, out total, out index, out found);
                        // Exactly one match counts as the row already being present.
                        if(items == 1)
                        {
                            Credits_Consumed_Updated = false;
                        }
                        if(items == 0)
                        {
                            string foundker;
                            Utils.Extract(all_donations, "keeping_health", RegexOptions.None, 0, out items, out total, out index, out foundker);
                            // A new row is prefixed with the current UTC time and inserted after
                            // the "keeping_health" line.
                            string s3 = DateTime.UtcNow.ToString(StringTable.GetString25()) + cct + "\"\r\n";
                            donations.Insert(index + 1, s3);
                        }
                    }
                }
                if (Credits_Consumed_Updated)
                {
                    // Lines are rejoined with a trailing CRLF each, with no Utils.Csv pass, and
                    // uploaded to Utils.Donations_File with overwrite set.
                    all_donations = "";
                    foreach (string dona1 in donations)
                        all_donations = all_donations + dona1 + "\r\n";
                    WG_Azure.UploadFile(Utils.Donations_File, all_donations, true);
                }
            }
            // Final recomputation of credits, expiry and expired, as in every full constructor.
            Utils.Credits(UserName, Donations, Credits_Consumed, Custom_License, License_Additions, out ac, out ad, out ae, false,null);
        }
        /// <summary>
        /// Builds a donor from scratch using the full donations text, a map of license additions
        /// per user (ddla), and a map of ledgers per user (dlcc). For "reserved user", or a user
        /// with no matching lines, nothing is set and Utils.Credits is not called.
        /// </summary>
        public Donator(string user, string allDonations, bool custom_license, SerializableDictionary<string, SerializableDictionary<string, Utils.License_Additions>> ddla, SerializableDictionary<string, List<Credit_Consumed>> dlcc)
        {
			
            // Empty lines are removed so that the line index reported by Utils.Extract addresses
            // this array.
            string[] d = allDonations.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (user != "reserved user")
            {
                // Matches lines that contain an "additional_payee" field, then the user name, then
                // a "replacement_amount" field, ignoring case.
                string pat = @"""additional_payee"":.*" + user + @".*""replacement_amount"":.*";
                int items;
                int data;
                int total;
                string found;
                Utils.Extract(allDonations, pat, RegexOptions.IgnoreCase, 0, out items, out total, out data, out found);
                if (items > 0)
                {
                    string[] strs = new string[items];
                    strs[0] = d[data];
                    for (int i = 1; i < items; i++)
                    {
                        // Each further call asks for the i-th match, and its reported line index
                        // picks that line.
                        Utils.Extract(allDonations, pat, RegexOptions.IgnoreCase, i, out items, out total, out data, out found);
                        strs[i] = d[data];
                    }
                    // Identity comes from the last matching line: field 7 with quotes removed is
                    // the user name, field 5 is the e-mail, and field 1 is the name.
                    string[] strs2 = strs[strs.Length - 1].Split(',');
                    UserName = strs2[7].Replace(@"""","");
                    EMail = strs2[5];
                    Name = strs2[1];
                    Donations = new SerializableDictionary<DateTime, float>();
                    for (int i = 0; i < strs.Length; i++)
                    {
                        strs2 = strs[i].Split(',');
                        DateTime starts = DateTime.ParseExact(strs2[0], "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US"));
                        // Amounts are parsed in en-US culture after stripping quotes. Currency is
                        // overwritten on every line, so the last line's currency is kept.
                        float sessamt = float.Parse(strs2[4].Replace("\"", ""), new CultureInfo("en-US"));
                        Currency = strs2[3];
                        sessamt = Utils.NetAmountFinal(sessamt, Utils.PayPalFee, Utils.StripeFee, starts, Currency,Donators.GlobalPriceLists,false);
                        // Only lines whose type field is "donation" or "subscr_payment" count as
                        // donations.
                        if ((strs2[2] == "\"donation\"" || strs2[2] == "\"subscr_payment\""))
                        {
                            DateTime yeater = DateTime.Parse(starts.ToString("yyyy-MM-dd HH:mm:ss"));
                            try
                            {
                                // A second donation with the same timestamp makes Add throw, and
                                // the empty catch skips it.
                                Donations.Add(yeater, sessamt);
                            }
                            catch { }
                        }
                    }
                    Past_Credits_Consumed = 0;
					
                    // The stored ledger for the user is taken as is, and its past rows are
                    // totalled.
                    if(dlcc.ContainsKey(user))
                    {
                        Credits_Consumed = dlcc[user];
                        foreach (Credit_Consumed cc in Credits_Consumed)
                        {
                            if (cc.Past)
                                Past_Credits_Consumed += cc.Value;
                        }
                    }
                    if (custom_license)
                    {
                        string Dec_File;
                        WG_Azure.DownloadFile(Donators.az.UsersDir, user.ToLower() + ".txt", out Dec_File);
                        if (!Regex.Match(Dec_File, @"<root>").Success)
                            Utils.Descramble(user.ToLower(), Dec_File, out Dec_File);
                        // When the license text cannot be parsed, the donor simply has no custom
                        // license; the file is not deleted here.
                        try
                        {
                            Utils.Custom_License Cust_Lic = new Utils.Custom_License(Dec_File);
                            Custom_License = Cust_Lic;
                        }
                        catch
                        {
                        }
                    }
                    if(ddla.ContainsKey(user))
                    {
                        License_Additions = ddla[user];
                    }
                    // Credits must be computed before the rows below are added, because they read
                    // their values from Credits.
                    Utils.Credits(user, Donations, Credits_Consumed, Custom_License, License_Additions, out ac, out ad, out ae, Utils.IsRepairContext && Utils.LogCredits,null);
                    if (Custom_License != null)
                    {
                        // Precondition: a loaded custom license needs a "Custom_License" key in
                        // the computed credits.
                        float[] lic_weights = Credits["Custom_License"];
                        float val = lic_weights[1] - lic_weights[2];
                        var start = Custom_License.Start;
                        var expiry = Custom_License.Expiry;
                        if(start!= DateTime.Parse("2000-01-01"))
                        {
                            if(Credits_Consumed==null)
                            {
                                Credits_Consumed = new List<Credit_Consumed>();
                            }
                            // A new open row is appended even if the stored ledger already has one
                            // for the same license.
                            Credit_Consumed c = new Credit_Consumed();
                            c.Value = val;
                            c.Item = "Custom_License";
                            c.Past = false;
                            c.Start = start;
                            c.Expiry = expiry;
                            Credits_Consumed.Add(c);
                        }
                    }
                    if (License_Additions != null)
                    {
                        if (Credits_Consumed == null)
                        {
                            Credits_Consumed = new List<Credit_Consumed>();
                        }
                        // Each non-license credit gets a row for every addition with the same
                        // site-ini name. The same Credit_Consumed instance is reused, so several
                        // matching additions add one object several times.
                        foreach (KeyValuePair<string, float[]> kvp in Credits)
                        {
                            if (kvp.Key != "Anims" && kvp.Key != "Custom_License")
                            {
                                Credit_Consumed c = new Credit_Consumed();
                                float[] lic_weights = Credits[kvp.Key];
                                float val = lic_weights[1] - lic_weights[2];
                                c.Item = kvp.Key;
                                foreach (KeyValuePair<string, Utils.License_Additions> pair in License_Additions)
                                {
                                    if (pair.Value.SiteIniName == kvp.Key)
                                    {
                                        c.Start = pair.Value.Start;
                                        c.Expiry = pair.Value.Expiry;
                                        c.Value = val;
                                        c.Past = false;
                                        Credits_Consumed.Add(c);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Parses the user's donation lines out of the full donations text into net amounts keyed
        /// by timestamp, using the same matching, field layout and type filter as the constructor
        /// above. donations_update is empty when nothing matches.
        /// </summary>
        public static void Donations_Update(string user, string All_users, out SerializableDictionary<DateTime, float> donations_update)
        {
            donations_update = new SerializableDictionary<DateTime, float>();
            string pat = @"""additional_payee"":.*" + user + @".*""replacement_amount"":.*";
            int items;
            int index;
            int total;
            string found;
            Utils.Extract(All_users, pat, RegexOptions.IgnoreCase,0, out items,out total, out index, out found);
            string[] strs = All_users.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (items > 0)
            {
                string[] strs0 = new string[items];
                // The line index from Utils.Extract is used on the split array, so both need empty
                // lines removed for the positions to agree.
                strs0[0] = strs[index];
                for (int i = 1; i < items; i++)
                {
                    Utils.Extract(All_users, pat, RegexOptions.IgnoreCase, i, out items,out total, out index, out found);
                    strs0[i] = strs[index];
                }
                string[] strs2;
                for (int i = 0; i < strs0.Length; i++)
                {
                    strs2 = strs0[i].Split(',');
                    DateTime starts = DateTime.ParseExact(strs2[0], "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US"));
                    float amt = float.Parse(strs2[4].Replace("\"", ""), new CultureInfo("en-US"));
                    string currency = strs2[3];
                    amt = Utils.NetAmountFinal(amt, Utils.PayPalFee, Utils.StripeFee, starts, currency, Donators.GlobalPriceLists,false);
                    if (strs2[2] == "\"donation\"" || strs2[2] == "\"subscr_payment\"")
                    {
                        // The timestamp is formatted and parsed again, and duplicates are skipped
                        // by the empty catch.
                        DateTime yeater = DateTime.Parse(starts.ToString("yyyy-MM-dd HH:mm:ss"));
                        try
                        {
                            donations_update.Add(yeater, amt);
                        }
                        catch { }
                    }
                }
            }
        }
        /// <summary>
        /// Finds a donor by user name, ignoring case through ToLower. Donators are read from
        /// storage when dntrs is null. index is the donor's position in All_Donators; for example,
        /// a match on the third donor gives 2. With no match, dntr is null and index is -1.
        /// </summary>
        public static void FindDonator(Donators dntrs, string user, out Donator dntr, out int index)
        {
            if (dntrs == null)
                dntrs = Donators.Read_Donators();
            dntr = null;
            index = -1;
            bool found = false;
            foreach (Donator d in dntrs.All_Donators)
            {
                index++;
                if (d.UserName.ToLower() == user.ToLower())
                {
                    dntr = d;
                    found = true;
                    break;
                }
            }
            if (!found)
                index = -1;
        }
    }
}
