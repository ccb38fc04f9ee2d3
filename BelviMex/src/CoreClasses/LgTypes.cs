using System;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Shared framework types and type helpers.
    /// </summary>
    public static class LgTypes
    {
        /// <summary>
        /// Languages the localized strings table knows.
        /// </summary>
        public enum LocalLanguages
        {
            English,
            French,
            Italian,
            German,
            Spanish,
        }

        /// <summary>
        /// Creates an object of the given type through its public parameterless constructor.
        /// Returns null, and logs why, when the type has no such constructor or the constructor
        /// throws; callers treat null as "could not create".
        /// </summary>
        public static object TryNewByType(Type type)
        {
            object instance = null;
            if (type != null)
            {
                try
                {
                    instance = Activator.CreateInstance(type);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    LgBaseClass.LogException(e.InnerException != null ? e.InnerException : e, "Constructing " + type.Name + ": ");
                }
                catch (Exception e)
                {
                    LgBaseClass.LogException(e, "Constructing " + type.Name + ": ");
                }
            }
            return instance;
        }
    }
}
