/*
 * Shows trace output in a WinForms text box and can be placed on a form as a designer component.
 * Each Trace or Write call checks the filter, builds the message text, queues the current indent
 * width in spaces, then hands the text to WriteToTextbox. Called off the text box's thread, that
 * method posts itself to the captured synchronization context. On the owning thread it either
 * appends colored text to a rich text box and indents the new paragraph by pixel width through
 * WriteIndent, or starts lines with spaces in a plain text box. The indent queue is the state
 * shared by the calling path and the writing path, and each queued width belongs to the message
 * written right after it is queued.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Concurrent;
using System.Threading;

namespace Ralveto.Components
{
    /// <summary>
    /// A tracelistener to write on Textbox or richtextbox
    /// </summary>
    public sealed class TextBoxTraceListener : TraceListener, IComponent
    {
        // Needed when writing from thread that doesnt own textbox
        private SynchronizationContext syncContext;
        /// <summary>
        /// Each trace call enqueues IndentLevel*IndentSize before writing, and WriteIndent (or the
        /// plain text box write) dequeues one value per message. Values therefore stay in message
        /// order even when the write is posted to another thread.
        /// </summary>
        private ConcurrentQueue<int> indentSzQueue; // thread safe indentQueue

        /// <summary>
        /// Sets the default colors and captures the constructing thread's synchronization context,
        /// which WriteToTextbox posts to when a trace call arrives from another thread.
        /// </summary>
        public TextBoxTraceListener()
            : base()
        {
            this.indentSzQueue = new ConcurrentQueue<int>();
            this.syncContext = SynchronizationContext.Current;
            // NeedIndent is read only in WriteToTextbox's rich text box branch, where it decides
            // whether the new text gets a pixel indent.
            this.NeedIndent = true; // supported
            ErrorColor = Color.Red;
            WarningColor = Color.DarkOrange;
            VerboseColor = Color.Blue;

        }

        /// <summary>
        /// Adding the listener to the container means disposing the container also disposes this
        /// listener, which raises Disposed.
        /// </summary>
        public TextBoxTraceListener(IContainer container)
          : this()
        {
            container.Add(this);
        }


        [Browsable(false)]
        public System.ComponentModel.ISite Site { get; set; }

        /// <summary>
        /// These base members are declared again only to hide them from the property grid and keep
        /// the designer from serializing them; get and set pass straight through to the base.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new TraceFilter Filter
        {
            get { return base.Filter; }
            set { base.Filter = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new StringDictionary Attributes
        {
            get { return base.Attributes; }
        }

        /// <summary>
        /// Returning false tells Trace to call this listener under a lock rather than concurrently.
        /// </summary>
        [Browsable(false)]
        public override bool IsThreadSafe
        {
            get { return false; }
        }

        [Browsable(false)]
        [DefaultValue(TraceOptions.None)]
        public new TraceOptions TraceOutputOptions
        {
            get { return base.TraceOutputOptions; }
            set { base.TraceOutputOptions = value; }
        }


        /// <summary>
        /// While this is null, every Trace and Write override returns without output; Close sets it
        /// back to null.
        /// </summary>
        [DefaultValue(null)]
        [Browsable(true)]
        public TextBoxBase TextBox { get; set; }

        [Browsable(true)]
        [DefaultValue("")]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        /// <summary>
        /// IndentLevel times IndentSize is the number of spaces queued for each message, e.g. level
        /// 2 and size 4 give 8.
        /// </summary>
        [Browsable(true)]
        [DefaultValue(4)]
        public new int IndentSize
        {
            get { return base.IndentSize; }
            set { base.IndentSize = value; }
        }

        [Browsable(true)]
        [DefaultValue(0)]
        public new int IndentLevel
        {
            get { return base.IndentLevel; }
            set { base.IndentLevel = value; }
        }
        /// <summary>
        /// Colors for Error, Warning and Verbose events in a rich text box; every other event type
        /// uses the text box's ForeColor.
        /// </summary>
        [Browsable(true)]
        [DefaultValue(typeof(Color), "Red")]
        public Color ErrorColor { get; set; }
        [Browsable(true)]
        [DefaultValue(typeof(Color), "DarkOrange")]
        public Color WarningColor { get; set; }
        [Browsable(true)]
        [DefaultValue(typeof(Color), "Blue")]
        public Color VerboseColor { get; set; }

        public event EventHandler Disposed;

        /// <summary>
        /// Disposed is raised after base disposal and only when disposing explicitly, which is what
        /// a component container relies on.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                if (Disposed != null) Disposed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the pixel indent of the current rich text box selection to the on-screen width of
        /// the message's queued number of spaces in the text box font; an empty queue gives zero
        /// spaces and no indent.
        /// </summary>
        protected override void WriteIndent()
        {
            int indentSize;
            indentSzQueue.TryDequeue(out indentSize);
            string strIdent = new string(' ', indentSize);
            // MeasureTrailingSpaces is needed because the string is all spaces, which would
            // otherwise measure as nearly zero width.
            using (var graphics = TextBox.CreateGraphics())
            using (var sf = new StringFormat(StringFormatFlags.MeasureTrailingSpaces))
            {
                var s = graphics.Save();
                // Pixels match the unit that SelectionIndent takes.
                graphics.PageUnit = GraphicsUnit.Pixel;
                //we use the TextBox font 
                var sizeInPixel = graphics.MeasureString(strIdent, TextBox.Font,
                                                               (TextBox.ClientRectangle.Width - 10), sf);
                var sizedWidthInPixels = sizeInPixel.Width;
                (TextBox as RichTextBox).SelectionIndent = (int)sizedWidthInPixels;
                graphics.Restore(s);
            }
        }


        /// <summary>
        /// Appends one message on the text box's owning thread, colored by event type for a rich
        /// text box; if the text box has already been disposed, the write is dropped without an
        /// exception.
        /// </summary>
        private void WriteToTextbox(TraceEventType eventType, string msg)
        {
            // Returns before any dequeue, so a null or empty message consumes no indent.
            if (string.IsNullOrEmpty(msg))
                return;
            // Off the owning thread, the same call is re-posted and repeats on the UI thread. The
            // message's indent is taken now and queued again when the post runs, so a message
            // written on the UI thread in between cannot take it.
            if (TextBox.InvokeRequired)
            {
                int indentSize;
                indentSzQueue.TryDequeue(out indentSize);
                syncContext.Post(param => { indentSzQueue.Enqueue(indentSize); WriteToTextbox(eventType, msg); }, null);
                return;
            }
            try
            {
                //paint according to trace type
                if (TextBox is RichTextBox)
                {
                    RichTextBox rtbox = (TextBox as RichTextBox);
                    // Text end before appending, so that only the new text is selected for
                    // indenting; the caret goes there so the previous message is not replaced.
                    int initialEndLine = rtbox.Text.Length;
                    rtbox.Select(initialEndLine, 0);
                    // The color is set on the empty selection before SelectedText inserts, so the
                    // inserted text takes that color.
                    rtbox.SelectionColor = eventType == TraceEventType.Error ? ErrorColor :
                                           eventType == TraceEventType.Warning ? WarningColor :
                                           eventType == TraceEventType.Verbose ? VerboseColor : TextBox.ForeColor;
                    rtbox.SelectedText = msg;
                    if (NeedIndent)
                    {
                        // Selects exactly the appended text, e.g. with 100 characters before and
                        // 30 appended this is Select(100, 30), so WriteIndent indents only the new
                        // lines.
                        rtbox.Select(initialEndLine, rtbox.Text.Length - initialEndLine);
                        WriteIndent();
                    }
                }
                else
                {
                    //text box
                    StringBuilder indentString = new StringBuilder(2 * msg.Length);
                    // A plain text box cannot indent by pixels, so spaces start each line of the message.
                    // With level 1 and size 4, four spaces start its first line and follow every line
                    // break but the final one, which leaves the next message unindented. The message's
                    // queued indent is taken here, as WriteIndent does for a rich text box.
                    int indentSize;
                    indentSzQueue.TryDequeue(out indentSize);
                    string indent = new string(' ', indentSize);
                    indentString.Append(indent).Append(msg).
                                 Replace(Environment.NewLine, Environment.NewLine + indent, indent.Length, msg.Length - 1);
                    TextBox.AppendText(indentString.ToString());
                }
            }
            catch (ObjectDisposedException) { }
        }


        /// <summary>
        /// Appends one indented Name=value line for each TraceOutputOptions flag that is set, in a
        /// fixed order; with ProcessId and ThreadId set, the message gets two extra lines.
        /// </summary>
        private void AppendEventCache(StringBuilder strBuilder, TraceEventCache eventCache)
        {
            if ((TraceOutputOptions & TraceOptions.ProcessId) == TraceOptions.ProcessId)
            {
                strBuilder.AppendFormat("    ProcessId={0}\r\n", eventCache.ProcessId);
            }

            if ((TraceOutputOptions & TraceOptions.LogicalOperationStack) == TraceOptions.LogicalOperationStack)
            {
                strBuilder.AppendFormat("    LogicalOperationStack={0}\r\n",
                    eventCache.LogicalOperationStack);
            }

            if ((TraceOutputOptions & TraceOptions.ThreadId) == TraceOptions.ThreadId)
            {
                strBuilder.AppendFormat("    ThreadId={0}\r\n", eventCache.ThreadId);
            }

            if ((TraceOutputOptions & TraceOptions.DateTime) == TraceOptions.DateTime)
            {
                strBuilder.AppendFormat("    DateTime={0}\r\n", eventCache.DateTime);
            }

            if ((TraceOutputOptions & TraceOptions.Timestamp) == TraceOptions.Timestamp)
            {
                strBuilder.AppendFormat("    Timestamp={0}\r\n", eventCache.Timestamp);
            }

            if ((TraceOutputOptions & TraceOptions.Callstack) == TraceOptions.Callstack)
            {
                strBuilder.AppendFormat("    Callstack={0}\r\n", eventCache.Callstack);
            }
        }

        /// <summary>
        /// Writes the header line "source (type) - id: data", e.g. "Cam (Error) - 3: lost" in
        /// ErrorColor, followed by the event-cache lines.
        /// </summary>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            // With no Filter set every event passes; the filter is given the data object and no
            // message.
            bool tracefilter = Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null);

            if (TextBox == null || !tracefilter)
            {
                return;
            }
            var sb = new StringBuilder(5000);

            sb.AppendFormat("{0} ({1}) - {2}: {3}\r\n", source, eventType, id, data);
            AppendEventCache(sb, eventCache);
            // The indent is queued immediately before the write so that it belongs to this
            // message.
            indentSzQueue.Enqueue((IndentLevel * IndentSize));
            this.WriteToTextbox(eventType, sb.ToString());

        }
        /// <summary>
        /// Items after the first are joined with ", ", e.g. data {1, 2, 3} gives "1, 2, 3".
        /// </summary>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {

            bool tracefilter = Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, data);

            if (TextBox == null || !tracefilter)
            {
                return;
            }

            var sb = new StringBuilder(5000);
            // An empty data array leaves the header without data.
            sb.AppendFormat("{0} ({1}) - {2}: {3}", source, eventType, id, data.Length > 0 ? data[0] : null);
            for (int i = 1; i < data.Length; i++)
                sb.Append(", ").Append(data[i]);

            sb.AppendLine();
            AppendEventCache(sb, eventCache);
            indentSzQueue.Enqueue((IndentLevel * IndentSize));
            this.WriteToTextbox(eventType, sb.ToString());

        }


        /// <summary>
        /// Writes only the header line, without a data part, plus the event-cache lines.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {

            bool tracefilter = Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, null);

            if (TextBox == null || !tracefilter)
            {
                return;
            }
            var sb = new StringBuilder(1000);
            sb.AppendFormat("{0} ({1}) - {2}:\r\n", source, eventType, id);
            AppendEventCache(sb, eventCache);
            indentSzQueue.Enqueue((IndentLevel * IndentSize));
            this.WriteToTextbox(eventType, sb.ToString());

        }

        /// <summary>
        /// Writes the message as given plus a newline, with no header and no event-cache lines.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {

            bool tracefilter = Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null);
            if (TextBox == null || !tracefilter)
            {
                return;
            }
            indentSzQueue.Enqueue((IndentLevel * IndentSize));
            this.WriteToTextbox(eventType, message + Environment.NewLine);

        }


        /// <summary>
        /// Like the message overload, writes only the formatted text and a newline, without a
        /// header or event-cache lines.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            bool tracefilter = Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null);
            if (TextBox == null || !tracefilter)
            {
                return;
            }

            // Formatting happens here, on the caller's thread, before any post; the indent is
            // queued only once it has succeeded.
            string formatsString = string.Format(format, args);
            indentSzQueue.Enqueue((IndentLevel * IndentSize));
            this.WriteToTextbox(eventType, (formatsString + Environment.NewLine));

        }



        /// <summary>
        /// Every Write and WriteLine overload ends here, so this is their single place to queue an
        /// indent; their text uses Information coloring, which is the text box's ForeColor.
        /// </summary>
        public override void Write(string message)
        {
            // An empty message writes nothing, so it queues no indent either.
            if (TextBox != null && !string.IsNullOrEmpty(message))
            {
                indentSzQueue.Enqueue((IndentLevel * IndentSize));
                this.WriteToTextbox(TraceEventType.Information, message);
            }
        }


        /// <summary>
        /// Convert.ToString turns null into an empty string, which Write then skips.
        /// </summary>
        public override void Write(object o)
        {
            this.Write(Convert.ToString(o));
        }

        /// <summary>
        /// Builds "category: message", e.g. "Grab: done"; a null message gives just "Grab: ".
        /// </summary>
        public override void Write(string message, string category)
        {
            const string seperator = ": ";
            // As in the base listener, a null category writes the message alone.
            if (category == null)
            {
                this.Write(message);
                return;
            }
            StringBuilder strBuilder = new StringBuilder(category.Length + (seperator.Length) + (message ?? string.Empty).Length);
            strBuilder.Append(category);
            strBuilder.Append(seperator);
            strBuilder.Append(message);
            this.Write(strBuilder.ToString());
        }

        public override void Write(object o, string category)
        {
            this.Write(Convert.ToString(o), category);
        }

        /// <summary>
        /// The newline is part of the single written string, so the line and its break share one
        /// queued indent.
        /// </summary>
        public override void WriteLine(string message)
        {
            this.Write(message + Environment.NewLine);
        }

        public override void WriteLine(object o)
        {
            this.WriteLine(Convert.ToString(o));
        }
        /// <summary>
        /// Passes the builder to Write(object), which converts it back into the "category: message"
        /// line with its newline.
        /// </summary>
        public override void WriteLine(string message, string category)
        {
            const string seperator = ": ";
            if (category == null)
            {
                this.WriteLine(message);
                return;
            }
            StringBuilder strBuilder = new StringBuilder(category.Length + (seperator.Length) + (message ?? string.Empty).Length + Environment.NewLine.Length);
            strBuilder.Append(category);
            strBuilder.Append(seperator);
            strBuilder.AppendLine(message);
            this.Write(strBuilder);
        }

        /// <summary>
        /// The base implementation builds the "category: message" text and calls this class's
        /// WriteLine(string) with it.
        /// </summary>
        public override void WriteLine(object o, string category)
        {
            base.WriteLine(Convert.ToString(o), category);
        }


        /// <summary>
        /// Closes the Output stream so that it no longer writes the diagnostic output.
        /// </summary>       
        public override void Close()
        {
            // Clearing TextBox makes every later Trace and Write call return without output.
            TextBox = null;
            base.Close();
        }
    }
}
