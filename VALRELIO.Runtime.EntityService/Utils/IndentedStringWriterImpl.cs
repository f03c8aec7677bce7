/*
 * Builds text in an in-memory StringWriter and prefixes lines with the indent string, repeated
 * once per indentation level. Indents are written lazily: ending a line sets a pending flag, and
 * the next Append writes the indents before its own text. Formatting starts as None, so indents
 * and real newlines appear only after a caller sets Formatting to Indented; under None, line ends
 * become single spaces.
 */
using System;
using System.IO;

namespace VALRELIO.Runtime.EntityService.Utils
{
    public class IndentedStringWriterImpl : IndentedStringWriter
    {
        public static Formatting DEFAULT_FORMATTING = Formatting.Indented;
        public const string DEFAULT_TAB_STRING = "    ";

        /// <summary>
        /// Decrease has no lower bound. A negative level writes no indents, because the loop then
        /// runs zero times.
        /// </summary>
        private int _indentation = 0;
        private Formatting _formatting;
        /// <summary>
        /// Starts false, so the first line is never indented. After each line end it is set, and it
        /// is cleared once indents are written, so indents go out at most once per line.
        /// </summary>
        private bool _indentPending;
        private string _indentString;

        private StringWriter _writer;

        protected override System.IO.StringWriter InnerWriter
        {
            get { return _writer; }
        }

        public IndentedStringWriterImpl() : this(DEFAULT_TAB_STRING)
        {
        }

        public IndentedStringWriterImpl(string indentString)
        {
            _writer = new StringWriter();
            IndentString = indentString;
            Indentation = 0;
            _indentPending = false;
            _formatting = Formatting.None;
        }

        private void InternalOutputIndents()
        {
            // Any formatting other than Indented writes no indents, but the caller still clears
            // the pending flag.
            if (_formatting != Formatting.Indented)
            {
                return;
            }

            string s = IndentString;
            // With level 2 and the default four-space string, eight spaces are written.
            for (int i = 0; i < _indentation; ++i)
            {
                _writer.Write(s);
            }
        }

        public override IIndentedStringWriter Append(char c)
        {
            OutputIndents();
            _writer.Write(c);
            return this;
        }

        public override IIndentedStringWriter Append(string csq)
        {
            OutputIndents();
            _writer.Write(csq);
            return this;
        }

        public override IIndentedStringWriter Append(string csq, int start, int end)
        {
            OutputIndents();
            // The end index is exclusive, so Append("abcdef", 1, 4) writes "bcd". If end is less
            // than start, Substring throws.
            _writer.Write(csq.Substring(start, end - start));
            return this;
        }

        public override IIndentedStringWriter AppendLine()
        {
            return AppendLine(false);
        }
        
        /// <summary>
        /// directAppend is true only in the overloads that have just appended text. The flag was
        /// already cleared there, so the extra OutputIndents call writes nothing.
        /// </summary>
        private IIndentedStringWriter AppendLine(bool directAppend)
        {
            if (directAppend)
            {
                OutputIndents();
            }

            // Any formatting other than None ends the line with Environment.NewLine; None writes a
            // space instead, so the output stays on one line.
            if (_formatting != Formatting.None)
            {
                _writer.Write(Environment.NewLine);
            }
            else
            {
                _writer.Write(" ");
            }
            _indentPending = true;
            return this;
        }

        public override IIndentedStringWriter AppendLine(char c)
        {
            Append(c);
            return AppendLine(true);
        }

        public override IIndentedStringWriter AppendLine(string csq)
        {
            Append(csq);
            return AppendLine(true); 
        }

        public override IIndentedStringWriter AppendLine(string csq, int start, int end)
        {
            Append(csq, start, end);
            return AppendLine(true);
        }

        private void OutputIndents()
        {
            if (_indentPending)
            {
                InternalOutputIndents();
                _indentPending = false;
            }
        }

        public int Indentation
        {
            get { return _indentation; }
            set { _indentation = value; }
        }

        public Formatting Formatting
        {
            get { return _formatting; }
            set { _formatting = value; }
        }

        public string IndentString
        {
            get { return _indentString; }
            set { _indentString = value; }
        }

        public override void DecreaseIndentation()
        {
            _indentation--;
        }

        public override void IncreaseIndentation()
        {
            _indentation++;
        }
    }
}
