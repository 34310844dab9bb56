/*
 * Declares an empty configuration class that has only a parameterless constructor.
 */
using System.Runtime.CompilerServices;

namespace torteDor
{
    public class efaConfiguration
    {
        #region Konstruktori
        public efaConfiguration() { }
        #endregion
    }
}
