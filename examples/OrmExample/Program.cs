/*
 * Runs one command-line session against an ORM site. After checking the arguments and initialising
 * global settings with the site URL, an async run logs in, searches for a quote, prints the
 * quote's existing items and imports new items read from a JSON file. A single CookieContainer
 * carries the session from login through every later call. The job and request ids returned by the
 * search feed both the item listing and the import. Exit code is 0 on success, 1 when the run
 * fails and 2 on a wrong argument count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using CoreLibrary;
using CoreLibrary.Config;
using CoreLibrary.Log;
using CoreLibrary.Orm;
using CoreLibrary.ShiftOrm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OrmExample
{
    /// <summary>
    /// Logs in to ORM, finds a quote, lists its items, adds the new ones from a JSON file and unlocks the quote.
    /// Usage: OrmExample.exe ORM_SITE_URL USER PASSWORD QUOTE_NUMBER REGISTRATION CLAIM_NUMBER ITEMS.json
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly seven arguments are needed, because Main reads args[0] and Run reads args[1]
            // through args[6].
            if (args.Length != 7)
            {
                Console.WriteLine("Usage: OrmExample.exe ORM_SITE_URL USER PASSWORD QUOTE_NUMBER REGISTRATION CLAIM_NUMBER ITEMS.json");
                return 2;
            }

            GlobalInst.Init(new ImporterConfig(), new CoreLibraryUi.CommonSystem(), "OrmExample", "OrmExample", 1);
            GlobalInst.Config.WriteSetting("OrmSiteUrl", args[0]);
            try
            {
                // Wait blocks on the async Run, and its failures arrive wrapped in an
                // AggregateException, so only the inner exception's message is printed.
                Run(args).Wait();
                return 0;
            }
            catch (AggregateException e)
            {
                Console.WriteLine("Error: " + e.InnerException.Message);
                return 1;
            }
        }

        private static async Task Run(string[] args)
        {
            var ui = new ConsoleReverseUi();
            var cookies = new CookieContainer();
            var worklist = await OrmAuth.HandleAuth(args[1], args[2], cookies);
            Console.WriteLine("Logged in");

            var quote = await OrmSearch.Search(worklist, args[3], args[4], args[5], cookies);
            Console.WriteLine("Quote found: job " + quote.JobId + ", request " + quote.ReqId);

            // A DataException while listing the existing items is only printed, and the import
            // still runs.
            try
            {
                var page = await OrmFuncs.GetOrmItemsPage(quote.JobId, quote.ReqId, cookies);
                foreach (var item in new GenOrmExport(ui).ExportItems(page))
                    Console.WriteLine("  " + item);
            }
            catch (DataException e)
            {
                Console.WriteLine(e.Message);
            }

            await new GenOrmImport(ui).Import(ReadItems(args[6]), cookies, quote.JobId, quote.ReqId);
        }

        /// <summary> Items as [{"Kind": "Repair|Paint|Part|Misc", "Type": "Repair", "UnitName": "...", ...}] </summary>
        private static List<GenericItem> ReadItems(string path)
        {
            var items = new List<GenericItem>();
            foreach (JObject json in JArray.Parse(File.ReadAllText(path)))
            {
                var kind = (string)json["Kind"];
                // Kind is removed before PopulateObject so that only the item's own fields are
                // filled. For example, {"Kind":"Paint","Type":"Repair"} becomes a PaintItem with
                // Type "Repair", and a missing or unknown Kind gives a MiscItem.
                json.Remove("Kind");
                GenericItem item = kind == "Repair" ? new RepairItem() : kind == "Paint" ? new PaintItem()
                    : kind == "Part" ? (GenericItem)new PartItem() : new MiscItem();
                JsonConvert.PopulateObject(json.ToString(), item);
                items.Add(item);
            }
            return items;
        }

        private class ConsoleReverseUi : IReverseUi
        {
            public void LogMsg(string msg, LogLevel level) { Console.WriteLine(level + ": " + msg); }
            public void RemoteLogMsg(string msg, LogLevel level) { GlobalInst.RemoteLog.LogMsg(msg, true, level); }
            /// <summary>
            /// The page is appended to the message, so "x" with page "p" is logged as "x; Page: p".
            /// </summary>
            public void RemoteLogMsg(string msg, string page, LogLevel level) { RemoteLogMsg(msg + "; Page: " + page, level); }
            public void UpdateProgress(int percent) { Console.WriteLine("Progress: " + percent + "%"); }
            public void FlushLogs() { Console.Out.Flush(); }
        }
    }
}
