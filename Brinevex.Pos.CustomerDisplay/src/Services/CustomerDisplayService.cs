/*
 * Drives a serial customer display by writing control bytes and text to a SerialPort. Every
 * operation opens a new port from the shared Config, or from a given Config when testing, and
 * disposes it afterwards. Text lines are cut or padded to CharactersPerLine. The public calls do
 * nothing unless IsEnabled is true. A shared flag lets any display call cancel a delayed welcome
 * message scheduled by DisplayWelcomeMessage(waitTime).
 */
using System;
using Brinevex.Pos.CustomerDisplay;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System.IO.Ports;
using Brinevex.Common.Logging;
using Brinevex.Pos.Facade.Services;
using System.Reflection;
using System.Windows.Threading;

namespace Services
{
    public class CustomerDisplayService : ICustomerDisplayService
    {
        /// <summary>
        /// Set to true by every display or clear call; a pending welcome timer checks it and skips
        /// its message if anything was shown in the meantime.
        /// </summary>
        private bool shouldCancelTimerIfActive = false;

        private static readonly ILogger logger = Brinevex.Common.Logging.LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private const byte ESC = 27;
        private const byte RESET_COMMAND = 64;
        private const byte CLEAR_COMMAND = 12;
        private const byte HOME_COMMAND = 11;
        private const byte LINE_FEED = 10;
        private const byte CARRIAGE_RETURN = 13;

        private static Config Configuration => Brinevex.Pos.Core.Configuration<Config>.Instance;

        /// <summary>
        /// If a config is passed, every setting comes from it; only a null config falls back to the
        /// shared instance. Callers own the returned port and dispose it through using.
        /// </summary>
        private static SerialPort GetPort(Config config = null)
        {
            return new SerialPort(config?.PortName ?? Configuration.PortName,
               config?.BaudRate ?? Configuration.BaudRate,
               config?.Parity ?? Configuration.Parity,
               config?.DataBits ?? Configuration.DataBits,
               config?.StopBits ?? Configuration.StopBits)
            {
                Handshake = config?.Handshake ?? Configuration.Handshake
            };
        }

        private static string Trim(string input)
        {
            return Trim(input, Configuration.CharactersPerLine);
        }

        /// <summary>
        /// Example with maxLength 20: a 25-character input keeps its first 17 characters plus
        /// "...", giving 20. A maxLength below 3 makes Remove throw.
        /// </summary>
        private static string Trim(string input, int maxLength)
        {
            if (input.Length > maxLength) {
                return input.Remove(maxLength - 3) + "...";
            }

            return input;
        }

        /// <summary>
        /// Fills specified input with allowed max length.
        /// </summary>
        private static string Fill(string input, int maxLength)
        {
            if (input.Length >= maxLength)
            {
                return Trim(input, maxLength);
            }
            else
            {
                return input + new string(' ', maxLength - input.Length);
            }
        }
       

        /// <summary>
        /// Pads only on the left, using integer division. Example with 20 characters per line:
        /// "Welcome" (7) gets (20-7)/2 = 6 spaces, making 13 characters. Inputs at or above the
        /// line width are returned as they are.
        /// </summary>
        private static string Center(string input)
        {
            if (input == null)
            {
                return null;
            }

            if (input.Length < Configuration.CharactersPerLine)
            {
                var length = (Configuration.CharactersPerLine - input.Length);
                length /= 2;

                input = new string(' ', length) + input;
            }

            return input;
        }

        private static void Clear(SerialPort port)
        {
            port.Write(new byte[] { CLEAR_COMMAND, HOME_COMMAND }, 0, 2);
        }

        private static void Initialize(SerialPort port)
        {
            port.Write(new byte[] { ESC, RESET_COMMAND }, 0, 2);
        }

        /// <summary>
        /// With a null or empty command this only clears the display. The port is constructed
        /// outside the try, so constructor errors propagate. Open and write errors are logged and
        /// swallowed.
        /// </summary>
        private void Execute(string command = null)
        {
            if (!IsEnabled)
            {
                logger.Debug("Customer display is disabled or COM port not selected. Aborting.");

                return;
            }

            shouldCancelTimerIfActive = true;

            using (var port = GetPort())
            {
                try
                {
                    port.Open();

                    Clear(port);

                    if (!string.IsNullOrEmpty(command))
                    {
                        port.Write(command);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Falls back to the translated text only when WelcomeMessage is null. A null bottom line
        /// stays null after Center and is skipped in DisplayInternal. Going through Display(string,
        /// string) also sets the cancel flag.
        /// </summary>
        private void DisplayWelcomeMessage()
        {
            var topLine = Center(Configuration.WelcomeMessage ?? Brinevex.Common.Text.TranslationService.GetTranslation("CustomerDisplay.WelcomeMessage"));
            var bottomLine = Center(Configuration.WelcomeMessageBottomLine);

            Display(topLine, bottomLine);
        }

        /// <summary>
        /// No exceptions are caught here, so callers decide how to handle them. The config argument
        /// changes only the port settings; trimming and the fit check always use the shared
        /// CharactersPerLine.
        /// </summary>
        private static void DisplayInternal(string topLine, string bottomLine, Config config = null)
        {
            using (var port = GetPort(config))
            {
                port.Open();

                Clear(port);

                bool topLineFitsLine = true;

                if (!string.IsNullOrEmpty(topLine))
                {
                    var input = Trim(topLine);

                    port.Write(input);

                    // A top line that fills the whole width, e.g. 20 of 20 characters, sends no
                    // line feed before the bottom line, only the carriage return. An empty top
                    // line leaves this true, so the line feed is sent.
                    topLineFitsLine = (input.Length < Configuration.CharactersPerLine);
                }
                                                
                if (!string.IsNullOrEmpty(bottomLine))
                {
                    if (topLineFitsLine)
                    {
                        // make sure to "pull" text down, by starting on a new line
                        port.Write(new byte[] { LINE_FEED }, 0, 1);
                    }

                    port.Write(new byte[] { CARRIAGE_RETURN }, 0, 1);
                 
                    port.Write(Trim(bottomLine));
                }
            }
        }
         
        /// <summary>
        /// Displays text, single line
        /// </summary>
        public void Display(string text)
        {
            // Null becomes empty, which makes Execute only clear. With 20 characters per line,
            // text is cut to 40 characters and no line break is inserted.
            text = text ?? string.Empty;

            if (text.Length > Configuration.CharactersPerLine * 2)
            {
                text = text.Remove(Configuration.CharactersPerLine * 2);
            }

            Execute(text);
        }

        /// <summary>
        /// Displays text, top line and bottom line
        /// </summary>
        public void Display(string topLine, string bottomLine)
        {
            if (!IsEnabled)
            {
                logger.Debug("Customer display is disabled or COM port not selected. Aborting.");

                return;
            }

            shouldCancelTimerIfActive = true;

            try
            {
                DisplayInternal(topLine, bottomLine);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Displays text
        /// </summary>
        public void Display(CustomerDisplayLine topLine, CustomerDisplayLine bottomLine)
        {
            // Pads Left so Right ends at the last column. Example with width 20: Left "Milk" and
            // Right "1.99" give "Milk" plus 12 spaces plus "1.99". A Left that is too long is cut
            // with "..." by Fill. A null line becomes empty and is skipped.
            var _topLine = (topLine != null) ? $"{Fill(topLine.Left, Configuration.CharactersPerLine - topLine.Right.Length)}{topLine.Right}" : string.Empty;
            var _bottomLine = (bottomLine != null) ? $"{Fill(bottomLine.Left, Configuration.CharactersPerLine - bottomLine.Right.Length)}{bottomLine.Right}" : string.Empty;

            Display(_topLine, _bottomLine);
        }

        /// <summary>
        /// Clears the display
        /// </summary>
        public void ClearDisplay()
        {
            Execute();
        }

        /// <summary>
        /// Dislays welcome message
        /// </summary>
        public void DisplayWelcomeMessage(int waitTime = 0)
        {
            if (!IsEnabled)
            {
                logger.Debug("Customer display is disabled or COM port not selected. Aborting.");

                return;
            }

            if (waitTime > 0)
            {
                shouldCancelTimerIfActive = false;

                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(waitTime) };

                timer.Tick += (e, a) =>
                {
                    if (!shouldCancelTimerIfActive)
                    {
                        DisplayWelcomeMessage();
                    }

                    timer.Stop();

                    shouldCancelTimerIfActive = false;
                };

                timer.Start();
            }
            else
            {
                DisplayWelcomeMessage();
            }
        }

        /// <summary>
        /// Initializes the display
        /// </summary>
        internal void InitializeDisplay()
        {
            if (!IsEnabled)
            {
                logger.Debug("Customer display is disabled or COM port not selected. Aborting.");

                return;
            }

            using (var port = GetPort())
            {
                try
                {
                    port.Open();
                    Initialize(port);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Shows "Test" and the current time. It skips the IsEnabled check, so it runs even when
        /// the display is disabled. A non-Config argument becomes null and the shared settings are
        /// used.
        /// </summary>
        public void Test(object config)
        {
            var date = System.DateTime.Now;

            DisplayInternal("Test", date.ToLongTimeString(), config as Config);
        }

        /// <summary>
        /// Requires both a chosen port name and the enabled flag.
        /// </summary>
        public bool IsEnabled => !string.IsNullOrEmpty(Configuration.PortName) && Configuration.IsEnabled;
    }

}
