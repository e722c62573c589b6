using System;
using System.Windows;
using System.Windows.Controls;

namespace NORRIRA.Equipment.SocialNetwork.App.Common
{
    //class are use to assist with binding Web Browser control to certain property
    //such as html string.
    //this is very useful when you do not want to separate web browser control
    //and htmlcontent into two MVVM
    public static class BrowserAssistant
    {
        /// <summary>
        /// Attached so a WebBrowser can take HTML through binding; the default is empty, so nothing
        /// is loaded until a non-empty value arrives.
        /// </summary>
        public static readonly DependencyProperty HtmlProperty =
            DependencyProperty.RegisterAttached("Html", typeof(string), typeof (BrowserAssistant),
                new PropertyMetadata(string.Empty, OnHtmlChanged));

        public static void SetHtml(DependencyObject dp, String value)
        {
            dp.SetValue(HtmlProperty, value);
        }

        public static string GetHtml(DependencyObject dp)
        {
            return dp.GetValue(HtmlProperty) as string;
        }

        /// <summary>
        /// Only a WebBrowser target reacts; a null or empty value leaves the page last shown in
        /// place.
        /// </summary>
        private static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = d as WebBrowser;
            if (browser != null)
            {
                var html = e.NewValue as string;
                if (!string.IsNullOrEmpty(html))
                {
                    browser.NavigateToString(html);
                }
            }
        }
    }
}
