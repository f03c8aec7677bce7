using System.IO;

namespace VALRELIO.Runtime.EntityService.Utils
{
    public enum Formatting
    {
        None,
        BreakLine,
        Indented
    }

    public interface IIntentedStringWriter
    {
        IIntentedStringWriter Append(char c);
        IIntentedStringWriter Append(string csq);
        IIntentedStringWriter Append(string csq, int start, int end);
        IIntentedStringWriter AppendLine();
        IIntentedStringWriter AppendLine(char c);
        IIntentedStringWriter AppendLine(string csq);
        IIntentedStringWriter AppendLine(string csq, int start, int end);

        void DecreateIndentation();

        void IncreaseIndentation();
    }


    public abstract class IntentedStringWriter : IIntentedStringWriter
    {
        public static IntentedStringWriter CreateStringWriter()
        {
            IntentedStringWriter writer = null;
            bool debugMode = VALRELIO.Runtime.Core.SystemInfo.Instance.ApplicationDebugMode;
            if (debugMode)
            {
                writer = new SimpleIntentedStringWriterImpl();
            }
            else
            {
                writer = new IntentedStringWriterImpl();
            }
            return writer;
        }

        public override string ToString()
        {
            return InnerWriter.ToString();
        }

        #region IIntentedStringWriter 成员

        public abstract IIntentedStringWriter Append(char c);

        public abstract IIntentedStringWriter Append(string csq);

        public abstract IIntentedStringWriter Append(string csq, int start, int end);
        
        public abstract IIntentedStringWriter AppendLine();
        
        public abstract IIntentedStringWriter AppendLine(char c);
        
        public abstract IIntentedStringWriter AppendLine(string csq);
        
        public abstract IIntentedStringWriter AppendLine(string csq, int start, int end);

        public abstract void DecreateIndentation();

        public abstract void IncreaseIndentation();

        #endregion

        protected abstract StringWriter InnerWriter { get; }
    }
}
