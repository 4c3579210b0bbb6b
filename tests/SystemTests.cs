/*
 * Tests how a web link is turned into a local address, how it is written into the start page JSON
 * file, and how the runtime check sets its flags. FixLinkToMampWebLink takes the port from the web
 * server passed in. When that is null, it takes the port from the settings field matching
 * WebServer. The file and runtime tests create their folders before the try and delete them in
 * finally.
 */
using System.IO;
using BRADEZO.Interfaces;
using BRADEZO.Model;
using BRADEZO.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRADEZO.Tests
{
    public class SystemTests
    {
        /// <summary>
        /// This stub reports port 8080, while the settings say 8888, so the result shows which
        /// source the port came from.
        /// </summary>
        private class WebServerOnPort : IWebServer
        {
            public string GetName() => Constants.apache_app;
            public int GetPort() => 8080;
            public bool IsRunning() => true;
        }

        [Fact]
        public void WebLinkBecomesAnAddressOnTheLocalWebServer()
        {
            var helper = new WebStartHelper();
            var data = new MAMPSettings { WebServer = Constants.apache_app, apacheport = 8888, nginxport = 81 };

            // A relative link is appended to the local address, while a full https link comes back
            // unchanged.
            Assert.Equal("http://localhost:8080/mysite/", helper.FixLinkToMampWebLink("/mysite/", new WebServerOnPort(), data));
            Assert.Equal("https://vendor.example/x", helper.FixLinkToMampWebLink("https://vendor.example/x", new WebServerOnPort(), data));

            // Before the server is chosen the port comes from the web server setting.
            Assert.Equal("http://localhost:8888/mysite", helper.FixLinkToMampWebLink("mysite", null, data));
            // Switching to nginx takes nginxport. An empty link gives just the root, while
            // "mysite" above gained a leading slash.
            data.WebServer = Constants.nginx_app;
            Assert.Equal("http://localhost:81/", helper.FixLinkToMampWebLink("", null, data));
        }

        [Fact]
        public void WebLinkIsStoredInTheStartPageFileKeepingItsOtherEntries()
        {
            string bin = Path.Combine(TestBundle.Base, "bin"), dir = Path.Combine(bin, "mamp");
            // These flags remember which folders existed, so finally removes only the ones this
            // test made.
            bool madeBin = !Directory.Exists(bin), madeDir = !Directory.Exists(dir);
            string file = Path.Combine(dir, "mamp.conf.json");
            Directory.CreateDirectory(dir);
            // The seeded file has an old myWebLink to replace, plus a plain entry and a nested one
            // that must survive the rewrite.
            File.WriteAllText(file, "{\"language\":\"de\",\"myWebLink\":\"old\",\"servers\":{\"apache\":8888}}");
            try
            {
                var helper = new WebStartHelper();
                var data = new MAMPSettings { WebServer = Constants.apache_app, apacheport = 8888 };
                helper.DoMatching(helper.FixLinkToMampWebLink("shop/", null, data));

                JObject conf = JObject.Parse(File.ReadAllText(file));
                Assert.Equal("http://localhost:8888/shop/", (string)conf["myWebLink"]);
                Assert.Equal("de", (string)conf["language"]);
                Assert.Equal(8888, (int)conf["servers"]["apache"]);
            }
            finally
            {
                // Deletion goes file, then folder, then bin, innermost first, because
                // Directory.Delete without recursion needs an empty folder.
                File.Delete(file);
                if (madeDir) Directory.Delete(dir);
                if (madeBin) Directory.Delete(bin);
            }
        }

        [Fact]
        public void MissingVisualCppRuntimeFailsTheCheckOnlyWhereItIsNeeded()
        {
            // A random temp root stands in for System32 and WinSxS. Empty files are enough, since
            // the check is asserted on the files being present.
            string root = Path.Combine(Path.GetTempPath(), "vc-" + Path.GetRandomFileName());
            string system = Path.Combine(root, "System32");
            // This side-by-side folder holds msvcr90.dll, which makes IsVC2008 true.
            string sxs = Path.Combine(root, "WinSxS", "x86_microsoft.vc90.crt_1fc8b3b9a1e18e3b_9.0.30729.6161_none");
            Directory.CreateDirectory(system);
            Directory.CreateDirectory(sxs);
            File.WriteAllText(Path.Combine(sxs, "msvcr90.dll"), "");
            // These two files make IsVC2010 and IsVC2015 true. Nothing is written that would set
            // IsVC2012.
            File.WriteAllText(Path.Combine(system, "msvcr100.dll"), "");
            File.WriteAllText(Path.Combine(system, "vcruntime140.dll"), "");
            try
            {
                // 2012 is missing: needed on Vista or newer, not before.
                var vista = new CheckVisualCppRuntimes(TestBundle.Base, true);
                // The return value is asserted apart from IsSuccess: here it is true while
                // IsSuccess is false.
                Assert.True(vista.CheckIfAllRuntimesAreOk(system, Path.Combine(root, "WinSxS")));
                Assert.False(vista.IsSuccess);
                Assert.True(vista.IsVC2008 && vista.IsVC2010 && vista.IsVC2015);
                Assert.False(vista.IsVC2012);

                // With false as the second argument, the missing IsVC2012 does not fail the check.
                var xp = new CheckVisualCppRuntimes(TestBundle.Base, false);
                xp.CheckIfAllRuntimesAreOk(system, Path.Combine(root, "WinSxS"));
                Assert.True(xp.IsSuccess);

                // Without 2008 the check fails on any Windows.
                File.Delete(Path.Combine(sxs, "msvcr90.dll"));
                // The same instance is checked again, and its flags are recomputed from the files
                // now present.
                xp.CheckIfAllRuntimesAreOk(system, Path.Combine(root, "WinSxS"));
                Assert.False(xp.IsSuccess || xp.IsVC2008);
            }
            finally
            {
                // Recursive delete removes the whole fake tree even if an assert failed.
                Directory.Delete(root, true);
            }
        }
    }
}
