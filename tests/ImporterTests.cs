/*
 * Drives the importer's integrators against temporary folders and a CompanyServer loaded with
 * estimates, photos and car data. Jpeg and Photo build small single-colour images in memory, Est
 * builds an estimate, and ServerWith lays out the server's data folder. The facts cover the batch
 * run across the Misc, Quotim, Sam and Fq systems, Misc folder naming for each save type, Quotim
 * metadata, image stamping and resizing, folder discovery, job-number updates, and the metadata
 * and insert helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using CoreLibrary;
using DorneRen.Common;
using DorneRen.Core;
using DorneRen.ImportLogic;
using Newtonsoft.Json;
using Xunit;

namespace DorneRen.Tests
{
    public class ImporterTests
    {
        public ImporterTests()
        {
            TestEnv.InitImporter();
            GlobalInst.Config.SetAccountCode("ACC1");
        }

        /// <summary>
        /// Returns JPEG bytes for a width-by-height image filled with one colour, so any darker
        /// pixel found later must come from drawing.
        /// </summary>
        private static byte[] Jpeg(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.SteelBlue);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The extension only sets MediaName and Ext; the data is always a 40x30 JPEG, even for
        /// "pdf".
        /// </summary>
        private static PhotoObject Photo(string ext = "jpg")
        {
            return new PhotoObject { MediaName = "p." + ext, Ext = ext, Data = new MemoryStream(Jpeg(40, 30)) };
        }

        /// <summary>
        /// Each meta value becomes a MetaType: index 0 is named customer_name and index i above 0
        /// is named "field" + i. So Est(..., "a", "b") yields customer_name=a and field1=b.
        /// </summary>
        private static Estimate Est(string jobNum = "1234", string carReg = "AAA444", params string[] meta)
        {
            return new Estimate
            {
                Id = "e1", JobNum = jobNum, CarReg = carReg, Country = "Nz",
                MetaData = meta.Select((v, i) => new MetaType { Name = i == 0 ? "customer_name" : "field" + i, Value = v }).ToList()
            };
        }

        /// <summary>
        /// Writes photos/ with an 800x600 JPEG, a 600x800 JPEG and a small PDF text file, plus
        /// estimates.json and cars.json. cars.json becomes an empty object when no cars are given.
        /// </summary>
        private static CompanyServer ServerWith(object estimates, object cars = null)
        {
            var data = TestEnv.NewTempDir();
            Directory.CreateDirectory(Path.Combine(data, "photos"));
            File.WriteAllBytes(Path.Combine(data, "photos", "front.jpg"), Jpeg(800, 600));
            File.WriteAllBytes(Path.Combine(data, "photos", "back.jpg"), Jpeg(600, 800));
            File.WriteAllText(Path.Combine(data, "photos", "quote.pdf"), "%PDF-1.4 quote");
            File.WriteAllText(Path.Combine(data, "estimates.json"), JsonConvert.SerializeObject(estimates));
            File.WriteAllText(Path.Combine(data, "cars.json"), JsonConvert.SerializeObject(cars ?? new object()));
            return new CompanyServer(data);
        }

        [Fact]
        public void ProcessEstimatesFillsEveryEnabledSystemAndReportsThem()
        {
            var root = TestEnv.NewTempDir();
            // e2 lists a photo the server does not hold, and e3 belongs to an account other than
            // ACC1, the code set in the constructor.
            using (var server = ServerWith(new object[]
            {
                new { Id = "e1", Account = "ACC1", Photos = new[] { "front.jpg", "back.jpg", "quote.pdf" }, CarReg = "ABC123", JobNum = "1234", Notes = "Rear bumper", Country = "Nz",
                      MetaData = new[] { new { Name = "customer_name", Value = "John Deer" } }, VehicleData = new { Make = "Toyota", Model = "Camry", Color = "Red" } },
                new { Id = "e2", Account = "ACC1", Photos = new[] { "missing.jpg", "back.jpg" }, CarReg = "XYZ9", JobNum = "77", Notes = "", Country = "Nz",
                      MetaData = new object[0], VehicleData = new { Make = "Mazda", Model = "3", Color = "" } },
                new { Id = "e3", Account = "OTHER", Photos = new[] { "front.jpg" }, CarReg = "OTH1", JobNum = "5", Notes = "", Country = "Nz",
                      MetaData = new object[0], VehicleData = new { Make = "", Model = "", Color = "" } }
            }))
            {
                foreach (var system in new[] { "Misc", "Quotim", "Sam", "Fq" })
                    GlobalInst.Config.WriteSetting(system + "ImportEnabled", "True");
                GlobalInst.Config.WriteSetting("MiscRootFolder", Path.Combine(root, "misc"));
                GlobalInst.Config.WriteSetting("QuotimFolder", Path.Combine(root, "quotim"));
                GlobalInst.Config.WriteSetting("SamFolder", Path.Combine(root, "sam"));
                GlobalInst.Config.WriteSetting("FqImageFolder", Path.Combine(root, "fq"));
                // Fitting within 400x400 with the aspect kept turns 800x600 into 400x300 and
                // 600x800 into 300x400, the sizes checked below.
                GlobalInst.Config.WriteSetting("AttShouldResizeImages", "True");
                GlobalInst.Config.WriteSetting("AttResizeImageMaxWidth", "400");
                GlobalInst.Config.WriteSetting("AttResizeImageMaxHeight", "400");
                GlobalInst.Config.WriteSetting("AttKeepAspectRatio", "True");
                GlobalInst.Config.WriteSetting("AttIncludeRegNumber", "True");

                // Console output is captured so the 404 report for missing.jpg can be read. The
                // finally restores the real writer even when the run throws.
                var console = new StringWriter();
                var stdout = Console.Out;
                Console.SetOut(console);
                try { Assert.True(BatchLoader.ProcessEstimates()); }
                finally { Console.SetOut(stdout); }
                Assert.Matches(@"404.*URL: http://127\.0\.0\.1:\d+/.*missing\.jpg", console.ToString());

                foreach (var system in new[] { "misc", "quotim", "sam", "fq" })
                {
                    var folder = Path.Combine(root, system, "1234");
                    using (var first = new Bitmap(Path.Combine(folder, "0001.jpg")))
                        Assert.Equal(new Size(400, 300), first.Size);
                    using (var second = new Bitmap(Path.Combine(folder, "0002.jpg")))
                        Assert.Equal(new Size(300, 400), second.Size);
                    Assert.Equal("%PDF-1.4 quote", File.ReadAllText(Path.Combine(folder, "0003.pdf")));
                    // For e2 the missing photo leaves only 0001.jpg, so the failed download did
                    // not use up a number.
                    Assert.Equal(new[] { "0001.jpg" }, Directory.GetFiles(Path.Combine(root, system, "77"), "0*").Select(Path.GetFileName));
                }
                Assert.Equal("Rear bumper", File.ReadAllText(Path.Combine(root, "quotim", "1234", "notes.txt")));

                // The server marks e1 and e2 as processed, e2 despite its lost photo, and leaves
                // e3 unmarked.
                var processed = server.State()["processed"];
                Assert.True((bool)processed["e1"]);
                Assert.True((bool)processed["e2"]);
                Assert.Null(processed["e3"]);
                var log = File.ReadAllText(Path.Combine(GlobalInst.Pathes.GetAppFolder(), "Logs", DateTime.Now.ToString("MM.dd.yy"), "DorneRen.log"));
                Assert.Contains("404", log);

                // A second run against the same server returns false.
                Assert.False(BatchLoader.ProcessEstimates());
            }
        }

        /// <summary>
        /// Each case writes one JPEG under a given MiscSaveType and names the expected path under
        /// the root. {date} and {day} are replaced with today in yyyy_MM_dd and yyyyMMdd form.
        /// </summary>
        [Theory]
        [InlineData(0, "1234/0004.jpg")]
        [InlineData(1, "AAA444/0001.jpg")]
        [InlineData(2, "AAA444/0001.jpg")]
        [InlineData(3, "{date}/0001.jpg")]
        [InlineData(4, "AAA444_Toyota_Camry_John_Deer/0001.jpg")]
        [InlineData(5, "Deer_North_0001.jpg")]
        [InlineData(6, "John Deer/Deer_North_0001.jpg")]
        [InlineData(7, "AAA444_1234/AAA444_1234_image_001.jpg")]
        [InlineData(8, "OXD/John Deer/{day}_0001.jpg")]
        public void MiscSaveTypesNameFoldersAndNumberOn(int saveType, string expected)
        {
            var root = TestEnv.NewTempDir();
            var second = TestEnv.NewTempDir();
            var third = TestEnv.NewTempDir();
            Directory.CreateDirectory(Path.Combine(root, "1234"));
            // A stray 0003.jpg in 1234 makes save type 0 number on to 0004.jpg; save type 2 also
            // writes that file.
            File.WriteAllText(Path.Combine(root, "1234", "0003.jpg"), "old");
            GlobalInst.Config.WriteSetting("MiscRootFolder", root);
            GlobalInst.Config.WriteSetting("MiscSaveType", saveType.ToString());
            // Field order "2,3" picks the values of field2 and field3, which appear in the names
            // for types 5 and 6. Type 8 runs with no field order at all.
            GlobalInst.Config.WriteSetting("MiscFieldOrder", saveType == 8 ? "" : "2,3");
            GlobalInst.Config.WriteSetting("MiscSecondSaveFolder", second);
            GlobalInst.Config.WriteSetting("MiscThirdSaveFolder", third);
            var est = Est("1234", "AAA444", "John Deer", "OXD_033_ErS", "Deer", "North");
            est.VehicleData = new VehicleData { Make = "Toyota", Model = "Camry" };

            new MiscIntegrator().HandleEstimate(new List<PhotoObject> { Photo() }, est);

            expected = expected.Replace("{date}", DateTime.Now.ToString("yyyy_MM_dd")).Replace("{day}", DateTime.Now.ToString("yyyyMMdd"));
            Assert.True(File.Exists(Path.Combine(root, expected)), expected);
            if (saveType == 2) Assert.True(File.Exists(Path.Combine(root, "1234", "0004.jpg")));
            // The second save folder gets a copy for every type except 8; the third for every type
            // except 7 and 8.
            Assert.Equal(saveType != 8, File.Exists(Path.Combine(second, expected)));
            Assert.Equal(saveType != 7 && saveType != 8, File.Exists(Path.Combine(third, expected)));

            // a later batch of PDFs numbers on after the files of every kind already there
            new MiscIntegrator().HandleEstimate(new List<PhotoObject> { Photo("pdf") }, est);
            new MiscIntegrator().HandleEstimate(new List<PhotoObject> { Photo("pdf") }, est);
            // For type 0 the folder also holds the stray 0003.jpg, so the new JPEG, two PDFs and
            // the stray make four files. Every other type has three.
            Assert.Equal(saveType == 0 ? 4 : 3, Directory.GetFiles(Path.GetDirectoryName(Path.Combine(root, expected))).Length);
        }

        [Fact]
        public void MiscJobNumberNoneTakesTheNextFolderNumber()
        {
            var root = TestEnv.NewTempDir();
            Directory.CreateDirectory(Path.Combine(root, "41"));
            Directory.CreateDirectory(Path.Combine(root, "2020_01_02"));
            // Under system Misc, job number "000" takes the next numbered folder after 41, which
            // is 42, and the folder with a non-numeric name is passed over. Under CQ the job
            // number is used as the folder name as it stands.
            new MiscIntegrator().ProcessPhotos(root, Est("000"), new List<PhotoObject> { Photo("pdf") }, 0, "Misc");
            Assert.True(File.Exists(Path.Combine(root, "42", "0001.pdf")));
            new MiscIntegrator().ProcessPhotos(root, Est("000"), new List<PhotoObject> { Photo("pdf") }, 0, "CQ");
            Assert.True(File.Exists(Path.Combine(root, "000", "0001.pdf")));
        }

        [Fact]
        public void QuotimationWritesNotesAndMetadataWithCarDataForJobNone()
        {
            var root = TestEnv.NewTempDir();
            // cars.json is keyed by registration, and WofExpiry is stored as a date-time string.
            using (ServerWith(new object[0], new Dictionary<string, object>
            {
                { "AAA444", new { Make = "Toyota", Model = "Camry", MainColor = "Red", Vin = "VIN1", Chassis = "CH1", WofExpiry = "2027-03-04 00:00:00", LicenceExpiry = "" } }
            }))
            {
                GlobalInst.Config.WriteSetting("QuotimFolder", root);
                var est = Est("000", "AAA444", "John Deer");
                est.MetaData.Add(new MetaType { Name = "claim_number", Value = "CL9" });
                est.Notes = "Hail damage";

                // With job number 000 the folder is named "000", and two photos give img-count=2
                // and files up to 0002.jpg.
                new QuotimIntegrator().HandleEstimate(new List<PhotoObject> { Photo(), Photo() }, est);

                Assert.Equal("Hail damage", File.ReadAllText(Path.Combine(root, "000", "notes.txt")));
                // The lines come in a fixed order: rego, image count, car data looked up by
                // registration, then customer name, phone, address and claim number, with absent
                // values written empty. The expiry is reordered to day-month-year and its time is
                // dropped.
                Assert.Equal(new[] { "rego=AAA444", "img-count=2", "make=Toyota", "model=Camry", "colour=Red", "vin=VIN1", "chassis-number=CH1",
                    "warrant-of-fitness-expiry=04-03-2027", "customer_name=John Deer", "phone_number=", "address=", "claim_number=CL9" },
                    File.ReadAllLines(Path.Combine(root, "000", "metadata.kvp")));
                Assert.True(File.Exists(Path.Combine(root, "000", "0002.jpg")));

                est.CarReg = "UNKNOWN";
                // A registration missing from cars.json gives no car lines. This rerun has no
                // photos but still rewrites metadata.kvp.
                new QuotimIntegrator().HandleEstimate(new List<PhotoObject>(), est);
                Assert.DoesNotContain(File.ReadAllLines(Path.Combine(root, "000", "metadata.kvp")), l => l.StartsWith("make="));
            }
        }

        [Fact]
        public void StampLinesComeFromTheAttachmentSettings()
        {
            var est = Est("1234", "AAA444", "John Deer", "North", "South");
            // With no attachment settings on, the stamp is an empty string.
            Assert.Equal("", ImageProcessing.CreateImageStamp(est));
            GlobalInst.Config.WriteSetting("AttIncludeRegNumber", "True");
            GlobalInst.Config.WriteSetting("AttIncludeJobId", "True");
            GlobalInst.Config.WriteSetting("Att2MetaFields", "True");
            GlobalInst.Config.WriteSetting("AttIncludeTimeStamp", "True");
            // The lines are split on Environment.NewLine. They are expected as registration, job
            // number, an hh:mm:ss time, and the first two metadata values joined by a space.
            var lines = ImageProcessing.CreateImageStamp(est).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(new[] { "AAA444", "1234" }, lines.Take(2));
            Assert.Matches(@"^\d\d:\d\d:\d\d$", lines[2]);
            Assert.Equal("John Deer North", lines[3]);
        }

        [Fact]
        public void ResizeKeepsOrPadsTheAspectRatio()
        {
            using (var original = new Bitmap(new MemoryStream(Jpeg(800, 400))))
            {
                // For 800x400 into 300x300: unconstrained gives 300x300, and keeping the aspect
                // gives 300x150 because width limits the scale to 0.375. Padding keeps the full
                // 300x300 canvas.
                Assert.Equal(new Size(300, 300), ImageProcessing.ResizeImage(original, 300, 300, false, false).Size);
                Assert.Equal(new Size(300, 150), ImageProcessing.ResizeImage(original, 300, 300, true, false).Size);
                var padded = ImageProcessing.ResizeImage(original, 300, 300, true, true);
                Assert.Equal(new Size(300, 300), padded.Size);
                // Row 10 is white, so the 150-pixel-high scaled picture does not start at the top
                // edge, and the band above it is white padding.
                Assert.Equal(Color.White.ToArgb(), padded.GetPixel(150, 10).ToArgb());
            }
        }

        [Fact]
        public void StampIsDrawnTopLeftOrTopRightAndABadFontSizeFallsBack()
        {
            // 900, and later "abc", are font sizes the fact treats as bad. The stamp must still
            // show up inside the checked bands of a 400x200 image.
            GlobalInst.Config.WriteSetting("AttFontSize", "900");
            var left = new Bitmap(ImageProcessing.ImageTransforms(new MemoryStream(Jpeg(400, 200)), "W"));
            GlobalInst.Config.WriteSetting("AttRightTopOutput", "True");
            GlobalInst.Config.WriteSetting("AttFontSize", "abc");
            var right = new Bitmap(ImageProcessing.ImageTransforms(new MemoryStream(Jpeg(400, 200)), "W"));

            // darkIn reports whether any pixel in columns x0 to x1-1 and rows 20 to 43 has
            // brightness under 0.15. The blue background is brighter than that, so only a drawn
            // stamp can trip it.
            Func<Bitmap, int, int, bool> darkIn = (b, x0, x1) =>
                Enumerable.Range(x0, x1 - x0).Any(x => Enumerable.Range(20, 24).Any(y => b.GetPixel(x, y).GetBrightness() < 0.15));
            // By default the stamp sits near the left edge. AttRightTopOutput moves it to the
            // right, between columns 340 and 390.
            Assert.True(darkIn(left, 20, 60));
            Assert.False(darkIn(left, 300, 400));
            Assert.True(darkIn(right, 340, 390));
            Assert.False(darkIn(right, 0, 300));
        }

        [Fact]
        public void SetupDirectoriesFindsAqAndQpFolders()
        {
            var root = TestEnv.NewTempDir();
            // The Aq root is the folder holding AqQte.mdb. The setting is first pointed at its
            // images subfolder, with a trailing slash.
            var aq = Directory.CreateDirectory(Path.Combine(root, "aqwin")).FullName;
            File.WriteAllText(Path.Combine(aq, "AqQte.mdb"), "");
            var qp = Path.Combine(root, "qp");
            Directory.CreateDirectory(Path.Combine(qp, "livedata"));
            GlobalInst.Config.WriteSetting("AqRootFolder", Directory.CreateDirectory(Path.Combine(aq, "images")).FullName + "/");
            GlobalInst.Config.WriteSetting("QpRootFolder", qp);

            ProgramFolders.SetupDirectories();
            // SetupDirectories replaces that setting with the folder holding the database and
            // enables the Aq import. The livedata subfolder is what enables the Qp import.
            Assert.Equal(aq, GlobalInst.Config.ReadSetting("AqRootFolder"));
            Assert.True(GlobalInst.Config.ReadBoolSetting("AqImportEnabled"));
            Assert.True(GlobalInst.Config.ReadBoolSetting("QpImportEnabled"));

            GlobalInst.Config.WriteSetting("AqRootFolder", "");
            GlobalInst.Config.WriteSetting("QpRootFolder", Path.Combine(root, "none"));
            ProgramFolders.SetupDirectories();
            // An empty Aq root and a Qp root that does not exist disable both imports.
            Assert.False(GlobalInst.Config.ReadBoolSetting("AqImportEnabled"));
            Assert.False(GlobalInst.Config.ReadBoolSetting("QpImportEnabled"));
        }

        [Fact]
        public void UpdateJobNumReachesTheServerAndRaisesItsError()
        {
            using (var server = ServerWith(new[] { new { Id = "e1", Account = "ACC1", Photos = new string[0] } }))
            {
                ImportHelpers.UpdateJobNum("e1", "5555");
                // The server stores the new job number under the estimate id. An unknown id makes
                // UpdateJobNum raise the server's error text.
                Assert.Equal("5555", (string)server.State()["jobNums"]["e1"]);
                Assert.Contains("Record not found", Assert.Throws<Exception>(() => ImportHelpers.UpdateJobNum("nope", "1")).Message);
            }
        }

        [Fact]
        public void MetaHelpersSplitTheCustomerAndAddParameters()
        {
            var meta = Est("1", "R", "John  Deer").MetaData;
            meta.Add(new MetaType { Name = "phone_number", Value = "021" });
            var filled = MetaHelpers.FillMetaData(meta);
            // FullName keeps the double space, but the first and last names are split cleanly.
            // With no claim_number, ClaimNum is "".
            Assert.Equal(new[] { "John  Deer", "John", "Deer", "021", "" }, new[] { filled.FullName, filled.FirstName, filled.LastName, filled.PhoneNum, filled.ClaimNum });
            // An empty metadata list yields the last name "Estimate".
            Assert.Equal("Estimate", MetaHelpers.FillMetaData(new List<MetaType>()).LastName);

            var dict = MetaHelpers.MetaToDict(meta);
            Assert.Equal("021", MetaHelpers.GetMetaParameter(dict, "phone_number"));
            Assert.Equal("", MetaHelpers.GetMetaParameter(dict, "address"));
            var cmd = new OdbcCommand();
            // AddMetaParameter appends ", column" to first and ", ?" to second, and binds a value,
            // only when the key has a value or a default is given. So the absent address is
            // skipped and the absent claim number is bound as "none".
            string first = "INSERT (a", second = "VALUES (?";
            MetaHelpers.AddMetaParameter(cmd, "phone_number", "Phone", ref first, ref second, dict);
            MetaHelpers.AddMetaParameter(cmd, "address", "Addr", ref first, ref second, dict);
            MetaHelpers.AddMetaParameter(cmd, "claim_number", "Claim", ref first, ref second, dict, "none");
            Assert.Equal("INSERT (a, Phone, Claim", first);
            Assert.Equal("VALUES (?, ?, ?", second);
            Assert.Equal(new object[] { "021", "none" }, cmd.Parameters.Cast<OdbcParameter>().Select(p => p.Value));
        }

        [Fact]
        public void InsertGeneratorQuotesColumnsAndBindsTheFirstRow()
        {
            var table = new DataTable("Photos");
            table.Columns.Add("Job Id");
            table.Columns.Add("Path");
            table.Rows.Add("1234", "0001.jpg");
            // Column names are double-quoted, so "Job Id" stays one identifier despite its space.
            // One ? per column is bound to the first row's values.
            var insert = InsertGenerator.GenerateInsert(table, new OdbcConnection());
            Assert.Equal("INSERT INTO Photos (\"Job Id\", \"Path\") VALUES (?, ?)", insert.CommandText);
            Assert.Equal(new object[] { "1234", "0001.jpg" }, insert.Parameters.Cast<OdbcParameter>().Select(p => p.Value));
            // IsImage ignores case, so "a.JPEG" counts, while a bare "jpg" with no dot does not.
            Assert.True("a.JPEG".IsImage());
            Assert.False("a.pdf".IsImage());
            Assert.False("jpg".IsImage());
        }
    }
}
