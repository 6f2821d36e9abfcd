using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Writes two-line text to the customer display; a disabled display shows nothing.
    /// </summary>
    public interface ICustomerDisplayService
    {
        bool IsEnabled { get; }

        void Display(string text);

        void Display(string topLine, string bottomLine);

        void Display(CustomerDisplayLine topLine, CustomerDisplayLine bottomLine);

        void ClearDisplay();

        void DisplayWelcomeMessage(int waitTime = 0);

        void Test(object config);
    }
}
