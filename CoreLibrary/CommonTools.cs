namespace CoreLibrary
{
    using System;
    using System.Globalization;
    using Newtonsoft.Json.Linq;

    public static class CommonTools
    {
        public static bool IsDoubleZero(double value)
        {
            // Tolerance of 1e-6: 0.0000005 counts as zero, 0.000002 does not.
            return Math.Abs(value) < 0.000001;
        }

        public static string DoubleToStr(double value)
        {
            // Invariant culture, at most two decimals: 3.14159 gives "3.14", 2.0 gives "2", 1234.5
            // gives "1234.5".
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        public static string FormatSentenseCase(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Only the first character is upper-cased and the rest lowered, e.g. "hELLO wORLD"
            // gives "Hello world".
            return text.Substring(0, 1).ToUpperInvariant() + text.Substring(1).ToLowerInvariant();
        }

        /// <summary>
        /// Throws when the server's answer is not a JSON object, or is one that carries an "error".
        /// </summary>
        public static void CheckJson(string response)
        {
            if (!(Parse(response) is JObject))
            {
                throw new Exception("Server answer is not a JSON object: " + response);
            }
        }

        /// <summary>
        /// Throws when the server's answer is not a JSON array, or is an object that carries an "error".
        /// </summary>
        public static void CheckJsonArray(string response)
        {
            if (!(Parse(response) is JArray))
            {
                throw new Exception("Server answer is not a JSON array: " + response);
            }
        }

        private static JToken Parse(string response)
        {
            JToken token;
            try
            {
                token = JToken.Parse(response);
            }
            catch (Exception)
            {
                // Replaces the parser's error with one that carries the raw answer text.
                throw new Exception("Server answer is not JSON: " + response);
            }

            // Only an object can carry "error"; an array answer goes straight on to the caller's
            // type check.
            var error = token is JObject ? token["error"] : null;
            if (error != null)
            {
                throw new Exception(error.ToString());
            }

            return token;
        }
    }
}
