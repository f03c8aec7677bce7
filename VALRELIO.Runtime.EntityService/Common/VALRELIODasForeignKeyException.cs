/*
 * Foreign-key error that keeps the "DAS" prefix and also carries an ExceptionWrapper. Every
 * constructor chains into the four-argument one, so the wrapper is always stored in the
 * exception's Data dictionary under "exceptionWrapper"; the shorter forms pass null for the inner
 * exception or the parameters.
 */
using System;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Metadata.MetadataCach;

namespace VALRELIO.Runtime.EntityService.Common
{
    [Serializable()]
    public class VALRELIODasForeignKeyException : VALRELIODasException
    {
        private const string PREFIX = "DAS";

        public VALRELIODasForeignKeyException(string errorCode, ExceptionWrapper wrapper) : this(errorCode, wrapper, null) { }
        public VALRELIODasForeignKeyException(string errorCode, ExceptionWrapper wrapper, params object[] parameters) : this(null, errorCode, wrapper, parameters) { }
        public VALRELIODasForeignKeyException(Exception innerException, String errorCode, ExceptionWrapper wrapper) : this(innerException, errorCode, wrapper, null) { }
        public VALRELIODasForeignKeyException(Exception innerException, String errorCode, ExceptionWrapper wrapper, params object[] parameters) : base(innerException, errorCode, parameters)
        {
            this.Data["exceptionWrapper"] = wrapper;
        }

        protected override String ErrorCodePrefix
        {
            get
            {
                return PREFIX;
            }
        }

        public ExceptionWrapper ExceptionWrapper
        {
            // Reads the wrapper back from Data; "as" yields null if the entry is missing or holds
            // another type.
            get { return this.Data["exceptionWrapper"] as ExceptionWrapper; }
        }

    }
}
