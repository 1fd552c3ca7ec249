/*
 * Pulls key/value pairs out of JSON-like text by reading quoted strings in turn, without
 * interpreting nesting, numbers or other JSON structure. ExtractNextString advances a shared ref
 * index, so each call resumes where the previous one stopped.
 */
using System.Collections.Generic;
using System.Text;

namespace Thoracle
{
    internal class JsonHelper
    {
        /// <summary>
        /// Empty content gives an empty dictionary; a repeated key keeps its last value, and a key
        /// with no following string ends the scan.
        /// </summary>
        public static Dictionary<string, string> ParseFullTextContent(string content)
        {
            var result = new Dictionary<string, string>();
            int i = 0;
            while (i < content.Length)
            {
                string key = ExtractNextString(content, ref i);
                if (key == null) break;

                // Überspringe bis zum Doppelpunkt
                while (i < content.Length && content[i] != ':') i++;
                // Steps past the colon; if none was found, the index passes the end of the text
                // and the value lookup returns null.
                i++;

                string value = ExtractNextString(content, ref i);
                if (value == null) break;

                result[key] = value;

                // Überspringe Rest der Zeile bis naechste Anfuehrungszeichen
                while (i < content.Length && content[i] != '"') i++;
            }
            return result;
        }

        private static string ExtractNextString(string text, ref int index)
        {
            // Suche oeffnendes Anfuehrungszeichen
            while (index < text.Length && text[index] != '"') index++;
            if (index >= text.Length) return null;
            index++; // Ueberspringe Anfuehrungszeichen

            var sb = new StringBuilder();
            bool escape = false;

            while (index < text.Length)
            {
                char c = text[index];

                if (escape)
                {
                    switch (c)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case 'n': sb.Append('\n'); break;
                        case 't': sb.Append('\t'); break;
                        default: sb.Append(c); break;
                    }
                    escape = false;
                }
                else if (c == '\\')
                {
                    escape = true;
                }
                else if (c == '"')
                {
                    index++;
                    return sb.ToString();
                }
                else
                {
                    sb.Append(c);
                }

                index++;
            }

            // An unterminated string returns whatever was collected up to the end of the text.
            return sb.ToString();
        }
    }

}
