/*
 * Produces the Authorization header for a stream's HTTP requests. Until Challenge has seen a 401
 * reply, GetAuthorization returns null and requests go out without a login; after that, each call
 * answers the stored challenge. A Digest challenge takes precedence over Basic, and Basic is used
 * only when the configuration allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Telvonex.MediaStreaming.RtspClient.HttpConnection
{
    /// <summary>
    /// The login of a stream's HTTP requests: learns the device's challenge from a 401 reply
    /// (digest preferred, basic where allowed) and then gives the Authorization header of each
    /// request.
    /// </summary>
    internal sealed class HttpAuthenticator
    {
        private readonly NetworkCredential credential;
        private readonly bool allowBasic;
        /// <summary>
        /// Holds the fields of the Digest challenge, such as realm, nonce, qop and opaque, keyed
        /// without regard to case. It is null until a Digest challenge is seen.
        /// </summary>
        private Dictionary<string, string> digest;
        private bool basic;
        /// <summary>
        /// Counts the requests answered with the current nonce. It is reset on each Digest
        /// challenge.
        /// </summary>
        private int nonceCount;

        public HttpAuthenticator(NetworkCredential credential, bool allowBasic)
        {
            // A null credential becomes an empty user name and password, so hashing and Basic
            // encoding still work.
            this.credential = credential ?? new NetworkCredential(string.Empty, string.Empty);
            this.allowBasic = allowBasic;
        }

        /// <summary>
        /// Takes the challenges of a 401 reply; false when none can be answered.
        /// </summary>
        public bool Challenge(MessageHead reply)
        {
            var challenges = reply.Headers.Where(header => string.Equals(header.Key, "WWW-Authenticate", StringComparison.OrdinalIgnoreCase)).Select(header => header.Value).ToList();
            // WWW-Authenticate may appear several times, and the first Digest challenge is used.
            // The "Digest " prefix is removed before its fields are parsed.
            var digestChallenge = challenges.FirstOrDefault(challenge => challenge.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase));
            if (digestChallenge != null)
            {
                digest = ParseFields(digestChallenge.Substring(7));
                nonceCount = 0;
                return true;
            }

            // This is reached only when there is no Digest challenge. It returns false when Basic
            // is not offered or not allowed, which tells the caller the 401 cannot be answered.
            basic = allowBasic && challenges.Any(challenge => challenge.StartsWith("Basic", StringComparison.OrdinalIgnoreCase));
            return basic;
        }

        public string GetAuthorization(string method, string uri)
        {
            if (digest != null)
            {
                string realm, nonce, qop, opaque;
                digest.TryGetValue("realm", out realm);
                digest.TryGetValue("nonce", out nonce);
                // HA1 hashes user:realm:password and HA2 hashes method:uri. A missing realm or
                // nonce adds nothing to these strings.
                var ha1 = Md5(credential.UserName + ":" + realm + ":" + credential.Password);
                var ha2 = Md5(method + ":" + uri);
                var header = new StringBuilder();
                header.AppendFormat("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", algorithm=MD5", credential.UserName, realm, nonce, uri);
                // qop may list several options, such as "auth,auth-int"; only "auth" is answered.
                if (digest.TryGetValue("qop", out qop) && qop.Split(',').Any(value => value.Trim() == "auth"))
                {
                    // The nonce count is eight hex digits and rises with each request, so the
                    // first request after a challenge sends "00000001". The cnonce is a fresh
                    // 32-digit hex value each time.
                    var nc = (++nonceCount).ToString("x8");
                    var cnonce = Guid.NewGuid().ToString("N");
                    header.AppendFormat(", qop=auth, nc={0}, cnonce=\"{1}\", response=\"{2}\"", nc, cnonce, Md5(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":auth:" + ha2));
                }
                else
                {
                    // Without qop, the response is MD5(HA1:nonce:HA2).
                    header.AppendFormat(", response=\"{0}\"", Md5(ha1 + ":" + nonce + ":" + ha2));
                }

                if (digest.TryGetValue("opaque", out opaque))
                {
                    header.AppendFormat(", opaque=\"{0}\"", opaque);
                }

                return header.ToString();
            }

            // Basic sends base64 of user:password, encoded as UTF-8.
            return basic ? "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password)) : null;
        }

        private static Dictionary<string, string> ParseFields(string text)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var i = 0;
            while (i < text.Length)
            {
                var equals = text.IndexOf('=', i);
                if (equals < 0)
                {
                    break;
                }

                // Parses pairs such as realm="cam", qop="auth", stale=FALSE. Each name is trimmed
                // of spaces and of the comma left over from the previous pair.
                var name = text.Substring(i, equals - i).Trim(' ', ',');
                i = equals + 1;
                int end;
                if (i < text.Length && text[i] == '"')
                {
                    // A quoted value runs to the next double quote, or to the end of the text if
                    // there is none. end then steps past the closing quote.
                    end = text.IndexOf('"', i + 1);
                    end = end < 0 ? text.Length : end;
                    fields[name] = text.Substring(i + 1, end - i - 1);
                    end++;
                }
                else
                {
                    // An unquoted value runs to the next comma or to the end of the text.
                    end = text.IndexOf(',', i);
                    end = end < 0 ? text.Length : end;
                    fields[name] = text.Substring(i, end - i).Trim();
                }

                i = end;
            }

            return fields;
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                // Returns the lowercase hex of the MD5 of the UTF-8 bytes, 32 characters long, as
                // digest fields use.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
