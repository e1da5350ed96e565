// Part of the camera stand-in: the VAPIX parameter list (param.cgi?action=list) that an HTTP range
// search asks every address for, behind the camera's basic or digest login.
using System;
using System.Collections.Generic;
using System.Text;

namespace CameraStandIn
{
    internal static class VapixParameters
    {
        /// <summary>
        /// The serial number the camera gives; its MAC address, as on a real camera.
        /// </summary>
        public const string SerialNumber = "0A1B2C3D4E5F";

        private static readonly Dictionary<string, string> Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Properties.System.SerialNumber", SerialNumber },
            { "Network.BootProto", "none" },
        };

        public static bool Handle(HttpRequest request, HttpConnection connection)
        {
            if (!request.Path.StartsWith("/telvonex-cgi/", StringComparison.Ordinal) || !request.Path.EndsWith("/param.cgi", StringComparison.Ordinal)
                || request.QueryValue("action") != "list")
            {
                return false;
            }

            if (!connection.Authorize(request, allowBasic: true))
            {
                return true;
            }

            var text = new StringBuilder();
            foreach (var name in (request.QueryValue("group") ?? string.Empty).Split(','))
            {
                string value;
                if (Parameters.TryGetValue(name, out value))
                {
                    text.Append("root.").Append(name).Append('=').Append(value).Append("\r\n");
                }
                else
                {
                    text.Append("# Error: Error -1 getting param in group '").Append(name).Append("'\r\n");
                }
            }

            connection.Respond(200, "OK", "text/plain", Encoding.ASCII.GetBytes(text.ToString()));
            return true;
        }
    }
}
