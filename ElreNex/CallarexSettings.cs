/*
 * XML wrapper for the JSON token list kept in the shared file.
 */
using System.Xml.Serialization;

namespace ElreNex
{
    public class CallarexSettings
    {
        public string AuthTokens { get; set; }
    }
}
