/*
 * Exception for data-access errors that gives the base runtime exception the "DAS" error-code
 * prefix. Each constructor passes its error code, optional inner exception and format parameters
 * straight to the base; the forms without parameters pass null for them.
 */
using System;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Metadata.MetadataCach;

namespace VALRELIO.Runtime.EntityService.Common
{
    [Serializable()]
    public class VALRELIODasException : VALRELIORuntimeException
    {
        private const String PREFIX = "DAS";

        public VALRELIODasException(String errorCode) : base(errorCode, null) { }

        public VALRELIODasException(String errorCode, params object[] parameters) : base(errorCode, parameters) { }

        public VALRELIODasException(Exception innerException, String errorCode)
            : base(innerException, errorCode, null) { }

        public VALRELIODasException(Exception innerException, String errorCode, params object[] parameters)
            : base(innerException, errorCode, parameters) { }

        protected override String ErrorCodePrefix
        {
            get
            {
                return PREFIX;
            }
        }
    }
}
