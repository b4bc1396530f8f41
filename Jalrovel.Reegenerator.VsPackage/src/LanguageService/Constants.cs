using System;
using System.Linq;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    #region Constants
    /// <summary>
    /// Defines some useful constants to have throughout the library.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The guid for the language service.
        /// </summary>
        internal static readonly Guid RgenLanguageServiceGuid = new Guid("f3abbd52-acdc-4b5b-8a6f-df32ed0958b0");

        /// <summary>
        /// Represent a list of delimiters that can be used to split statements.
        /// </summary>
        internal static char[] Separators = new char[] { '\n', '\r', '\t', ' ', ':', '(', ')', '[', ']', '{', '}', '?', '/', '+', '-', ';', '=', '*', '!', ',', '<', '>' };

        /// <summary>
        /// Holds the same delimiters as Separators with '.' added. It is built once at type
        /// initialisation from the current contents of Separators.
        /// </summary>
        internal static char[] SeparatorsPlusDot = Separators.Union(new char[] { '.' }).ToArray();
    }
    #endregion
}
