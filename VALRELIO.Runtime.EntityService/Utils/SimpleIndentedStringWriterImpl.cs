/*
 * Writes appended text to an in-memory StringWriter on a single line. Every line end becomes one
 * space and indentation calls do nothing, so it offers the same writer interface with no layout.
 */
using System.IO;

namespace VALRELIO.Runtime.EntityService.Utils
{
    public class SimpleIndentedStringWriterImpl : IndentedStringWriter
    {
        private const string SEPARATOR = " ";

        private StringWriter _writer;

        protected override StringWriter InnerWriter
        {
            get { return _writer; }
        }

        public SimpleIndentedStringWriterImpl()
        {
            _writer = new StringWriter();
        }

        public override IIndentedStringWriter Append(char c)
        {
            _writer.Write(c);
            return this;
        }

        public override IIndentedStringWriter Append(string csq)
        {
            _writer.Write(csq);
            return this;
        }

        /// <summary>
        /// The end index is exclusive, as in Substring(start, end - start); an end below start
        /// throws from Substring.
        /// </summary>
        public override IIndentedStringWriter Append(string csq, int start, int end)
        {
            _writer.Write(csq.Substring(start, end - start));
            return this;
        }

        /// <summary>
        /// AppendLine("a") followed by Append("b") gives "a b", and a trailing space stays after
        /// the last line.
        /// </summary>
        public override IIndentedStringWriter AppendLine()
        {
            _writer.Write(SEPARATOR);
            return this;
        }

        public override IIndentedStringWriter AppendLine(char c)
        {
            return Append(c).AppendLine();
        }

        public override IIndentedStringWriter AppendLine(string csq)
        {
            return Append(csq).AppendLine();
        }

        public override IIndentedStringWriter AppendLine(string csq, int start, int end)
        {
            return Append(csq, start, end).AppendLine();
        }

        /// <summary>
        /// Both indentation methods are empty, so callers can raise or lower levels without any
        /// effect on the output.
        /// </summary>
        public override void DecreaseIndentation()
        {
            
        }

        public override void IncreaseIndentation()
        {
            
        }
    }
}
