using System.IO;

namespace VALRELIO.Runtime.EntityService.Utils
{
    public class SimpleIntentedStringWriterImpl : IntentedStringWriter
    {
        private const string SEPERATOR = " ";

        private StringWriter _writer;

        protected override StringWriter InnerWriter
        {
            get { return _writer; }
        }

        public SimpleIntentedStringWriterImpl()
        {
            _writer = new StringWriter();
        }

        public override IIntentedStringWriter Append(char c)
        {
            _writer.Write(c);
            return this;
        }

        public override IIntentedStringWriter Append(string csq)
        {
            _writer.Write(csq);
            return this;
        }

        public override IIntentedStringWriter Append(string csq, int start, int end)
        {
            _writer.Write(csq.Substring(start, end - start));
            return this;
        }

        public override IIntentedStringWriter AppendLine()
        {
            _writer.Write(SEPERATOR);
            return this;
        }

        public override IIntentedStringWriter AppendLine(char c)
        {
            return Append(c).AppendLine();
        }

        public override IIntentedStringWriter AppendLine(string csq)
        {
            return Append(csq).AppendLine();
        }

        public override IIntentedStringWriter AppendLine(string csq, int start, int end)
        {
            return Append(csq, start, end).AppendLine();
        }

        public override void DecreateIndentation()
        {
            
        }

        public override void IncreaseIndentation()
        {
            
        }
    }
}
