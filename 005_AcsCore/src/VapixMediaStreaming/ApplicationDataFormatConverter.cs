/*
 * Maps each ApplicationDataFormat to its text, e.g. Metadata to "Metadata"; a value outside the
 * enum, such as a cast integer, throws ArgumentException.
 */
using System;

namespace AcsCore.VapixMediaStreaming
{
    public static class ApplicationDataFormatConverter
    {
        public static string ToText(ApplicationDataFormat applicationDataFormat)
        {
            switch (applicationDataFormat)
            {
                case ApplicationDataFormat.Metadata:
                    return "Metadata";
                default:
                    throw new ArgumentException("Unknown enum value: " + applicationDataFormat, "applicationDataFormat");
            }
        }
    }
}
