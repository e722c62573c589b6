// Stand-in for the maker's client library of the social network's web API (see README.md): the
// helpers that read the service's dates and render statuses as HTML.
using System;
using System.Globalization;
using System.Net;
using NORRIRA.Equipment.SocialNetwork.Weibo.Entity.Status;

namespace NORRIRA.Equipment.SocialNetwork.Weibo.Utility
{
    public static class WeiboUtility
    {
        /// <summary>
        /// The service's date form, e.g. "Mon Dec 14 11:39:10 +08:00 2026".
        /// </summary>
        public const string DateFormat = "ddd MMM dd HH:mm:ss zzz yyyy";

        /// <summary>
        /// Reads a date in the service's form as local time.
        /// </summary>
        public static DateTime ConvertStringToDateTime(this string value)
        {
            return DateTimeOffset.ParseExact(value, DateFormat, CultureInfo.InvariantCulture).LocalDateTime;
        }

        /// <summary>
        /// Wraps HTML fragments in a whole UTF-8 page.
        /// </summary>
        public static string FormatToHtmlPage(this string body)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\" /></head><body>" + body + "</body></html>";
        }

        /// <summary>
        /// One status as an HTML fragment: author, date and text.
        /// </summary>
        public static string GetHtml(this StatusEntity status)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "<div><b>{0}</b> <small>{1}</small><p>{2}</p></div>",
                WebUtility.HtmlEncode(status.Author.DisplayName),
                WebUtility.HtmlEncode(status.CreatedDate),
                WebUtility.HtmlEncode(status.Text));
        }
    }
}
