/*
 * Escapes text for XML and runs XSLT transforms over XML data. Both TransformXML overloads pass
 * the data through FixCharacters before parsing. That step turns typographic punctuation into
 * plain characters and writes characters 128 to 254 as escaped numeric references. After the
 * transform, the XML declaration is stripped and PostTransformFixes turns those references back
 * into real ones. On failure the inputs are saved through IOHelper.SaveDebugTextFile, logged
 * through Exceptions.Log and the exception is rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

using Telnetix.Lib.Utilities;

namespace Telnetix.Lib.Xml
{
    /// <summary />
    public static class XmlHelper
    {
        /// <summary>
        /// Escapes &amp;, &lt;, &gt; and double quotes for XML text or attributes, and null becomes
        /// an empty string. &amp; is replaced first so the entities added after it are not escaped
        /// again; apostrophes are left unchanged.
        /// </summary>
        public static string FixString(string aString)
        {
            aString = aString ?? "";
            aString = aString.Replace("&", "&amp;");
            aString = aString.Replace("<", "&lt;");
            aString = aString.Replace(">", "&gt;");
            aString = aString.Replace("\"", "&#x22;");
            return aString;
        }

        //ensure things entered by people on ipads are still processed well
        public static string PostTransformFixes(string text)
        {
            // Every character that FixCharacters encodes, 128 to 254, gets its entity back.
            for (int i = 128; i < 255; i++)
                text = text.Replace("&amp;#" + i + ";", "&#" + i + ";");
            // Text outside 128 to 254, and references not in the escaped form, pass through
            // unchanged.
            return text;
        }


        //The following function replaces typographic quotes, dashes and the ellipsis with plain characters, and encodes characters 128-254 as numeric entities
        public static string FixCharacters(string text)
        {
            //Smart quote, iPad hyphen & funny space, then switch them to the xml valid ones
            char[] singleQuote = new char[] { '\'', (Char)8216, (Char)8217, (Char)8218, (Char)8219 };
            char[] doubleQuote = new char[] { '"', (Char)8220, (Char)8221, (Char)8222 };
            char[] dash = new char[] { '-', (Char)8211, (Char)8212, (Char)8213 };
            // (Char)8230 is replaced below by (Char)160, and the loop then encodes that like any
            // other character from 128 to 254.
            char[] space = new char[] { (Char)160, (Char)8230 };

            // Each variant becomes the plain character at index 0 of its array; for example,
            // (Char)8217 becomes an apostrophe.
            text = text.Replace(singleQuote[1], singleQuote[0]);
            text = text.Replace(singleQuote[2], singleQuote[0]);
            text = text.Replace(singleQuote[3], singleQuote[0]);
            text = text.Replace(singleQuote[4], singleQuote[0]);

            text = text.Replace(doubleQuote[1], doubleQuote[0]);
            text = text.Replace(doubleQuote[2], doubleQuote[0]);
            text = text.Replace(doubleQuote[3], doubleQuote[0]);

            text = text.Replace(dash[1], dash[0]);
            text = text.Replace(dash[2], dash[0]);
            text = text.Replace(dash[3], dash[0]);

            text = text.Replace(space[1], space[0]);

            //Next, deal with strict conformance to XML valid text
            for (byte i = 128; i < 255; i++)
            {
                // Each character 128 to 254 becomes the already-escaped text "&amp;#N;", so
                // (Char)200 becomes "&amp;#200;". Characters at 255 and above are left as they
                // are.
                text = text.Replace(Convert.ToString((char)i), "&amp;#" + i.ToString() + ";");
            }
            return text;
        }

        /// <summary>
        /// Transforms a given XML data using the supplied XSLT file
        /// </summary>
        /// <param name="xData"></param>
        /// <param name="xsltFile"></param>
        /// <returns></returns>
        public static string TransformXML(XmlDocument xData, string xsltFile)
        {
            Stopwatch s = new Stopwatch();
            s.Start();
            string result = string.Empty;
            try
            {
                // The fixed characters go into a new document, so the caller's XmlDocument is left
                // as it was.
                XmlDocument fixedData = new XmlDocument();
                fixedData.LoadXml(FixCharacters(xData.OuterXml));
                xData = fixedData;
                var xslt = new XslCompiledTransform();
                // xsltFile is loaded as a path or URI on each call; nothing is cached between
                // calls.
                xslt.Load(xsltFile);
                MemoryStream memStreamObj = new MemoryStream();
                xslt.Transform(xData, null, memStreamObj);
                // Output is read back as UTF-8, the transform's default encoding.
                StreamReader memreaderObj = new StreamReader(memStreamObj, Encoding.UTF8);
                memreaderObj.BaseStream.Seek(0, SeekOrigin.Begin);
                result = memreaderObj.ReadToEnd();
                memreaderObj.Close();
                memStreamObj.Close();
                // Strips any <?xml ...?> declaration the serializer wrote, leaving only the
                // transformed content.
                result = Regex.Replace(result, @"<\?xml[^>]+>", "");
                // The parser reads "&amp;#200;" as the text "&#200;", and the serializer writes it
                // back as "&amp;#200;"; this call restores "&#200;", so the output carries a real
                // character reference.
                result = PostTransformFixes(result);
            }
            catch (Exception ex)
            {
                // Here xData is the caller's document if the failure came before the reassignment,
                // otherwise it is the fixed copy. The exception is rethrown unchanged after
                // logging.
                IOHelper.SaveDebugTextFile("TransformXMLException.xml", xData.OuterXml);
                Exceptions.Log(ex, "XSLT file: " + xsltFile + " The Xml is in debug_TransformXMLException.xml");
                throw;
            }
            s.Stop();
            // Reached only on success, since the catch rethrows; the elapsed milliseconds go to
            // Logging.WriteToProfile.
            Logging.WriteToProfile("Lib.XmlHelper", "TransformXML", s.ElapsedMilliseconds, xsltFile);
            return result;
        }


        public static string TransformXML(string sData, string xslt)
        {
            string result = "";

            // An empty stylesheet returns the data unchanged, without FixCharacters. A null
            // stylesheet is not equal to "" and goes on to AddXslHeader, which throws on it.
            if (xslt == "")
            {
                result = sData;
                return result;
            }

            try
            {
                xslt = AddXslHeader(xslt);
                var stylesheet = new StringReader(xslt);
                var xPathDoc = new XPathDocument(stylesheet);

                //Load data into xData
                var xData = new XmlDocument();
                // With no resolver, external resources that the data refers to, such as an
                // external DTD, are not fetched.
                xData.XmlResolver = null;
                sData = FixCharacters(sData);
                xData.LoadXml(sData);

                var xslt_transform = new XslCompiledTransform();
                // Null settings mean the default XsltSettings, and a null resolver means
                // xsl:import and xsl:include in the stylesheet are not resolved.
                xslt_transform.Load(xPathDoc, null, null);
                MemoryStream memStreamObj = new MemoryStream();
                xslt_transform.Transform(xData, null, memStreamObj);

                StreamReader memreaderObj = new StreamReader(memStreamObj, Encoding.UTF8);
                memreaderObj.BaseStream.Seek(0, SeekOrigin.Begin);
                result = memreaderObj.ReadToEnd();
                memreaderObj.Close();
                memStreamObj.Close();

                //remove xml header
                result = System.Text.RegularExpressions.Regex.Replace(result, @"<\?xml[^>]+>", "");
                result = PostTransformFixes(result);
            }
            catch (Exception ex)
            {
                // If the failure came after those steps, the debug files hold sData after
                // FixCharacters and xslt after AddXslHeader.
                IOHelper.SaveDebugTextFile("TransformXMLException2.xml", sData);
                IOHelper.SaveDebugTextFile("TransformXMLException2.xsl", xslt);
                Exceptions.Log(ex, "The input data is in debug_TransformXMLException2.*");
                throw;
            }
            return result;
        }

        public static string AddXslHeader(string xslt)
        {
            // Any occurrence of "xsl:stylesheet", even inside a comment, counts as a full
            // stylesheet and skips the wrapping.
            if (xslt.IndexOf("xsl:stylesheet") == -1)
            {
                //Doesn't have a header, so add one
                System.Text.StringBuilder s = new System.Text.StringBuilder();
                // A fragment such as <xsl:template match="/">...</xsl:template> is wrapped in an
                // XML declaration, an xsl:stylesheet root that declares the XSLT and EXSLT dates
                // namespaces, and an empty xsl:output, and then closed.
                String header = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http:";
                header += "//www.w3.org/1999/XSL/Transform\"";
                header += " xmlns:date=\"http://exslt.org/dates-and-times\" ";
                header += " extension-element-prefixes=\"date\" ";
                header += " >";
                s.Append("<?xml version=\"1.0\"?>" + Environment.NewLine);
                s.Append(header + Environment.NewLine);
                s.Append("<xsl:output/>" + Environment.NewLine);
                s.Append(xslt);
                s.Append("</xsl:stylesheet>" + Environment.NewLine);
                return s.ToString();
            }
            else
            {
                return xslt;
            }
        }
        /// <summary>
        /// A custom .NET format string with a literal T, precision to the second and no time zone
        /// offset.
        /// </summary>
        public static string DateTimeFormat => "yyyy-MM-ddTHH:mm:ss";
    }
}
