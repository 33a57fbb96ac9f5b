/*
 * Tests assorted Atom.Core helpers: logging to the console and to a text file, reading enum
 * attributes, parsing strings to enums, merging dictionaries, and validating and splitting
 * credentials.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Atom.Core;
using Atom.Core.Diagnostics;
using Atom.Core.Helpers;
using Atom.Core.Models;
using Xunit;

namespace Atom.Tests.AtomCore
{
    public class HelpersTests
    {
        /// <summary>
        /// Only Red has a Description, so Blue covers the case where the attribute is absent.
        /// </summary>
        enum Colour
        {
            [Description("Bright red")] Red,
            Blue,
        }

        [Fact]
        public void Log_lines_go_to_the_console_and_to_the_file()
        {
            // The log path sits in a new directory that does not exist yet, so the logger has to
            // create it.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "log");
            var console = new StringWriter();
            var previous = Console.Out;
            // Console output is captured and restored in finally so that later tests still write
            // to the real console.
            Console.SetOut(console);
            try
            {
                // The third argument decides whether the line is also echoed to the console, so
                // only the warning shows up there.
                Log.Warning(file, "disk almost full", true, false);
                Log.CriticalError(file, "disk full", false, false);
            }
            finally
            {
                Console.SetOut(previous);
            }

            Assert.Contains("Warning: disk almost full", console.ToString());
            Assert.DoesNotContain("Critical Error", console.ToString());
            // Lines are written to the path with ".txt" appended, holding the bare messages
            // without their "Warning:" prefix.
            Assert.Equal(new[] { "disk almost full", "disk full" }, File.ReadAllLines(file + ".txt"));
            Directory.Delete(Path.GetDirectoryName(file), true);
        }

        [Fact]
        public void Enum_and_dictionary_helpers()
        {
            Assert.Equal("Bright red", Colour.Red.GetAttributeOfType<DescriptionAttribute>().Description);
            Assert.Null(Colour.Blue.GetAttributeOfType<DescriptionAttribute>());
            // Parsing ignores case, and an unknown name raises AtomCoreException wrapping the
            // ArgumentException.
            Assert.Equal(Colour.Blue, "blue".ToEnum<Colour>());
            var error = Assert.Throws<AtomCoreException>(() => "green".ToEnum<Colour>());
            Assert.IsType<ArgumentException>(error.InnerException);

            var source = new Dictionary<string, int> { ["a"] = 1 };
            // Keys already present are kept unless overwrite is true, so "a" stays 1 while "b" is
            // added.
            source.AddRange(new Dictionary<string, int> { ["a"] = 2, ["b"] = 3 });
            Assert.Equal(new Dictionary<string, int> { ["a"] = 1, ["b"] = 3 }, source);
            source.AddRange(new Dictionary<string, int> { ["a"] = 2 }, overwrite: true);
            Assert.Equal(2, source["a"]);
        }

        [Fact]
        public void Credentials_split_a_long_combined_string_and_refuse_too_long_ones()
        {
            var combined = new string('p', 10) + new string('u', 30);
            // A 40-character string with no second value is split by Validate: the last 30
            // characters become the username and the first 10 the password.
            var credentials = new Credentials(combined, null);
            credentials.Validate();
            Assert.Equal(new string('u', 30), credentials._username);
            Assert.Equal(new string('p', 10), credentials._password);

            var shortOne = new Credentials("user", null);
            shortOne.Validate();
            // A short string with no second value is kept whole as the password.
            Assert.Equal("user", shortOne._password);

            // 256 characters are accepted and 257 are not; ParamName shows which field failed.
            Assert.Equal("Password", Assert.Throws<ArgumentException>(() => new Credentials("user", new string('x', 257)).Validate()).ParamName);
            Assert.Equal("Username", Assert.Throws<ArgumentException>(() => new Credentials(new string('u', 300), new string('x', 256)).Validate()).ParamName);
        }
    }
}
