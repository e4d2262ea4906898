using System.Xml.Linq;

namespace FensazoApp.Shared
{
    /// <summary>
    /// XML reading helpers for service replies.
    /// </summary>
    public static class XmlExtensions
    {
        /// <summary>
        /// The element's text, or an empty text when the reply leaves the element out.
        /// </summary>
        public static string NodeValueOrDefault(this XElement element)
        {
            return element == null ? string.Empty : element.Value;
        }
    }
}
