/*
 * Exercises the file, URL, PIN, version, hashing and e-mail helpers from Silhouette.Common with
 * small inputs and known outputs. Tests that touch the disk or static settings create their own
 * temporary files and restore everything in finally blocks.
 */
using System;
using System.IO;
using System.Net.Mail;
using Silhouette.Common.M2;
using Silhouette.Common.Util;
using Xunit;

namespace Silhouette.Common.Tests
{
    public class UtilTests
    {
        [Fact]
        public void CreateUniqueFilePath_numbers_names_that_exist_or_are_taken()
        {
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            try
            {
                File.WriteAllText(Path.Combine(directory, "report.pdf"), string.Empty);

                // report.pdf already exists in the folder, so the first numbered name, report_1,
                // is returned with the full path.
                Assert.Equal(Path.Combine(directory, "report_1.pdf"), FileUtil.CreateUniqueFilePath(directory, "report", "pdf"));
                // The colon becomes an underscore, and the predicate answers whether a name is
                // taken. a_b.pdf and a_b_1.pdf are taken and a_b_2.pdf is not, so a_b_2.pdf is
                // returned, without a folder because none was given.
                Assert.Equal("a_b_2.pdf", FileUtil.CreateUniqueFilePath(null, "a:b", "pdf", name => name != "a_b_2.pdf"));
                Assert.Equal(string.Empty, FileUtil.CreateFileName(string.Empty, "pdf"));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void ClearTemporaryFiles_leaves_the_system_temp_directory_alone()
        {
            var previous = FileUtil.TemporaryFilePath;
            var unrelated = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(unrelated, "other application");
            try
            {
                // Pointing the temporary path at the system temp folder must not make
                // ClearTemporaryFiles delete files that other programs put there.
                FileUtil.TemporaryFilePath = Path.GetTempPath();
                FileUtil.ClearTemporaryFiles();

                Assert.True(File.Exists(unrelated));
            }
            finally
            {
                FileUtil.TemporaryFilePath = previous;
                File.Delete(unrelated);
            }
        }

        [Fact]
        public void GetFileSize_picks_the_largest_unit_that_keeps_the_value_at_least_one()
        {
            Assert.Equal("0 Bytes", FileUtil.GetFileSize(0L));
            Assert.Equal("1023 Bytes", FileUtil.GetFileSize(1023L));
            // 1536 is 1.5 times 1024, so KB is the largest unit that keeps the value at least one.
            // Building the expected text with string.Format matches the current culture's decimal
            // separator.
            Assert.Equal(string.Format("{0:0.00} KB", 1.5), FileUtil.GetFileSize(1536L));
            Assert.Equal(string.Format("{0:0.00} GB", 2.0), FileUtil.GetFileSize(2L * 1073741824L));
            // A negative size with the Bytes unit is shown as zero bytes.
            Assert.Equal("0 Bytes", FileUtil.GetFileSize(-5L, FileUtil.FileSizeType.Bytes));
        }

        [Fact]
        public void JoinUrl_appends_to_the_base_path_unless_the_part_is_rooted()
        {
            Assert.Equal("http://host/app/api/x", HttpUtil.JoinUrl("http://host/app", "api/x"));
            // A part starting with a slash replaces the base path, keeping only the scheme and
            // host.
            Assert.Equal("http://host/api/x", HttpUtil.JoinUrl("http://host/app/", "/api/x"));
            // Without a base, the part is returned trimmed.
            Assert.Equal("api/x", HttpUtil.JoinUrl(null, " api/x "));
        }

        [Fact]
        public void Pin_parses_six_letters_or_digits_in_upper_case()
        {
            // Parsing trims spaces and upper-cases letters, and the explicit string conversion
            // gives the text back.
            Assert.True(Pin.TryParse(" abc123 ", out var pin));
            Assert.Equal("ABC123", (string)pin);
            Assert.Equal(new Pin("ABC123"), pin);
            // Five characters are too few, and the out value is set to null when parsing fails.
            Assert.False(Pin.TryParse("ABC12", out pin));
            Assert.Null(pin);
            // The constructor does not upper-case its input, so lower-case letters are refused.
            Assert.Throws<ArgumentException>(() => new Pin("abc123"));
        }

        [Fact]
        public void M2PatchVersion_reads_base_and_patch_dates_with_or_without_a_prefix()
        {
            // The text is an optional M2- prefix followed by a base stamp and a patch stamp. Each
            // stamp has fourteen digits, read as year, month, day, hour, minute and second.
            var version = new M2PatchVersion("M2-20190312104500-20200101000000");

            Assert.Equal("20190312104500", version.Base);
            Assert.Equal(new DateTime(2019, 3, 12, 10, 45, 0), version.BaseDate);
            Assert.Equal(new DateTime(2020, 1, 1), version.PatchDate);
            // Building a version from the two parts and parsing the joined text give equal
            // versions.
            Assert.True(new M2PatchVersion("20190312104500", "20200101000000") == new M2PatchVersion("20190312104500-20200101000000"));
            // A missing patch part, or a base that is not fourteen digits long, raises a
            // FormatException.
            Assert.Throws<FormatException>(() => new M2PatchVersion("20190312104500"));
            Assert.Throws<FormatException>(() => new M2PatchVersion("2019-20200101000000"));
        }

        [Fact]
        public void Star2Util_hashes_the_file_contents_as_lowercase_md5_hex()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cab");
            // The file holds the ASCII text abc, and the expected value is its MD5 digest in
            // lowercase hex.
            File.WriteAllText(file, "abc");
            try
            {
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Star2Util.CalculateMd5HashOfFileContents(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Emailer_is_joined_up_to_the_smtp_server_and_reports_when_none_answers()
        {
            var message = Emailer.CreateMailMessage("from@example.com", new[] { "to@example.com" }, "subject");

            // Nothing is expected to answer on port 1 of the local machine, so the failed send
            // must surface as an SmtpException rather than be swallowed.
            Assert.Throws<SmtpException>(() => Emailer.Instance.SendMessage(message, "127.0.0.1", 1, false, "user", "password"));
        }
    }
}
