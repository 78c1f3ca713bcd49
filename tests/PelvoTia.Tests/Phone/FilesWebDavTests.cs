/*
 * Runs save, list, load and delete against a local WebDAV server, checking each step on the server
 * over HTTP as well as on the phone's screen. NewServerFolder makes sure the server answers,
 * starting it by script if needed, and creates a fresh folder so earlier runs leave nothing in the
 * listing. The test then sets the app's server login, first wrong and then right, saves through
 * the shared FilesTests steps, and ends with a restart that must keep WebDAV chosen.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Xunit;

namespace PelvoTia.Tests.Phone
{
    /// <summary>
    /// Measurement files on the WebDAV server that .ci/run starts (.ci/webdav, 127.0.0.1:8088).
    /// </summary>
    [Collection("UDP 9001")]
    public class FilesWebDavTests
    {
        private const string Server = "http://127.0.0.1:8088";

        /// <summary>
        /// Sends the same user name and password that the test later types into the app.
        /// </summary>
        private static readonly HttpClient http = new HttpClient
        {
            DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("pelvotia:pelvotia"))) }
        };

        /// <summary>The server is started with .ci/webdav if it does not run; a new folder on it.</summary>
        private static string NewServerFolder([CallerFilePath] string source = "")
        {
            try
            {
                // Only a probe: a refused connection means no server runs yet.
                using (new TcpClient("127.0.0.1", 8088)) { }
            }
            catch (SocketException)
            {
                // The path climbs from this source file's folder, tests/PelvoTia.Tests/Phone,
                // three levels up to the repository root.
                using (var start = Process.Start("bash", Path.Combine(Path.GetDirectoryName(source), "..", "..", "..", ".ci", "webdav") + " start"))
                {
                    start.WaitForExit();
                    Assert.Equal(0, start.ExitCode);
                }
            }
            // Eight hex digits of a new Guid give each run its own folder; MKCOL must answer 201
            // Created.
            string folder = "/test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.Equal(HttpStatusCode.Created, http.Send(new HttpRequestMessage(new HttpMethod("MKCOL"), Server + folder + "/")).StatusCode);
            return folder;
        }

        private static HttpStatusCode Get(string path) => http.Send(new HttpRequestMessage(HttpMethod.Get, Server + path)).StatusCode;

        [Fact]
        public void SavesListsLoadsAndDeletesOnServer()
        {
            string folder = NewServerFolder(), data;
            using (var phone = new Phone())
            using (var device = FilesTests.Demo())
            {
                FilesTests.Measure(phone, device);
                phone.Do("tap settings-off.png");
                phone.Do("type Server " + Server);
                phone.Do("type \"Base folder\" " + folder);
                phone.Do("type \"User name\" pelvotia");
                phone.Do("type Password wrong");
                phone.Do("tap \"Use WebDAV\"");
                // With the wrong password the switch falls back to off after the error.
                Assert.Contains("[dialog] Error: The user name or the password is wrong.", phone.WaitFor("[dialog]"));
                phone.Do("tap OK");
                Assert.Contains("SwitchCell \"Use WebDAV\" [off]", phone.Screen());
                phone.Do("type Password pelvotia");
                phone.Do("tap \"Use WebDAV\"");
                // the login is verified while the switch shows on
                Assert.NotNull(phone.WaitFor(s => s.Contains("SwitchCell \"Use WebDAV\" [on]") && !s.Contains("LoadingPopup")));

                phone.Do("tap save-off.png");
                // The storage picker shows its current choice, smartphone, and is switched to
                // WebDAV.
                phone.Do("tap smartphone");
                phone.Do("tap WebDAV");
                FilesTests.Save(phone, "Series", "w1");
                Assert.Equal(HttpStatusCode.OK, Get(folder + "/Series/w1.labm"));
                Assert.NotNull(phone.WaitFor("Label \"Series\" (tap)\n        Label \"w1.labm\""));

                phone.Do("hold w1.labm");
                phone.Do("tap \"Load values\"");
                Assert.NotNull(phone.WaitFor(s => s.Contains("DiagramView") && s.Contains("path (")));

                phone.Do("tap save-off.png");
                Assert.NotNull(phone.WaitFor("w1.labm"));
                phone.Do("hold w1.labm");
                phone.Do("tap Delete");
                Assert.NotNull(phone.WaitFor(s => !s.Contains("w1.labm")));
                // 404 proves the delete reached the server.
                Assert.Equal(HttpStatusCode.NotFound, Get(folder + "/Series/w1.labm"));
                data = phone.DataFolder;
            }

            // the storage chosen is kept over a restart
            using (var phone = new Phone(dataFolder: data))
            {
                phone.Do("tap save-off.png");
                Assert.Contains("SimplePicker #storagePicker \"WebDAV\"", phone.Screen());
            }
        }
    }
}
