using System.ComponentModel;

namespace Keysight.Ccl.Licensing
{
    /// <summary>
    /// A FlexLM licence granted to a component; its key is the licence's text.
    /// </summary>
    public class AgilentLicense : License
    {
        public AgilentLicense(string text)
        {
            Text = text;
        }

        /// <summary>The licence line as FlexLM writes it.</summary>
        public string Text { get; }

        public override string LicenseKey
        {
            get { return Text; }
        }

        /// <summary>
        /// Nothing to free: the licence holds only its text, so Dispose is empty.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
