/*
 * Reads, via reflection, the access level from the Configurable attribute on a named public
 * property, and extracts a member name from a lambda.
 */
using System;
using System.Linq;
using System.Reflection;
using DataIO.Viper.DriverInterface.Driver;
using System.Linq.Expressions;

namespace Algo24C
{
    public class ConfAccess
    {
        public static ConfigurationAccess GetConfigurationAccess(string name, Object callingClass)
        {
            PropertyInfo propertyInfo = callingClass.GetType().GetProperties().FirstOrDefault(x => x.Name == name);

            object custAttr = propertyInfo?.GetCustomAttributes(true).FirstOrDefault(x => x.GetType() == typeof(ConfigurableAttribute));

            ConfigurableAttribute attr = custAttr as ConfigurableAttribute;
            // A name that matches no property, or a property without the attribute, yields
            // kInvalid; "Enabled" on M24CDLockOtp yields kExpert.
            if (attr == null)
                return ConfigurationAccess.kInvalid;

            return attr.Access;
        }

        public static string GetVariableName<T>(Expression<Func<T>> expr)
        {
            // A lambda whose body is not a member access throws InvalidCastException here.
            var body = (MemberExpression)expr.Body;

            return body.Member.Name;
        }
    }
}
