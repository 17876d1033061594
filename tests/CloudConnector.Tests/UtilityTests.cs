/*
 * Covers the shared utilities: the error line EDTracing writes to its trace file, MutexUtility's
 * helper for running an action inside a mutex, module names taken from resources, and
 * TextUtility's formatting of appended lines, currency amounts and telephone numbers.
 */
using System;
using System.IO;
using System.Threading;
using CloudConnector.Domain;
using CloudConnector.Utilities;
using Xunit;

namespace CloudConnector.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void TracedErrorIsALineOfTheTraceFile()
        {
            using (var folder = new TestFolder())
            {
                EDTracing.SetTracing("trace.txt", folder.Path);
                EDTracing.TraceError("Could not {0}", "launch");

                // FileShare.ReadWrite lets the test read the trace file even while the tracer may
                // still hold it open for writing.
                using (var reader = new StreamReader(new FileStream(Path.Combine(folder.Path, "trace.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // A trace line is comma-separated: the level, a number, a timestamp shaped
                    // 00.00.0000 00:00:00, five empty fields, then the message with its arguments
                    // filled in, ending in a newline.
                    Assert.Matches(@"^Error,\d+,\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d,,,,,Could not launch\r?\n$", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void MutexGivesTheActionsResultAndFalseWhenItThrows()
        {
            Assert.True(MutexUtility.ExecuteInAMutex(() => true, TimeSpan.FromSeconds(5)));
            Assert.False(MutexUtility.ExecuteInAMutex(() => false, TimeSpan.FromSeconds(5)));
            // An exception from the action is caught and turned into false instead of being
            // propagated.
            Assert.False(MutexUtility.ExecuteInAMutex(() => throw new InvalidOperationException(), TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void MutexLetsTheNextCallerInOnceTheActionIsDone()
        {
            // The event makes the second thread start competing only once the first caller is
            // inside the mutex.
            var firstEntered = new ManualResetEvent(false);
            var secondResult = false;
            var second = new Thread(() =>
            {
                firstEntered.WaitOne();
                // Its 5 second timeout is well above the 500 ms the first caller holds the mutex,
                // so it succeeds as long as the mutex is released after the action.
                secondResult = MutexUtility.ExecuteInAMutex(() => true, TimeSpan.FromSeconds(5));
            });
            second.Start();

            Assert.True(MutexUtility.ExecuteInAMutex(() =>
            {
                firstEntered.Set();
                Thread.Sleep(500);
                return true;
            }, TimeSpan.FromSeconds(5)));
            // Joining before reading secondResult ensures the thread's write has completed.
            second.Join();

            Assert.True(secondResult);
        }

        [Fact]
        public void ModuleNamesComeFromTheResources()
        {
            Assert.Equal("Scheduler", new Module { Identifier = ClientModuleIdentifier.Scheduler }.Name);
            // The display name comes from the resources and can differ from the identifier, here
            // by a space.
            Assert.Equal("QuataRen Y", new Module { Identifier = ClientModuleIdentifier.QuataRenY }.Name);
        }

        [Fact]
        public void TextHelpersFormatTheirValues()
        {
            // A null on either side is skipped, and when both are present they are joined with
            // Environment.NewLine.
            Assert.Null(TextUtility.AppendLine(null, null));
            Assert.Equal("b", TextUtility.AppendLine(null, "b"));
            Assert.Equal("a", "a".AppendLine(null));
            Assert.Equal("a" + Environment.NewLine + "b", "a".AppendLine("b"));

            // Amounts are rounded, with an apostrophe as thousands separator and two decimals. A
            // result that rounds to a whole number, such as 0.001 to 0 or 5.999 to 6, is shown
            // without decimals.
            Assert.Equal("1'234'567.50", TextUtility.FormatAsCurrency(1234567.5));
            Assert.Equal("-1'234.25", TextUtility.FormatAsCurrency(-1234.25));
            Assert.Equal("-123.50", TextUtility.FormatAsCurrency(-123.5));
            Assert.Equal("0", TextUtility.FormatAsCurrency(0.001));
            Assert.Equal("0.50", TextUtility.FormatAsCurrency(0.5));
            // The minus sign is kept even when the integer part is zero.
            Assert.Equal("-0.50", TextUtility.FormatAsCurrency(-0.5));
            Assert.Equal("6", TextUtility.FormatAsCurrency(5.999));

            // Ten digits with a dash are regrouped 3-3-2-2, while the international form comes
            // back unchanged.
            Assert.Equal("079 456 45 45", TextUtility.FormatTelefoneNumberForDisplay("079-4564545"));
            Assert.Equal("+41 79 456", TextUtility.FormatTelefoneNumberForDisplay("+41 79 456"));
        }
    }
}
