/*
 * Declares a chainable writer contract with explicit indentation control, plus an abstract base
 * whose factory picks the implementation from the application's debug mode. Each Append and
 * AppendLine returns the writer so calls can be chained, and ToString returns the text gathered in
 * the subclass's InnerWriter.
 */
using System.IO;

namespace VALRELIO.Runtime.EntityService.Utils
{
    public enum Formatting
    {
        None,
        BreakLine,
        Indented
    }

    public interface IIndentedStringWriter
    {
        IIndentedStringWriter Append(char c);
        IIndentedStringWriter Append(string csq);
        IIndentedStringWriter Append(string csq, int start, int end);
        IIndentedStringWriter AppendLine();
        IIndentedStringWriter AppendLine(char c);
        IIndentedStringWriter AppendLine(string csq);
        IIndentedStringWriter AppendLine(string csq, int start, int end);

        void DecreaseIndentation();

        void IncreaseIndentation();
    }


    public abstract class IndentedStringWriter : IIndentedStringWriter
    {
        public static IndentedStringWriter CreateStringWriter()
        {
            IndentedStringWriter writer = null;
            // Debug mode gets SimpleIndentedStringWriterImpl and any other mode gets
            // IndentedStringWriterImpl. The mode is read on each call, so a change applies to
            // writers created afterwards.
            bool debugMode = VALRELIO.Runtime.Core.SystemInfo.Instance.ApplicationDebugMode;
            if (debugMode)
            {
                writer = new SimpleIndentedStringWriterImpl();
            }
            else
            {
                writer = new IndentedStringWriterImpl();
            }
            return writer;
        }

        public override string ToString()
        {
            // Returns everything written so far, as held by the subclass's StringWriter.
            return InnerWriter.ToString();
        }

        #region IIndentedStringWriter 成员

        public abstract IIndentedStringWriter Append(char c);

        public abstract IIndentedStringWriter Append(string csq);

        public abstract IIndentedStringWriter Append(string csq, int start, int end);
        
        public abstract IIndentedStringWriter AppendLine();
        
        public abstract IIndentedStringWriter AppendLine(char c);
        
        public abstract IIndentedStringWriter AppendLine(string csq);
        
        public abstract IIndentedStringWriter AppendLine(string csq, int start, int end);

        public abstract void DecreaseIndentation();

        public abstract void IncreaseIndentation();

        #endregion

        /// <summary>
        /// Each subclass supplies the backing StringWriter that all appends go into, and ToString
        /// reads from it.
        /// </summary>
        protected abstract StringWriter InnerWriter { get; }
    }
}
