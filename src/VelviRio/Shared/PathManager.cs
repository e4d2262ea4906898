/*
 * Builds request URLs by joining a base address, the caller's path and query, and then, once
 * SetToken has stored a token, the token with a cache-busting parameter. The base address comes
 * from APPSERVICE_URL when that variable is set, otherwise from a built-in default.
 */
using System;

namespace VelviRio.Shared
{
    public class PathManager
    {
        static readonly string basePath = Environment.GetEnvironmentVariable("APPSERVICE_URL") ?? "https://appservice.example/appservice/";

        public static string Token { get; private set; }

        public static string PrepareQuery(string queryExtension)
        {

            return string.Format("{0}{1}{2}", basePath, queryExtension, GetToken(queryExtension));
        }

        public static void SetToken(string token)
        {
            Token = token;
        }

        private static string GetToken(string query)
        {
            string disable = string.Format("&disablecache={0}", Environment.TickCount);
            if (!string.IsNullOrEmpty(Token))
            {
                // A query that already contains '?' gets '&Token=...'; otherwise the token starts
                // the query string, so 'events?id=3' becomes
                // 'events?id=3&Token=abc&disablecache=<ticks>'.
                if (query.IndexOf("?") > -1)
                {
                    return string.Format("&Token={0}{1}", Token, disable);
                }
                else
                {
                    return string.Format("?Token={0}{1}", Token, disable);
                }
            }
            return string.Empty;
        }
    }
}
