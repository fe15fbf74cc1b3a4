/*
 * Checks that TextBoxTraceListener writes trace output into a RichTextBox or a multiline TextBox.
 * Only the message text of each event is written, one per line, and the listener's filter,
 * indentation and Close are honoured.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Ralveto.Components;
using Xunit;

namespace Ralveto.Tests
{
    /// <summary>
    /// Sharing a collection with the other control tests keeps xUnit from running them in parallel.
    /// </summary>
    [Collection("Ralveto controls")]
    public class TextBoxTraceListenerTests
    {
        static TraceSource Source(TraceListener listener)
        {
            var source = new TraceSource("Ralveto.Tests", SourceLevels.All);
            // Removing the default listener sends events to the listener under test alone.
            source.Listeners.Clear();
            source.Listeners.Add(listener);
            return source;
        }

        // Traced events are appended to a rich text box (Mono does not colour text inserted at an empty selection).
        [Fact]
        public void TracedEventsAppearInTheRichTextBox()
        {
            using (var box = new RichTextBox())
            using (var listener = new TextBoxTraceListener { TextBox = box })
            {
                var source = Source(listener);
                source.TraceEvent(TraceEventType.Error, 3, "lost {0}", "frame");
                source.TraceEvent(TraceEventType.Information, 0, "started");
                // The event type and id do not appear, the format arguments are filled in, and the
                // rich text box's lines end in "\n".
                Assert.Equal("lost frame\nstarted\n", box.Text);
            }
        }

        [Fact]
        public void PlainTextBoxIndentsFilteredAndClosedTraces()
        {
            using (var box = new TextBox { Multiline = true })
            using (var listener = new TextBoxTraceListener { TextBox = box })
            {
                var source = Source(listener);
                listener.Filter = new EventTypeFilter(SourceLevels.Warning);
                source.TraceEvent(TraceEventType.Information, 0, "dropped");
                source.TraceEvent(TraceEventType.Warning, 1, "kept");
                listener.IndentLevel = 1;
                // With IndentLevel 1, every line of a multi-line message gets four spaces, the
                // default indent size.
                listener.WriteLine("a" + Environment.NewLine + "b");
                listener.Close();
                // After Close nothing more is written, and the Warning filter dropped the earlier
                // Information event.
                source.TraceEvent(TraceEventType.Error, 2, "after close");
                Assert.Equal(string.Join(Environment.NewLine, "kept", "    a", "    b", ""), box.Text);
            }
        }

        [Fact]
        public void PlainTextBoxIndentsOnlyTheIndentedMessage()
        {
            using (var box = new TextBox { Multiline = true })
            using (var listener = new TextBoxTraceListener { TextBox = box })
            {
                listener.WriteLine("one");
                listener.IndentLevel = 1;
                listener.WriteLine("two");
                listener.IndentLevel = 0;
                listener.WriteLine("three");
                // Indentation follows IndentLevel at the moment of each write, and setting it back
                // to 0 removes it.
                Assert.Equal(string.Join(Environment.NewLine, "one", "    two", "three", ""), box.Text);
            }
        }
    }
}
