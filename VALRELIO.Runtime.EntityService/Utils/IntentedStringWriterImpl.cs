using System;
using System.IO;

namespace VALRELIO.Runtime.EntityService.Utils
{
    public class IntentedStringWriterImpl : IntentedStringWriter
    {
        public static Formatting DEFAULT_FORMATTING = Formatting.Indented;
        public const string DEFAULT_TAB_STRING = "    ";

        private int _indentation = 0;
        private Formatting _formatting;
        private bool _intentPending;
        private string _indentString;

        private StringWriter _writer;

        protected override System.IO.StringWriter InnerWriter
        {
            get { return _writer; }
        }

        public IntentedStringWriterImpl() : this(DEFAULT_TAB_STRING)
        {
        }

        public IntentedStringWriterImpl(string indentString)
        {
            _writer = new StringWriter();
            IndentString = indentString;
            Indentation = 0;
            _intentPending = false;
            _formatting = Formatting.None;
        }

        private void InternalOutputIntents()
        {
            if (_formatting != Formatting.Indented)
            {
                return;
            }

            string s = IndentString;
            for (int i = 0; i < _indentation; ++i)
            {
                _writer.Write(s);
            }
        }

        public override IIntentedStringWriter Append(char c)
        {
            OutputIntents();
            _writer.Write(c);
            return this;
        }

        public override IIntentedStringWriter Append(string csq)
        {
            OutputIntents();
            _writer.Write(csq);
            return this;
        }

        public override IIntentedStringWriter Append(string csq, int start, int end)
        {
            OutputIntents();
            _writer.Write(csq.Substring(start, end - start));
            return this;
        }

        public override IIntentedStringWriter AppendLine()
        {
            return AppendLine(false);
        }
        
        private IIntentedStringWriter AppendLine(bool directAppend)
        {
            if (directAppend)
            {
                OutputIntents();
            }

            if (_formatting != Formatting.None)
            {
                _writer.Write(Environment.NewLine);
            }
            else
            {
                _writer.Write(" ");
            }
            _intentPending = true;
            return this;
        }

        public override IIntentedStringWriter AppendLine(char c)
        {
            Append(c);
            return AppendLine(true);
        }

        public override IIntentedStringWriter AppendLine(string csq)
        {
            Append(csq);
            return AppendLine(true); 
        }

        public override IIntentedStringWriter AppendLine(string csq, int start, int end)
        {
            Append(csq, start, end);
            return AppendLine(true);
        }

        private void OutputIntents()
        {
            if (_intentPending)
            {
                InternalOutputIntents();
                _intentPending = false;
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

        public override void DecreateIndentation()
        {
            _indentation--;
        }

        public override void IncreaseIndentation()
        {
            _indentation++;
        }
    }
}
