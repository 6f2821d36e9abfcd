/*
 * Settings for a serial-port customer display, stored as XML under the root element
 * CustomerDisplay. The port settings start at 20 characters per line, 9600 baud, 8 data bits and
 * one stop bit. Parity and Handshake start at their enum defaults.
 */
using Brinevex.Pos.Core;
using System.IO.Ports;
using System.Xml.Serialization;

namespace Brinevex.Pos.CustomerDisplay
{
    /// <summary>
    /// Holds configuration data for the customer display.
    /// </summary>
    [Configuration("Config.xml")]
    [XmlRoot("CustomerDisplay")]
    public class Config : Configuration<Config>
    {
        public bool IsEnabled { get; set; }

        public string PortName { get; set; }

        public int CharactersPerLine { get; set; } = 20;

        public int BaudRate { get; set; } = 9600;

        public Parity Parity { get; set; }

        public int DataBits { get; set; } = 8;

        public StopBits StopBits { get; set; } = StopBits.One;

        public Handshake Handshake { get; set; }

        public string WelcomeMessage { get; set; }

        public string WelcomeMessageBottomLine { get; set; }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize methods by name, so a null or empty welcome line is
        /// left out of the file rather than written as an empty element.
        /// </summary>
        public bool ShouldSerializeWelcomeMessage() => !string.IsNullOrEmpty(WelcomeMessage);
        public bool ShouldSerializeWelcomeMessageBottomLine() => !string.IsNullOrEmpty(WelcomeMessageBottomLine);
    }
}
