/*
 * Token-line helpers the parser uses to test for flag tokens and to read Name:value tokens, both
 * matched case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatec.Core.DataAccess.Model
{
    internal static class DatamodelParserExtensionMethods
    {
        public static bool Has(this List<DatamodelTokenizer.Token> line, string tag)
        {
            return line.Any(t => t.Text.Equals(tag, StringComparison.InvariantCultureIgnoreCase));
        }
        /// <summary>
        /// Returns the text after the prefix, so Value("FK") on the token FK:Customer gives
        /// Customer. It returns null when the tag is absent, and two matching tokens throw.
        /// </summary>
        public static string Value(this List<DatamodelTokenizer.Token> line, string property)
        {
            if (!property.EndsWith(":", StringComparison.InvariantCultureIgnoreCase))
                property = property + ":";
            return line.SingleOrDefault(t => t.Text.StartsWith(property, StringComparison.InvariantCultureIgnoreCase))?.Text.Substring(property.Length);
        }
    }
}
