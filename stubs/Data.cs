// Stand-in for Spring.NET's data access members the code calls: Spring.Dao exceptions, Spring.Data.Common.IDbProvider,
// Spring.Data.Support.IAdoExceptionTranslator and Spring.Data.NHibernate.SessionFactoryUtils (exception conversion).
// The translator sorts ADO.NET errors by the driver's SQLSTATE (or SQL Server error number); CustomTranslations maps a
// code to an exception type of the caller's own, as Spring's error-code configuration does.
using System;
using System.Collections.Generic;
using System.Data;
using NHibernate;
using Spring.Dao;
using Spring.Data.Support;

namespace Spring.Dao
{
    [Serializable]
    public class DataAccessException : Exception
    {
        public DataAccessException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class DataIntegrityViolationException : DataAccessException
    {
        public DataIntegrityViolationException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace Spring.Data.Common
{
    public interface IDbProvider
    {
        IDbConnection CreateConnection();
    }
}

namespace Spring.Data.Support
{
    public interface IAdoExceptionTranslator
    {
        DataAccessException Translate(string task, string sql, Exception exception);
    }

    public class ErrorCodeExceptionTranslator : IAdoExceptionTranslator
    {
        public static readonly IDictionary<string, Type> CustomTranslations = new Dictionary<string, Type>();

        public DataAccessException Translate(string task, string sql, Exception exception)
        {
            string code = null;
            for (Exception e = exception; e != null && code == null; e = e.InnerException)
            {
                System.Reflection.PropertyInfo property = e.GetType().GetProperty("SqlState") ?? e.GetType().GetProperty("Number");
                object value = property == null ? null : property.GetValue(e, null);
                code = value == null ? null : value.ToString();
            }
            string message = task + "; " + sql + "; " + exception.Message;
            Type type;
            if (code != null && CustomTranslations.TryGetValue(code, out type))
            {
                return (DataAccessException)Activator.CreateInstance(type, message, exception);
            }
            if (code != null && code.StartsWith("23"))
            {
                return new DataIntegrityViolationException(message, exception);
            }
            return new DataAccessException(message, exception);
        }
    }
}

namespace Spring.Data.NHibernate
{
    public static class SessionFactoryUtils
    {
        /// <summary>
        /// This stub ignores sessionFactory and always returns a translator that reads SqlState or
        /// Number by reflection. Spring.NET builds the translator from the session factory's
        /// database provider.
        /// </summary>
        public static IAdoExceptionTranslator NewAdoExceptionTranslator(ISessionFactory sessionFactory)
        {
            return new ErrorCodeExceptionTranslator();
        }

        public static DataAccessException ConvertAdoAccessException(IAdoExceptionTranslator translator, ADOException ex)
        {
            return translator.Translate("NHibernate operation", ex.SqlString == null ? null : ex.SqlString.ToString(), ex.InnerException ?? ex);
        }

        /// <summary>
        /// This stub maps only ADOException specially and wraps every other exception as a plain
        /// DataAccessException. Spring.NET maps further NHibernate exception types to more specific
        /// subclasses.
        /// </summary>
        public static DataAccessException ConvertHibernateAccessException(HibernateException ex)
        {
            ADOException adoException = ex as ADOException;
            if (adoException != null)
            {
                return ConvertAdoAccessException(new ErrorCodeExceptionTranslator(), adoException);
            }
            return new DataAccessException(ex.Message, ex);
        }
    }
}
