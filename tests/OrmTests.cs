/*
 * Runs the quote-server client code against a StubServer started from orm_server.py with the
 * Quotes data and one user's credentials. The constructor writes a new copy of the data file for
 * each fact, and the stub's resulting state is read from that path with ".state.json" appended.
 * Dispose stops the server afterwards. LogIn signs in into the shared cookie container, which
 * later calls in the same fact pass along, and ListUi records log messages so facts can assert on
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using CoreLibrary;
using CoreLibrary.Log;
using CoreLibrary.Orm;
using CoreLibrary.ShiftOrm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorneRen.Tests
{
    public class OrmTests : IDisposable
    {
        /// <summary>
        /// Written with single quotes, which JObject.Parse accepts; the constructor rewrites it as
        /// standard JSON. Quote 1001 has 13 items, one of them deleted; 1002 has none; 1003 is
        /// locked.
        /// </summary>
        private const string Quotes = @"{'quotes': [
 {'job': '1001', 'req': '2001', 'quote': 'Q1001', 'rego': 'ABC123', 'claim': 'CL-1', 'onWorklist': true, 'seq': 7, 'items': [
   {'type': 'RequestRepair', 'name': 'Door', 'hours': 1, 'total': 80, 'comments': 'rr'},
   {'type': 'Repair', 'name': 'Front bumper', 'hours': 1.5, 'total': 120, 'comments': 'scratch'},
   {'type': 'Repair', 'name': 'Guard', 'hours': 2, 'total': 160, 'auth': 'Authorised', 'authHours': 1, 'authTotal': 80, 'comments': 'agreed'},
   {'type': 'Mechanical', 'name': 'Radiator', 'status': 'Added', 'hours': 3, 'total': 240},
   {'type': 'Paint', 'name': 'Bonnet', 'units': 2, 'auth': 'Adjusted', 'authUnits': 1.5, 'comments': 'pc'},
   {'type': 'PaintBlend', 'name': 'Roof', 'units': 1},
   {'type': 'PaintPearl', 'name': 'Boot', 'status': 'Added', 'units': 4},
   {'type': 'PaintOther', 'name': 'Clear coat', 'units': 1, 'total': 45},
   {'type': 'Parts', 'name': 'Headlamp', 'qty': 2, 'price': 350, 'comments': 'oem'},
   {'type': 'Parts', 'name': 'Badge', 'qty': 1, 'price': 20, 'auth': 'Authorised', 'authQty': 1, 'authPrice': 18, 'comments': 'ok'},
   {'type': 'Misc', 'name': 'Old item', 'status': 'Deleted', 'price': 5},
   {'type': 'Misc', 'name': 'Sundries', 'price': 12.5, 'comments': 'x'},
   {'type': 'Towing', 'name': 'Tow', 'status': 'Added', 'price': 95}]},
 {'job': '1002', 'req': '2002', 'quote': 'Q1002', 'rego': 'XYZ789', 'claim': 'CL-2', 'onWorklist': false, 'seq': 1, 'items': []},
 {'job': '1003', 'req': '2003', 'quote': 'Q1003', 'rego': 'LCK1', 'claim': 'CL-3', 'onWorklist': true, 'locked': true, 'seq': 1, 'items': []}]}";

        private readonly StubServer _server;
        private readonly string _dataFile;
        private readonly CookieContainer _cookies = new CookieContainer();
        private readonly ListUi _ui = new ListUi();

        public OrmTests()
        {
            TestEnv.InitImporter();
            _dataFile = Path.Combine(TestEnv.NewTempDir(), "quotes.json");
            File.WriteAllText(_dataFile, JObject.Parse(Quotes).ToString());
            _server = new StubServer("orm_server.py", "--data " + _dataFile + " --user repairer --password secret");
            GlobalInst.Config.WriteSetting("OrmSiteUrl", _server.Url);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Collects every message in Lines; both remote overloads add the same "remote: " prefix.
        /// </summary>
        private class ListUi : IReverseUi
        {
            public readonly List<string> Lines = new List<string>();
            public void LogMsg(string msg, LogLevel level) { Lines.Add(msg); }
            public void RemoteLogMsg(string msg, LogLevel level) { Lines.Add("remote: " + msg); }
            public void RemoteLogMsg(string msg, string page, LogLevel level) { Lines.Add("remote: " + msg); }
            public void UpdateProgress(int percent) { }
            public void FlushLogs() { }
        }

        private JObject Quote(string job)
        {
            // Reads the stub's state file rather than the input file, so changes made by imports
            // and unlocks are visible. First throws if no quote has that job number.
            return (JObject)JObject.Parse(File.ReadAllText(_dataFile + ".state.json"))["quotes"].First(q => (string)q["job"] == job);
        }

        private string LogIn()
        {
            // Blocks on the sign-in and returns the worklist page HTML that the search facts
            // parse.
            return OrmAuth.HandleAuth("repairer", "secret", _cookies).Result;
        }

        [Fact]
        public void LogInWithRightWrongAndEmptyCredentials()
        {
            Assert.Contains("worklist1", LogIn());
            // With the session already in _cookies, empty credentials still return the worklist.
            Assert.Contains("worklist1", OrmAuth.HandleAuth("", "", _cookies).Result);

            var wrong = Assert.Throws<AggregateException>(() => OrmAuth.HandleAuth("repairer", "nope", new CookieContainer()).Result);
            Assert.Equal("Invalid ORM user name or password", wrong.InnerException.Message);
            // An empty password with a fresh container is refused with an
            // InvalidCredentialException, while a wrong password gets the server's refusal text.
            var empty = Assert.Throws<AggregateException>(() => OrmAuth.HandleAuth("repairer", "", new CookieContainer()).Result);
            Assert.IsType<InvalidCredentialException>(empty.InnerException);
            Assert.Equal("ORM username and password are not set!", empty.InnerException.Message);

            Assert.True(OrmAuth.CheckAuth("repairer", "secret").Result);
            Assert.False(OrmAuth.CheckAuth("repairer", "nope").Result);
        }

        [Fact]
        public void SearchFindsQuotesOnTheWorklistAndThroughTheServer()
        {
            var worklist = LogIn();
            // Quote numbers match regardless of case: "q1001" finds Q1001 and returns both its job
            // id and its request id.
            var byQuote = OrmSearch.Search(worklist, "q1001", "", "", _cookies).Result;
            Assert.Equal(new[] { "1001", "2001" }, new[] { byQuote.JobId, byQuote.ReqId });
            Assert.Equal("1002", OrmSearch.Search(worklist, "", "XYZ789", "", _cookies).Result.JobId);
            Assert.Equal("1002", OrmSearch.SearchIBody(worklist, "", "", "CL-2", _cookies).Result.JobId);
            // An unknown quote number paired with a known registration still finds the quote, here
            // the locked 1003.
            Assert.Equal("1003", OrmSearch.SearchIBody(worklist, "NOPE", "LCK1", "", _cookies).Result.JobId);

            var missing = Assert.Throws<AggregateException>(() => OrmSearch.Search(worklist, "Q9", "", "", _cookies).Result);
            Assert.Equal("Quote wasn't found for: Q9", missing.InnerException.Message);
            // On a real worklist, ParseWorkPage throws DataException for "000". On a page with no
            // list it only reports failure through Success.
            Assert.Throws<DataException>(() => OrmSearch.ParseWorkPage(worklist, "000"));
            Assert.False(OrmSearch.ParseWorkPage("<html></html>", "Q1001").Success);
        }

        [Fact]
        public void ExportReadsEveryItemTypeAndSkipsDeletedRows()
        {
            LogIn();
            // Parses the items page of job 1001, request 2001; GetOrmItemsPage is called with the
            // session from LogIn.
            var items = new GenOrmExport(_ui).ExportItems(OrmFuncs.GetOrmItemsPage("1001", "2001", _cookies).Result);

            Assert.Equal(new[] { "RequestRepair Door", "Repair Front bumper", "Repair Guard", "Mechanical Radiator", "Paint Bonnet", "PaintBlend Roof",
                "PaintPearl Boot", "PaintOther Clear coat", "Parts Headlamp", "Parts Badge", "Misc Sundries", "Towing Tow" },
                items.Select(i => i.Type + " " + i.UnitName));
            // The deleted "Old item" row is dropped with a log line, leaving 12 of the 13 items in
            // page order.
            Assert.Contains("Skipping deleted: Old item", _ui.Lines);
            var guard = (RepairItem)items[2];
            Assert.Equal(new[] { 2.0, 160, 1, 80 }, new[] { guard.Hours, guard.Total, guard.AuthHours, guard.AuthTotal });
            Assert.Equal("agreed", guard.Comments);
            Assert.Equal(new[] { 3.0, 240 }, new[] { ((RepairItem)items[3]).Hours, ((RepairItem)items[3]).Total });
            // An item without authorised values keeps -1 as AuthHours, the same default the item
            // rules fact shows.
            Assert.Equal(-1, ((RepairItem)items[1]).AuthHours);
            Assert.Equal(new[] { 2, 1.5 }, new[] { ((PaintItem)items[4]).Units, ((PaintItem)items[4]).AuthUnits });
            Assert.Equal(4, ((PaintItem)items[6]).Units);
            Assert.Equal(45, ((PaintItem)items[7]).Total);
            var headlamp = (PartItem)items[8];
            Assert.Equal(new object[] { 2.0, 350.0, "oem" }, new object[] { headlamp.Qty, headlamp.Price, headlamp.Comments });
            Assert.Equal(new[] { 1, 18.0 }, new[] { ((PartItem)items[9]).AuthQty, ((PartItem)items[9]).AuthPrice });
            Assert.Equal(12.5, ((MiscItem)items[10]).Price);
            Assert.Equal(95, ((MiscItem)items[11]).Price);

            // An items page with no rows raises DataException, and a page that is not an items
            // page raises FormatException.
            Assert.Throws<DataException>(() => new GenOrmExport(_ui).ExportItems(OrmFuncs.GetOrmItemsPage("1002", "2002", _cookies).Result));
            Assert.Throws<FormatException>(() => new GenOrmExport(_ui).ExportItems("<html></html>"));
        }

        [Fact]
        public void ItemRulesCompareValidateAndDuplicateAuth()
        {
            // A repair with a name, hours 1.5 and rate 80 is valid. A repair or part without a
            // name, and an empty misc item, are invalid, while a default paint item is valid.
            var repair = new RepairItem { UnitName = "Door", Hours = 1.5, Rate = 80 };
            Assert.Equal("", repair.Comments);
            Assert.Equal(-1, repair.AuthHours);
            Assert.True(repair.IsValid());
            Assert.False(new RepairItem { Hours = 1 }.IsValid());
            Assert.False(new PartItem { Price = 5 }.IsValid());
            Assert.False(new MiscItem().IsValid());
            Assert.True(new PaintItem().IsValid());
            // The compare string joins type, name, comments and hours with "; ", with "None" for
            // the unset type. The call through GenericItem gives the same text, so the override is
            // the one used.
            Assert.Equal("None; Door; ; 1.5", repair.ToCompareString());
            Assert.Equal("None; Door; ; 1.5", ((GenericItem)repair).ToCompareString());
            Assert.Equal("Grille; ; 2", new PartItem { UnitName = "Grille", Qty = 2 }.ToCompareString());

            // DuplicateAuth fills the auth fields from the item's own figures: AuthHours becomes
            // 1.5, and AuthTotal is 0 because Total was never set.
            ItemTools.DuplicateAuth(repair);
            Assert.Equal(1.5, repair.AuthHours);
            Assert.Equal(0, repair.AuthTotal);
            // ItemToString lists fields as "Name: value; " and leaves UnitName out.
            var text = ItemTools.ItemToString(repair);
            Assert.Contains("Hours: 1.5; ", text);
            Assert.DoesNotContain("UnitName", text);
        }

        [Fact]
        public void ImportAddsNewItemsSkipsExistingOnesAndUnlocks()
        {
            LogIn();
            // The first and fourth items repeat existing rows of quote 1001 and are skipped. The
            // last Front bumper differs in hours, so it is added along with Wax and Grille.
            var items = new List<GenericItem>
            {
                new RepairItem { Type = ItemDataType.Repair, UnitName = "Front bumper", Comments = "scratch", Hours = 1.5, Rate = 80 },
                new PaintItem { Type = ItemDataType.PaintOther, UnitName = "Wax", Units = 2, Rate = 10 },
                new PartItem { Type = ItemDataType.Parts, UnitName = "Grille", Qty = 1, Price = 210.5, SourceCode = "NEW" },
                new MiscItem { Type = ItemDataType.Misc, UnitName = "Sundries", Comments = "x", Price = 12.5 },
                new RepairItem { Type = ItemDataType.Repair, UnitName = "Front bumper", Comments = "scratch", Hours = 3, Rate = 80 }
            };
            new GenOrmImport(_ui).Import(items, _cookies, "1001", "2001").Wait();

            var quote = Quote("1001");
            // seq starts at 7 and rises by one per added item, so 7 + 3 = 10; the quote is
            // unlocked once.
            Assert.Equal(10, (int)quote["seq"]);
            Assert.Equal(1, (int)quote["unlocks"]);
            // Skip(13) passes over the rows the quote held before, leaving only the added ones, in
            // order.
            var added = quote["items"].Skip(13).ToList();
            Assert.Equal(new[] { "PaintOther Wax", "Parts Grille", "Repair Front bumper" }, added.Select(i => i["type"] + " " + i["name"]));
            // Wax's total is units times rate: 2 × 10 = 20.
            Assert.Equal(20, (double)added[0]["total"]);
            Assert.Equal("NEW", (string)added[1]["source"]);
            Assert.Contains("Skipping existing item in ORM: Front bumper", _ui.Lines);
        }

        [Fact]
        public void ImportStopsWithTheMessageOfEachErrorPage()
        {
            LogIn();
            // Each call imports one item into the given job and request "200" plus the job's last
            // digit. It returns the message of the exception that Wait wraps.
            Func<string, GenericItem, string> error = (job, item) => Assert.ThrowsAny<Exception>(
                () => new GenOrmImport(_ui).Import(new List<GenericItem> { item }, _cookies, job, "200" + job.Last()).Wait()).InnerException.Message;

            // A fractional part quantity, an empty orientation, an empty item name and a locked
            // quote each stop the import with their own message.
            Assert.Equal("Quantity for part must be a whole number", error("1002", new PartItem { Type = ItemDataType.Parts, UnitName = "Clip", Qty = 1.5, Price = 2 }));
            Assert.Equal("Please set initial parameters for quote in ORM. Orientation is not set.", error("1002", new MiscItem { UnitName = "Fee", Price = 2, Orientation = "" }));
            Assert.Equal("ORM error: Item description and category must be entered", error("1002", new MiscItem { UnitName = "", Price = 2 }));
            Assert.Equal("Claim is locked. Please unlock it first.", error("1003", new MiscItem { UnitName = "Fee", Price = 2 }));
            // Each of the three failed imports on 1002 unlocked it once, and none of them left an
            // item behind.
            Assert.Equal(3, (int)Quote("1002")["unlocks"]);
            // After an explicit DoUnlock, the same import into 1003 succeeds.
            OrmFuncs.DoUnlock("1003", "2003", _cookies).Wait();
            Assert.Empty(Quote("1002")["items"]);
            new GenOrmImport(_ui).Import(new List<GenericItem> { new MiscItem { UnitName = "Fee", Price = 2 } }, _cookies, "1003", "2003").Wait();
            Assert.Equal("Fee", (string)Quote("1003")["items"][0]["name"]);
        }

        [Fact]
        public void PreferencesFormIsReadAndPostedBack()
        {
            LogIn();
            // The stub's state records the preferences values SetHtmlForm posted back; four of
            // them are checked.
            OrmFuncs.SetHtmlForm(_cookies).Wait();
            var prefs = JObject.Parse(File.ReadAllText(_dataFile + ".state.json"))["preferences"];
            Assert.Equal(new[] { "60", "2", "821", "Save" }, new[] { "tableItemTextMaxLength", "addItemFunctionId", "fileUploadMethodId", "cmdSave" }.Select(k => (string)prefs[k]));
        }

        [Fact]
        public void UploadPageFieldsAndFormData()
        {
            LogIn();
            var page = NetworkToolsAsync.HttpGet(_server.Url + "orm/ormweb/repairer/documentUpload.do?workNumber=1001&r4qId=2001", _cookies).Result.Body;
            // ParseUploadPage pulls the claim, client, cycle, registration and job fields from the
            // upload page; a form missing them throws.
            var fields = OrmFuncs.ParseUploadPage(page);
            Assert.Equal(new[] { "CL-1", "CLM", "AMI", "1", "ABC123", "1", "1001" },
                new[] { fields.ClaimNo, fields.ClaimSystem, fields.OurClient, fields.CycleNo, fields.RegO, fields.PropNum, fields.OrmJobId });
            Assert.Throws<Exception>(() => OrmFuncs.ParseUploadPage("<form><input value='1'/></form>"));

            var photos = new List<Photo> { new Photo(new MemoryStream(new byte[] { 1, 2 }), "front.jpg"), new Photo(new MemoryStream(new byte[] { 3 }), "quote.PDF") };
            // Fourteen form parts come from the page fields and the two photos. Each photo becomes
            // a docs[i] part whose content type is chosen by extension regardless of case, so
            // quote.PDF is sent as application/pdf.
            var data = OrmFuncs.CreateFormData(photos, fields);
            Assert.Equal(14, data.Count);
            Assert.Equal("ABC123", data.Single(p => p.Name == "rego").Value);
            var pdf = data.Single(p => p.Name == "docs[1]").File;
            Assert.Equal(new object[] { "quote.PDF", "application/pdf", 1 }, new object[] { pdf.FileName, pdf.ContentType, pdf.File.Length });
            Assert.Equal("image/jpeg", data.Single(p => p.Name == "docs[0]").File.ContentType);
        }
    }
}
