/*
 * Tests DelimitedFile and DelimitedStream, which use an enum's attributes to locate columns by
 * their header text, convert each field to a declared type, and write rows back as
 * semicolon-separated text to a file or to an in-memory byte array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Atom.Core;
using Xunit;

namespace Atom.Tests.AtomCore
{
    public class DelimitedFileTests
    {
        /// <summary>
        /// Description gives the header text that is matched, and DefaultValue gives the type each
        /// field is converted to.
        /// </summary>
        public enum PriceColumn
        {
            [Description("Name"), DefaultValue(typeof(string))] Name,
            [Description("Price"), DefaultValue(typeof(double))] Price,
            [Description("Count"), DefaultValue(typeof(int))] Count,
        }

        [Fact]
        public void A_file_is_read_by_its_header_descriptions_and_written_back()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            // The header order differs from the enum order, "1,5" uses a comma decimal separator,
            // and "n/a" stands for an empty field.
            File.WriteAllText(path, "Count;Name;Price\n3;apple;1,5\nn/a;pear;2\n");
            try
            {
                var file = new DelimitedFile<PriceColumn> { FilePath = path, EmptyValue = "n/a" };
                List<object[]> data = file.Read();

                Assert.True(file.IsColMappingFound);
                // ColMapping gives each column's index in the file, so Name, the second header, is
                // at index 1.
                Assert.Equal(1, file.ColMapping[PriceColumn.Name]);
                // Rows keep the file's column order, and data[1] is the first line after the
                // header.
                Assert.Equal(new object[] { 3, "apple", 1.5 }, data[1]);
                // A field equal to EmptyValue becomes null, and "2" is converted to the double
                // 2.0.
                Assert.Equal(new object[] { null, "pear", 2.0 }, data[2]);

                Assert.True(file.Write(new List<object[]> { new object[] { "Count", "Name", "Price" } }, data));
                // Header rows come from the first argument and data[0] is not written; each field
                // is followed by ';', doubles use a point, and null becomes an empty field.
                Assert.Equal(new[] { "Count;Name;Price;", "3;apple;1.5;", ";pear;2;" }, File.ReadAllLines(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Raw_data_is_read_and_written_back_whatever_its_new_length()
        {
            var stream = new DelimitedStream<PriceColumn> { RawData = Encoding.ASCII.GetBytes("Count;Name;Price\n3;apple;1,5\n") };
            List<object[]> data = stream.Read();

            Assert.True(stream.Write(new List<object[]>(), data));
            // RawData is replaced by the newly written content, so a shorter result leaves no old
            // bytes behind.
            Assert.Equal("3;apple;1.5;", Encoding.ASCII.GetString(stream.RawData).Trim());
            Assert.True(stream.Write(new List<object[]>(), new List<object[]> { data[0], data[1], data[1] }));
            Assert.Equal(new[] { "3;apple;1.5;", "3;apple;1.5;" }, Encoding.ASCII.GetString(stream.RawData).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void A_file_with_another_extension_is_refused()
        {
            var path = Path.GetTempFileName();
            try
            {
                var file = new DelimitedFile<PriceColumn> { FilePath = path };
                // A temporary file's extension is rejected before any content is read.
                var error = Assert.Throws<ApplicationException>(() => file.Read());
                Assert.Contains("invalid file extension", error.Message);
                // With no FilePath set, Read also throws.
                Assert.Throws<ApplicationException>(() => new DelimitedFile<PriceColumn>().Read());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
