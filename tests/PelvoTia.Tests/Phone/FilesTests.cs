/*
 * Drives the app through Phone's typed commands to test measurement files in local storage: saving
 * into a new folder, listing and filtering, loading after a restart, deleting, sharing, opening
 * files and zips, and keeping a description. Connect, Measure and Save are shared steps; callers
 * chain Measure, a tap on save-off.png, then Save, and FilesWebDavTests reuses them. Files written
 * straight into Storage(phone) show up in the app's list, so several tests place their input
 * there. The measurement field holds the bytes of one saved file, reused as input for opening,
 * importing and describing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Xml.Linq;
using CassyDevice;
using Xunit;

namespace PelvoTia.Tests.Phone
{
    /// <summary>
    /// Measurement files in the phone's storage: saved, listed, loaded, deleted, shared, opened with the app.
    /// </summary>
    [Collection("UDP 9001")]
    public class FilesTests
    {
        /// <summary>
        /// Built on first use only, with its own phone and device, so tests that need a real saved
        /// .labm get one without measuring again; Lazy runs the factory once even if tests ask at
        /// the same time.
        /// </summary>
        private static readonly Lazy<byte[]> measurement = new Lazy<byte[]>(() =>
        {
            using (var phone = new Phone())
            using (var device = Demo())
            {
                Measure(phone, device);
                phone.Do("tap save-off.png");
                Save(phone, "Series", "run1");
                return File.ReadAllBytes(Path.Combine(Storage(phone), "Series", "run1.labm"));
            }
        });

        /// <summary>
        /// Type 3 is the default; LoadsValuesAndSettingsAfterRestart passes 1 to connect a device
        /// of another type than the saved file's.
        /// </summary>
        internal static CassyStandIn Demo(int type = 3) => new CassyStandIn(type, 1, "Demo", inputs: new Dictionary<string, string> { ["A"] = "2.5" });

        /// <summary>The shared storage's PelvoTia folder, where the app saves.</summary>
        internal static string Storage(Phone phone) => Directory.CreateDirectory(Path.Combine(phone.DataFolder, "external", "PelvoTia")).FullName;

        internal static void Connect(Phone phone, CassyStandIn device)
        {
            // Started before waiting so the phone's device search can find it; WaitFor returns
            // null on timeout, hence the NotNull asserts.
            device.Start();
            Assert.NotNull(phone.WaitFor("Demo (Sensor-CASSY"));
            phone.Do("tap deviceCell");
            Assert.NotNull(phone.WaitFor(s => s.Contains("NumberDisplayGrid") && !s.Contains("Connecting the device")));
        }

        /// <summary>Connects the device and measures a few values.</summary>
        internal static void Measure(Phone phone, CassyStandIn device)
        {
            Connect(phone, device);
            phone.Do("tap Stoppuhr-stop.png");
            Thread.Sleep(2000);
            phone.Do("tap Stoppuhr-stop.png");
        }

        /// <summary>In the Save view: the save dialog, the name in a new folder, saved; back to the list.</summary>
        internal static void Save(Phone phone, string folder, string name)
        {
            // Precondition: the Save view is already open, reached by tapping save-off.png first.
            phone.Do("tap Save");
            phone.Do("type Automatic " + name);
            phone.Do("tap +");
            phone.Do("type \"New folder\" " + folder);
            phone.Do("tap OK");
            phone.Do("tap Save");
            // The screen is the failure message, so a save that never finishes shows what the
            // phone displayed.
            Assert.True(phone.WaitFor("#backButton") != null, phone.Screen());
            phone.Do("tap Back");
        }

        [Fact]
        public void SavesInNewFolderListedByFolderAndFound()
        {
            using (var phone = new Phone())
            using (var device = Demo())
            {
                Measure(phone, device);
                phone.Do("tap save-off.png");
                Save(phone, "Series", "run1");
                // The folder row is tappable and the file sits indented under it.
                Assert.Contains("Label \"Series\" (tap)\n        Label \"run1.labm\"", phone.Screen());
                Assert.Contains("valuecount=\"", File.ReadAllText(Path.Combine(Storage(phone), "Series", "run1.labm")));
                // The filter matches inside names: un1 finds run1.labm, other finds nothing.
                phone.Do("type filterBar un1");
                Assert.Contains("run1.labm", phone.Screen());
                phone.Do("type filterBar other");
                Assert.DoesNotContain("run1.labm", phone.Screen());
            }
        }

        [Fact]
        public void LoadsValuesAndSettingsAfterRestart()
        {
            string data;
            using (var phone = new Phone())
            using (var device = Demo())
            {
                Measure(phone, device);
                phone.Do("tap save-off.png");
                Save(phone, "Series", "run1");
                // Kept so the second Phone reopens the same storage after the first has quit.
                data = phone.DataFolder;
            }
            // Plain text in a .labm, written while no phone runs, for the load error at the end.
            File.WriteAllText(Path.Combine(data, "external", "PelvoTia", "notes.labm"), "no measurement");

            using (var phone = new Phone(dataFolder: data))
            using (var device = Demo(1))
            {
                // a device of another type is connected: the app asks first
                Connect(phone, device);
                phone.Do("tap save-off.png");
                Assert.NotNull(phone.WaitFor("run1.labm"));
                phone.Do("hold run1.labm");
                phone.Do("tap \"Load values\"");
                // Loading values asks first because of the type mismatch; Load goes ahead.
                Assert.Contains("[dialog] Other device type", phone.WaitFor("[dialog]"));
                phone.Do("tap Load");
                Assert.NotNull(phone.WaitFor(s => s.Contains("DiagramView") && s.Contains("path (")));
                phone.Do("tap table-off.png");
                Assert.Contains("Label \"2.50\"", phone.Screen());

                phone.Do("tap save-off.png");
                phone.Do("hold run1.labm");
                phone.Do("tap \"Load settings\"");
                Assert.NotNull(phone.WaitFor(s => s.Contains("NumberDisplayGrid") && s.Contains("\"U_A1\"")));

                phone.Do("tap save-off.png");
                phone.Do("hold notes.labm");
                phone.Do("tap \"Load values\"");
                Assert.Contains("[dialog] Load error: Sorry, \"notes.labm\" could not be read.", phone.WaitFor("[dialog]"));
            }
        }

        [Fact]
        public void DeletesFromTheList()
        {
            using (var phone = new Phone())
            {
                string file = Path.Combine(Storage(phone), "old.labm");
                // A root element with cassy and valuecount and no values is enough for the file to
                // be listed and held.
                File.WriteAllText(file, "<mobilelab cassy=\"3\" valuecount=\"0\" />");
                phone.Do("tap save-off.png");
                Assert.NotNull(phone.WaitFor("old.labm"));
                phone.Do("hold old.labm");
                Assert.Contains("[Load settings]  [Load values]  [Delete]", phone.Screen());
                phone.Do("tap Delete");
                Assert.NotNull(phone.WaitFor(s => !s.Contains("old.labm")));
                Assert.False(File.Exists(file));
            }
        }

        [Fact]
        public void SharesAsLabmTxtCsvAndPicture()
        {
            using (var phone = new Phone())
            using (var device = Demo())
            {
                Measure(phone, device);
                // The send request can come in the answer to the Share tap itself or on a later
                // screen, so both are checked.
                string Share(string type)
                {
                    phone.Do("tap share.png");
                    phone.Do("tap fileTypePicker");
                    phone.Do("tap " + type);
                    string said = phone.Do("tap Share");
                    return said.Contains("(the phone starts") ? said : phone.WaitFor("(the phone starts");
                }
                // Each URI ends in a temp name of 8 digits, a dash, 6 digits and the chosen type.
                foreach (var (type, mime) in new[] { ("labm", "text/plain"), ("txt", "text/plain"), ("csv", "text/csv") })
                    Assert.Matches(@"act=android.intent.action.CHOOSER .*act=android.intent.action.SEND typ=" + mime
                        + @" flg=0x1 STREAM=content://de\.renroto\.fileprovider/temp/\d{8}-\d{6}\." + type, Share(type));
                // each header line of the txt names the channels of the rows: as many entries as a row has values
                string[] txt = File.ReadAllLines(Directory.GetFiles(Path.Combine(phone.DataFolder, "cache"), "*.txt")[0]);
                // txt[0] to txt[4] are headers, txt[5] the first row; each header has one field
                // more than the row, so a row of 2 values means 3 fields per header line.
                Assert.All(txt[..5], line => Assert.Equal(txt[5].Split('\t').Length, line.Split('\t').Length - 1));
                phone.Do("tap diagram-off.png");
                Assert.Matches(@"typ=image/png flg=0x1 STREAM=content://de\.renroto\.fileprovider/temp/\d{8}-\d{6}\.png", Share("png"));
                // One cache file per share: labm, txt, csv and png make 4.
                Assert.Equal(4, Directory.GetFiles(Path.Combine(phone.DataFolder, "cache"), "*-*.*").Length);
            }
        }

        [Fact]
        public void OpensMeasurementsAndImportsZips()
        {
            string dir = Directory.CreateTempSubdirectory("opened").FullName;
            File.WriteAllBytes(Path.Combine(dir, "opened.labm"), measurement.Value);
            File.WriteAllText(Path.Combine(dir, "broken.labm"), "no xml");
            // Five entries with the same bytes: nested, plain, one climbing out with .., one
            // starting at the root, and a non-.labm file.
            using (var zip = ZipFile.Open(Path.Combine(dir, "set.zip"), ZipArchiveMode.Create))
                foreach (string entry in new[] { "Mechanics/a.labm", "b.labm", "../x.labm", "/y.labm", "readme.txt" })
                    using (Stream stream = zip.CreateEntry(entry).Open())
                        stream.Write(measurement.Value);

            using (var phone = new Phone())
            {
                phone.Do("open " + Path.Combine(dir, "opened.labm"));
                Assert.NotNull(phone.WaitFor(s => s.Contains("DiagramView") && s.Contains("path (")));

                phone.Do("open " + Path.Combine(dir, "set.zip"));
                // Only Mechanics/a.labm and b.labm count: readme.txt is no measurement, and the ..
                // and leading / entries are not imported.
                Assert.Contains("[dialog] Info: 2 files imported", phone.WaitFor("[dialog]"));
                phone.Do("tap OK");
                Assert.True(File.Exists(Path.Combine(Storage(phone), "Mechanics", "a.labm")) && File.Exists(Path.Combine(Storage(phone), "b.labm")));
                // Neither the root-anchored entry nor the .. one was written, in the storage
                // folder or one level above it.
                Assert.False(File.Exists(Path.Combine(Storage(phone), "y.labm")) || File.Exists(Path.Combine(phone.DataFolder, "external", "x.labm")));

                // a .labm that is no XML: the load error, and the app goes on
                phone.Do("open " + Path.Combine(dir, "broken.labm"));
                Assert.Contains("[dialog] Load error: Sorry, \"broken.labm\" could not be read.", phone.WaitFor("[dialog]"));
                phone.Do("tap OK");
                Assert.StartsWith("CassyPage", phone.Screen());
            }
        }

        [Fact]
        public void SavedDescriptionShowsInDescriptionView()
        {
            // Parsed from the shared bytes, so adding the description leaves measurement.Value as
            // it is.
            var described = XDocument.Load(new MemoryStream(measurement.Value));
            using (var phone = new Phone())
            {
                // name-en is what the list shows, which is why the test holds Pendulum rather than
                // desc.labm.
                described.Root.SetAttributeValue("name-en", "Pendulum");
                described.Root.Add(new XElement("text-en", "Pendulum\nThe period of a pendulum."));
                described.Save(Path.Combine(Storage(phone), "desc.labm"));
                phone.Do("tap save-off.png");
                Assert.NotNull(phone.WaitFor("Pendulum"));
                phone.Do("hold Pendulum");
                phone.Do("tap \"Load values\"");
                Assert.NotNull(phone.WaitFor("DiagramView"));

                // saved under another name with the description
                phone.Do("tap save-off.png");
                phone.Do("tap Save");
                // On because the loaded file has a description.
                Assert.Contains("Switch #descSwitch [on]", phone.Screen());
                phone.Do("type desc.labm copy");
                phone.Do("tap Save");
                Assert.NotNull(phone.WaitFor("#backButton"));
                phone.Do("tap Back");
                phone.Do("hold copy.labm");
                phone.Do("tap \"Load values\"");
                Assert.NotNull(phone.WaitFor("DiagramView"));
                phone.Do("tap description-off.png");
                // The newline in text-en shows as a slash between title and text.
                Assert.Contains("WebView #web [page: Pendulum / The period of a pendulum.]", phone.Screen());
            }
        }
    }
}
