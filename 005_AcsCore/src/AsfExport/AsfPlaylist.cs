using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace AcsCore.AsfExport
{
    /// <summary>
    /// Creates an Asf playlist xml file.
    /// </summary>
    public static class AsfPlaylist
    {
        /// <summary>
        /// Creates the playlist.
        /// </summary>
        /// <param name="outputStream">to write playlist XML to</param>
        /// <param name="title">the title of the playlist</param>
        /// <param name="asfFiles">the path to the asf files</param>
        /// <param name="stripFilePath">if true, the path to the Asf files is stripped in the playlist, only the filename is stored</param>
        /// <exception cref="ArgumentException">if an empty string</exception>
        /// <exception cref="ArgumentNullException">if a parameter is null</exception>
        public static void CreatePlaylist(Stream outputStream, string title, IList<string> asfFiles, bool stripFilePath)
        {
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }

            // Checked up front so a read-only stream fails with ArgumentException before any XML
            // is written.
            if (!outputStream.CanWrite)
            {
                throw new ArgumentException("The output stream cannot be written to.", "outputStream");
            }

            if (title == null)
            {
                throw new ArgumentNullException("title");
            }

            if (asfFiles == null)
            {
                throw new ArgumentNullException("asfFiles");
            }

            // The declaration is omitted so the output starts with the ASX element; the encoding
            // is given through the Param element below instead.
            var settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Indent = true,
                Encoding = Encoding.UTF8
            };
            // Disposing the XmlWriter flushes it and writes any open end tags into the caller's
            // stream.
            using (var writer = XmlWriter.Create(outputStream, settings))
            {
                writer.WriteStartElement("ASX");
                writer.WriteAttributeString("VERSION", "3.0");

                writer.WriteStartElement("TITLE");
                // Only the file name without directory or extension is used, e.g.
                // "C:\exports\day1.asx" gives the title "day1".
                writer.WriteString(Path.GetFileNameWithoutExtension(title));
                writer.WriteEndElement();

                writer.WriteStartElement("Param");
                writer.WriteAttributeString("Name", "encoding");
                writer.WriteAttributeString("Value", "UTF-8");
                writer.WriteEndElement();

                // An empty list still yields a valid playlist with a title but no entries.
                foreach (var asfFile in asfFiles)
                {
                    writer.WriteStartElement("ENTRY");

                    writer.WriteStartElement("TITLE");
                    writer.WriteString(Path.GetFileName(asfFile));
                    writer.WriteEndElement();

                    writer.WriteStartElement("REF");
                    if (stripFilePath)
                    {
                        // With stripFilePath the HREF is only the file name, so the player
                        // resolves it next to the playlist file, which then must sit in the same
                        // folder as the videos.
                        writer.WriteAttributeString("HREF", Path.GetFileName(asfFile));
                    }
                    else
                    {
                        writer.WriteAttributeString("HREF", asfFile);
                    }

                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }
    }
}
