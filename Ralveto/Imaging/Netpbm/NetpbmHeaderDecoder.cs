/*
 * Parses a Netpbm header one character per FeedInput call, using a state machine in which each
 * State subclass handles a character, writes parsed values straight into the supplied header, and
 * may replace the decoder's current state. Input is read in this order: the magic number, then
 * whitespace and comments, then three decimal fields (width, height, maximum intensity).
 * FoundValidHeader turns true at the delimiter after the maximum intensity, or at the end of a
 * comment that directly follows it; the decoder does not stop by itself, so that flag marks where
 * the header ends. Malformed input throws FormatException.
 */
using System;
using System.Linq;
using System.Text;

namespace Ralveto.Imaging.Netpbm
{
    internal class NetpbmHeaderDecoder
    {
        private State state;
        private INetpbmHeader header;
        private char binMagicNumber;
        private char asciiMagicNumber;
        /// <summary>
        /// Tracks which numeric field the next parsed number fills; it starts at its default value,
        /// Width, and cycles Width, Height, MaxIntensity, then back to Width.
        /// </summary>
        private AsciiHeaderEntry whatToFecth;

        public NetpbmHeaderDecoder(INetpbmHeader header, char binMagicNumber, char asciiMagicNumber)
        {
            this.state = new MagicNumberState(this);
            this.header = header;
            this.binMagicNumber = binMagicNumber;
            this.asciiMagicNumber = asciiMagicNumber;
        }
        
        public bool FoundValidHeader { get; private set; }

        public void FeedInput(char c)
        {
            // Delegates to whichever state is current; states assign context.state themselves, so
            // the following character goes to the new state.
            this.state.TryHandle(c);
        }

        /// <summary>
        /// Each state keeps the decoder so it can write header fields and switch the decoder to the
        /// next state.
        /// </summary>
        internal abstract class State
        {
            protected NetpbmHeaderDecoder context;

            public abstract void TryHandle(char c);

            protected State(NetpbmHeaderDecoder context)
            {
                this.context = context;
            }
        }

        private class MagicNumberState : State
        {
            private bool checkForLetter = true;

            public MagicNumberState(NetpbmHeaderDecoder context)
                : base(context)
            {}

            public override void TryHandle(char c)
            {
                // A single leading 'P' is skipped, and after that only one of the two expected
                // magic digits is accepted. With '5' as the binary magic number, "P5" stores '5'
                // and moves on, while "P7" throws.
                if (this.checkForLetter && c == 'P')
                {
                    this.checkForLetter = false;
                    return;
                }
                if (c == base.context.binMagicNumber || c == base.context.asciiMagicNumber)
                {
                    base.context.header.MagicNumber = c;
                    base.context.state = new WhiteSpaceFilteringState(base.context);
                    return;
                }
                else
                    throw new FormatException("Invalid magic number.");
            }
        }

        private class WhiteSpaceFilteringState : State
        {
            private StringBuilder strBuilder = new StringBuilder();

            public WhiteSpaceFilteringState(NetpbmHeaderDecoder context)
                : base(context)
            {}

            public override void TryHandle(char c)
            {
                // Between fields, '#' opens a comment, whitespace is skipped, and a digit starts a
                // number; that digit is handed to the new state so it is not lost.
                if (c == '#') {
                    base.context.state = new FetchCommentState(base.context);
                    return;
                } else if (char.IsWhiteSpace(c)) {
                    return;
                } else if (char.IsDigit(c)) {
                    base.context.state = new AsciiDecodingState(base.context, c);
                    return;
                }
                else
                    throw new FormatException("Corrupted header data. A whitespace or # character was expected");
            }
        }

        private class FetchCommentState : State
        {
            private bool isLastComment;
            private StringBuilder strBuilder = new StringBuilder();

            public FetchCommentState(NetpbmHeaderDecoder context)
                : base(context)
            {}

            public FetchCommentState(NetpbmHeaderDecoder context, bool isLastComment)
                :this(context)
            {
                this.isLastComment = isLastComment;
            }

            public override void TryHandle(char c)
            {
                // A comment ends at the first CR or LF, and its text, without the '#', is added to
                // Tags. FoundValidHeader is assigned rather than only set, so only a comment that
                // begins right after the maximum intensity completes the header.
                if (c == '\n' || c == '\r')
                {
                    base.context.header.Tags.Add(this.strBuilder.ToString());
                    base.context.FoundValidHeader = this.isLastComment;
                    base.context.state = new WhiteSpaceFilteringState(base.context);
                    return;
                }

                this.strBuilder.Append(c);
            }
        }

        private class AsciiDecodingState : State
        {
            private StringBuilder strBuilder = new StringBuilder();

            public AsciiDecodingState(NetpbmHeaderDecoder context, char c)
                : base(context)
            {
                this.strBuilder.Append(c);
            }

            public override void TryHandle(char c)
            {
                bool commentBegins = false;
                if(char.IsDigit(c))
                {
                    this.strBuilder.Append(c);
                    return;
                }
                else if (char.IsWhiteSpace(c) || (commentBegins = c == '#'))
                {
                    // int.Parse throws OverflowException when the collected digits exceed the
                    // Int32 range.
                    int intValue = int.Parse(this.strBuilder.ToString());
                    switch (base.context.whatToFecth)
                    {
                        case AsciiHeaderEntry.Width:
                            base.context.header.Width = intValue;
                            base.context.whatToFecth = AsciiHeaderEntry.Height;
                            break;

                        case AsciiHeaderEntry.Height:
                            base.context.header.Height = intValue;
                            base.context.whatToFecth = AsciiHeaderEntry.MaxIntensity;
                            break;
                            
                        case AsciiHeaderEntry.MaxIntensity:
                            base.context.header.MaxIntensity = intValue;
                            base.context.whatToFecth = AsciiHeaderEntry.Width;
                            // Tracing "P5 4 3\n255\n": 4 becomes Width, 3 becomes Height, and the
                            // newline after 255 sets MaxIntensity and FoundValidHeader. The state
                            // is left as it is here; the flag is what signals that the header is
                            // complete.
                            if (!commentBegins)
                            {
                                base.context.FoundValidHeader = true;
                                return;
                            }
                            // When a comment follows the maximum intensity, the header counts as
                            // complete only once that comment's line ends.
                            base.context.state = new FetchCommentState(base.context, true);
                            return;
                    }

                    base.context.state = (!commentBegins)
                        ? new WhiteSpaceFilteringState(base.context) as State
                        : new FetchCommentState(base.context) as State;
                    

                }
                else
                    throw new FormatException("Other character ocurrence when whitespace or comment is expected.");
            }
        }

        private enum AsciiHeaderEntry
        {
            Width=0, Height=1, MaxIntensity=2
        }
    }
}
