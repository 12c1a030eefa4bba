/*
 * Tests that an F1 request carrying the vendor key is written to a command file in a temp folder
 * and passed to the viewer process, and that other requests are left untouched. They also check
 * the rules for run parameters, lowering of attribute keys, job status and pixel dimensions.
 * ViewerOutput reroutes descriptor 1 through libc so that the viewer started by the action
 * inherits it, then polls the file for the viewer's lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using EvteRio.HelpViewer;
using Xunit;

namespace VSIXProject1.Tests
{
    public class HelpRequestTests
    {
        static readonly string TempFolder = Path.Combine(Path.GetTempPath(), HVConsts.AppName);
        /// <summary>
        /// The single key that GetAsHCA produces once any parameter is set; both test classes use
        /// it as the vendor key.
        /// </summary>
        internal static readonly string Keyword = new HVRunParams { HelpFileName = "x" }.GetAsHCA().Keys.Single();

        /// <summary>
        /// Builds the attributes as the package does from VS's context attributes, whose values
        /// COM hands over as an array typed object.
        /// </summary>
        static Dictionary<string, List<string>> F1Request(params (string Name, object Values)[] attributes)
        {
            // Repeated names merge into one list in input order; any value that is not a string
            // makes Cast throw.
            return attributes.GroupBy(el => el.Name).ToDictionary(g => g.Key, g => g.SelectMany(el => el.Values.Cast<string>()).ToList());
        }

        [Fact]
        public void VendorRequestIsHandedToTheViewer()
        {
            // The vendor key is sent upper-cased, so the test expects the package to match it
            // regardless of case.
            var attributes = F1Request(
                ("keyword", new object[] { "System.String" }),
                (Keyword.ToUpper(), new object[] { "HelpFileName=guide.hvarc", "OpenTopicId=intro", "SelectContentsNode=true" }));
            // Clearing the folder first lets Single() below find only the file from this run.
            CommonUtils.DeleteTempFolder();

            // The order differs from the request and "true" becomes "True", so the file holds the
            // package's own serialization rather than the raw values.
            var expected = new[] { "HelpFileName=guide.hvarc", "SelectContentsNode=True", "OpenTopicId=intro" };
            // The extra line is the file path, which the viewer prints before the file's lines.
            var output = ViewerOutput(() => Assert.True(CommonUtils.ProcessIgridHelpContextAttributes(attributes)), expected.Length + 1);

            string file = Directory.GetFiles(TempFolder).Single();
            Assert.EndsWith(HVConsts.FileExtHvcmd, file);
            Assert.Equal(expected, File.ReadAllLines(file));
            Assert.Equal(new[] { file }.Concat(expected), output);
            CommonUtils.DeleteTempFolder();
            Assert.False(Directory.Exists(TempFolder));
        }

        [Fact]
        public void OtherRequestIsLeftToVisualStudio()
        {
            CommonUtils.DeleteTempFolder();
            Assert.False(CommonUtils.ProcessIgridHelpContextAttributes(F1Request(("keyword", new object[] { "System.String" }))));
            Assert.False(Directory.Exists(TempFolder));
        }

        [DllImport("libc")] static extern int open(string path, int flags, int mode);
        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int fd2);
        [DllImport("libc")] static extern int close(int fd);

        /// <summary>
        /// Runs the action with this process's standard output sent to a file, which the viewer
        /// it starts inherits, and waits up to 30 s for that many lines from the viewer.
        /// </summary>
        static string[] ViewerOutput(Action action, int lineCount)
        {
            string path = Path.GetTempFileName();
            // dup(1) keeps the real stdout; flags are O_WRONLY|O_CREAT|O_TRUNC and 420 is mode
            // 0644 in octal.
            int saved = dup(1), fd = open(path, 1 | 64 | 512 /* O_WRONLY | O_CREAT | O_TRUNC */, 420);
            // Descriptor 1 now points at the file and is inherited by the child; the extra
            // descriptor is closed because fd 1 already holds the file open.
            dup2(fd, 1);
            close(fd);
            // finally restores stdout even if the action or its assertion throws.
            try { action(); }
            finally { dup2(saved, 1); close(saved); }
            string[] lines = new string[0];
            // At most 300 polls 100 ms apart, so about 30 s; on timeout the partial lines are
            // returned and the later assertion fails.
            for (int i = 0; i < 300 && lines.Length < lineCount; i++, Thread.Sleep(100))
                lines = File.ReadAllLines(path);
            File.Delete(path);
            return lines;
        }
    }

    public class RuleTests
    {
        [Fact]
        public void RunParamsDecodeAndEncode()
        {
            // "HelpFileName" with no '=' leaves it null, an upper-cased name still matches, and
            // the value is split at the first '=' only, keeping "a=b".
            var p = HVRunParams.DecodeFromHCA(new Dictionary<string, List<string>>
            {
                { HelpRequestTests.Keyword, new List<string> { "HelpFileName", "OPENTOPICURI=hvarc://a=b", "TopicAllowJSFiles=False" } },
            });
            Assert.Null(p.HelpFileName);
            Assert.Equal("hvarc://a=b", p.OpenTopicUri);
            Assert.False(p.TopicAllowJSFiles);

            var attributes = new Dictionary<string, List<string>> { { "keyword", new List<string> { "System.String" } } };
            // Encoding leaves the vendor key as the only key, so the existing "keyword" entry is
            // gone.
            p.EncodeToHCA(attributes);
            Assert.Equal(new[] { HelpRequestTests.Keyword }, attributes.Keys);
            Assert.Empty(new HVRunParams().GetAsHCA());

            var all = new HVRunParams
            {
                HelpFileName = "guide.hvarc", TopicHiddenClasses = "nav", TopicHiddenIds = "footer", OpenTopicId = "intro",
                OpenTopicUri = "hvarc://guide/intro.html", SelectContentsNode = true, TopicAllowJSFiles = false,
            };
            // A full round trip through the attribute form must give back every property.
            var back = HVRunParams.DecodeFromHCA(all.GetAsHCA());
            Assert.Equal(
                new object[] { all.HelpFileName, all.TopicHiddenClasses, all.TopicHiddenIds, all.OpenTopicId, all.OpenTopicUri, true, false },
                new object[] { back.HelpFileName, back.TopicHiddenClasses, back.TopicHiddenIds, back.OpenTopicId, back.OpenTopicUri, back.SelectContentsNode, back.TopicAllowJSFiles });
        }

        [Fact]
        public void LowerKeysMergesKeysThatDifferInCase()
        {
            // Keys differing only in case merge under the lower-case form, with values
            // concatenated in insertion order.
            var lowered = CommonUtils.LowerKeysInHCA(new Dictionary<string, List<string>>
            {
                { "Keyword", new List<string> { "a" } },
                { "KEYWORD", new List<string> { "b" } },
                { "DevLang", new List<string> { "csharp" } },
            });
            Assert.Equal(new[] { "keyword", "devlang" }, lowered.Keys);
            Assert.Equal(new[] { "a", "b" }, lowered["keyword"]);
        }

        [Fact]
        public void JobDoneAndPixelValueRules()
        {
            // A total of zero counts as done.
            Assert.True(new HVJobStatusInfo { JobTotalCount = 0 }.JobDone);
            var job = new HVJobStatusInfo { JobDoneCount = 1, JobTotalCount = 3 };
            Assert.False(job.JobDone);
            job.JobDoneCount = 3;
            // The setter does not change the result: JobDone still follows the counts, which stay
            // 3 of 3.
            job.JobDone = false;
            Assert.True(job.JobDone);
            Assert.Equal(3, job.JobDoneCount);

            var kinds = new[] { HVHtmlNodeDimensionKind.Empty, HVHtmlNodeDimensionKind.IntValue, HVHtmlNodeDimensionKind.Px,
                HVHtmlNodeDimensionKind.InvalidPx, HVHtmlNodeDimensionKind.Percent, HVHtmlNodeDimensionKind.Other };
            // Only IntValue and Px report a pixel value.
            Assert.Equal(new[] { false, true, true, false, false, false }, kinds.Select(kind => new HVHtmlNodeDimension { Kind = kind }.HasPixelValue));
        }
    }
}
