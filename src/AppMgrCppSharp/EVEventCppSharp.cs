using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using EvEventManaged;

namespace AppMgrCppSharp
{
    /// <summary>
    /// Renders message templates: the N-th pushed value replaces ^N%s or ^N%d.
    /// </summary>
    public class EVEventCppSharp
    {
        private readonly List<string> values = new List<string>();

        public void push(string value)
        {
            values.Add(value ?? string.Empty);
        }

        public void push(int value)
        {
            values.Add(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Puts the rendered template of messageId, cut to size characters, in text (empty for an
        /// unknown id), and clears the pushed values for the next message. flags is unused.
        /// </summary>
        public void evPrintf(uint messageId, ref string text, int size, int flags)
        {
            string template;
            if (!CV_MSGS_Texts.Templates.TryGetValue((CV_MSGS)messageId, out template))
            {
                template = string.Empty;
            }
            string rendered = Regex.Replace(template, @"\^(\d+)%[sd]", m =>
            {
                int n = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                return n >= 1 && n <= values.Count ? values[n - 1] : string.Empty;
            });
            values.Clear();
            text = rendered.Length > size ? rendered.Substring(0, System.Math.Max(size, 0)) : rendered;
        }
    }
}
