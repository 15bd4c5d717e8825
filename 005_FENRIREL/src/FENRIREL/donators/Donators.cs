/*
 * Keeps a list of donators together with dated price lists and moves them between memory, local
 * files and Azure file shares. Price lists come from a comma-separated text file downloaded
 * through the shared static WG_Azure client, and each row becomes one date mapped to named float
 * values. A static copy of the price lists is loaded by Initialize, while each constructed
 * instance downloads its own copy. The whole collection is saved to and read from a fixed path
 * under the client's root directory, single donators or collections can also go to a given share
 * file or local path, and Utils turns each object into text and back.
 */
using Azure.Storage.Files.Shares;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using FENRIREL.azure;


namespace FENRIREL.donators
{
    /// <summary>
    /// Instance members hold the data that gets serialized, while the static az client and TestMode
    /// are shared by every instance and by all static save and load methods, so the last
    /// constructor or Initialize call decides which share they use.
    /// </summary>
    [Serializable]
    public class Donators
    {
        public List<Donator> All_Donators { get => _All_Donators; set => _All_Donators = value; }
        private List<Donator> _All_Donators;

        public DateTime Date_Update { get => _Date_Update; set => _Date_Update = value; }
        private DateTime _Date_Update;

        /// <summary>
        /// The outer key is the date read from the first cell of a price-list row, and the inner
        /// map goes from a trimmed item name to its price.
        /// </summary>
        public SerializableDictionary.SerializableDictionary<DateTime, SerializableDictionary.SerializableDictionary<string, float>> priceLists { get => _priceLists; set => _priceLists = value; }
        private SerializableDictionary.SerializableDictionary<DateTime, SerializableDictionary.SerializableDictionary<string, float>> _priceLists;

        public static WG_Azure az { get => _az; set => _az = value; }
        private static WG_Azure _az;

        public static bool TestMode { get => _testmode; set => _testmode = value; }
        private static bool _testmode;

        /// <summary>
        /// Process-wide price lists, null until Initialize or SetGlobalPriceLists assigns them;
        /// Save_Donators falls back to them when an instance has none.
        /// </summary>
        private static SerializableDictionary.SerializableDictionary<DateTime, SerializableDictionary.SerializableDictionary<string, float>> _globalPriceLists;
        public static SerializableDictionary.SerializableDictionary<DateTime, SerializableDictionary.SerializableDictionary<string, float>> GlobalPriceLists
        {
            get => _globalPriceLists;
            private set => _globalPriceLists = value;
        }

        // Nacte cenik na startu do _globalPriceLists
        public static void Initialize(WG_Azure azure)
        {
            az = azure;

            // Loads only when nothing is set yet, so a later Initialize call swaps the client but
            // keeps the price lists already in place, including ones given to SetGlobalPriceLists.
            if (GlobalPriceLists == null)
                GlobalPriceLists = PriceListLoader.Load(az);
        }

        /// <summary>
        /// Replaces the global price lists unconditionally, which also keeps a later Initialize
        /// from downloading them.
        /// </summary>
        public static void SetGlobalPriceLists(SerializableDictionary.SerializableDictionary<DateTime, SerializableDictionary.SerializableDictionary<string, float>> priceLists)
        {
            GlobalPriceLists = priceLists;
        }

        public static class PriceListLoader
        {
            /// <summary>
            /// Turns each data row of PriceLists.txt from the control directory into one entry. For
            /// a row like X,A=1.5,B=2 the date parsed from X maps to {A: 1.5, B: 2}. Dates and
            /// numbers are parsed with the current thread culture.
            /// </summary>
            public static SerializableDictionary.SerializableDictionary<DateTime, SerializableDictionary.SerializableDictionary<string, float>> Load(WG_Azure az)
            {
                var result = new SerializableDictionary.SerializableDictionary<DateTime, SerializableDictionary.SerializableDictionary<string, float>>();

                // Stáhnout soubor PriceLists.txt
                WG_Azure.DownloadFile(az.ControlDir, "FENRIREL.data/PriceLists.txt", out string fileContent);

                // Rozdělit obsah souboru na jednotlivé řádky
                var lines = fileContent.Split('\n');

                // Iterovat přes jednotlivé řádky
                foreach (var line in lines)
                {
                    // Přeskočit řádky s hlavičkou a prázdné řádky
                    if (line.StartsWith("date_to") || line.StartsWith("Date_update") || string.IsNullOrEmpty(line))
                        continue;

                    var rowData = new SerializableDictionary.SerializableDictionary<string, float>();

                    // Rozdělit řádek na buňky podle čárky
                    var cells = line.Split(',');

                    // Získat datum z první buňky a převést na DateTime
                    var priceList_date = DateTime.Parse(cells[0].Replace("----", " "));

                    // Iterovat přes hodnoty v buňkách a ukládat je do slovníku
                    for (int i = 1; i < cells.Length; i++)
                    {
                        // Names are trimmed but values are not. A cell without '=' leaves one
                        // element, so the index 1 access throws, and a repeated name in a row or a
                        // repeated date across rows makes Add throw ArgumentException.
                        var keyValue = cells[i].Split('=');
                        rowData.Add(keyValue[0].Trim(), float.Parse(keyValue[1]));
                    }

                    // Přidat řádek do slovníku
                    result.Add(priceList_date, rowData);
                }

                return result;
            }
        }

        public Donators()
        {
            new Donators(TestMode);
        }

        public Donators(bool testmode)
        {
            // Sets the shared TestMode and replaces the shared az client, so later static saves
            // and loads use the share chosen here; this instance then downloads its own copy of
            // the price lists.
            TestMode = testmode;

            CultureInfo customCulture = new CultureInfo("cs-CZ");

            az = new WG_Azure(testmode);
            All_Donators = new List<Donator>();

            priceLists = PriceListLoader.Load(az);
        }

        // Ulozi vse vcetne priceLists
        public static void Save_Donators(Donators ds)
        {
            // The global dictionary object itself is assigned to ds, so it stays there after the
            // save and the uploaded copy carries the price lists.
            if (ds.priceLists == null)
                ds.priceLists = GlobalPriceLists;
            var result = (Utils.ObjectToString(ds, typeof(Donators)));

            // Uploads to the fixed path that Read_Donators and Load_Donators read; Date_Update is
            // not changed here, unlike in Save_donators.
            WG_Azure.UploadFile(az.RootDir, @"FENRIREL.config\FENRIREL.donators\donators.xml", result, true);
        }

        public static void Save_donator(Donator d, string file, System.Type type)
        {
            // The given type, not the runtime type of d, is what Utils.ObjectToString receives.
            var result = (Utils.ObjectToString(d, type));
            File.WriteAllText(file, result);


        }

        public static void Save_donator(Donator d, ShareFileClient cf, System.Type type)
        {
            var result = (Utils.ObjectToString(d, type));

            WG_Azure.UploadFile(cf, result, true);
        }

        public static void Save_donators(Donators ds, ShareFileClient cf, System.Type type)
        {
            // Stamped before serializing so the stored copy carries the UTC time of this save.
            ds.Date_Update = DateTime.UtcNow;

            var result = (Utils.ObjectToString(ds, type));

            WG_Azure.UploadFile(cf, result, true);
        }

        public static Donators Read_Donators()
        {
            // Unlike Load_Donators, this ignores the flag and time from the download and always
            // deserializes the text.
            var file = WG_Azure.DownloadFile(az.RootDir, @"FENRIREL.config\FENRIREL.donators\donators.xml", out string data);
            return (Donators)Utils.StringToObject(data, typeof(Donators));
        }

        public static void Load_Donators(out Donators donators, out DateTime lastmodified)
        {
            var file = WG_Azure.DownloadFile(az.RootDir, @"FENRIREL.config\FENRIREL.donators\donators.xml", out string data, out lastmodified, out bool cd);
            // lastmodified is always set by the download call, but donators stays null when the
            // returned flag is false, so callers must check for null.
            if (cd)
                donators = (Donators)Utils.StringToObject(data, typeof(Donators));
            else
                donators = null;
        }


        public static void Load_Donator(string file, System.Type type, out Donator dntr, out DateTime lastmodified)
        {

            string fileResult = File.ReadAllText(file);
            dntr = (Donator)Utils.StringToObject(fileResult, type);
            // Comes from the local file system in local time, unlike the UTC stamp written by
            // Save_donators.
            lastmodified = File.GetLastWriteTime(file);
        }

        public static void Load_Donator(ShareFileClient cf, System.Type type, out Donator dntr, out DateTime lastmodified)
        {
            var file = WG_Azure.DownloadFile(cf, out string fileResult, out lastmodified, out bool cd);
            dntr = (Donator)Utils.StringToObject(fileResult, type);
        }

        public static void Load_Donators(ShareFileClient cf, System.Type type, out Donators dntrs, out DateTime lastmodified)
        {
            var file = WG_Azure.DownloadFile(cf, out string fileResult, out lastmodified, out bool cd);
            // Works like the Donator overload but casts to the collection type, so a type that
            // yields anything other than Donators makes the cast throw InvalidCastException.
            dntrs = (Donators)Utils.StringToObject(fileResult, type);
        }
    }

}
