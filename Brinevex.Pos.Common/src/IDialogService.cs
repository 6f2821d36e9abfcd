/*
 * Declares dialog types and a service contract whose overloads show either a text message box or a
 * modal dialog, each returning a nullable result.
 */
using Brinevex.Pos.Common.Views;
using System.Windows;

namespace Brinevex.Pos.Common
{
    public enum DialogType
    {
        None = 0,
        Info,
        Question,
        Warning,
        Error,
        Information,
        /// <summary>
        /// A question whose yes destroys something, such as a delete.
        /// </summary>
        Negative,
        /// <summary>
        /// An alias that shares Question's value, so the two compare equal and cannot be told
        /// apart.
        /// </summary>
        YesNo = Question
    }

    public interface IDialogService
    {
        bool? ShowDialog(string message);
        bool? ShowDialog(string message, string title);
        bool? ShowDialog(string message, MessageBoxButton buttons);
        bool? ShowDialog(string message, string title, MessageBoxButton buttons);
        bool? ShowDialog(string message, string title, MessageBoxButton buttons, DialogType type);
        bool? ShowDialog<T>() where T : IModalDialog;
        bool? ShowDialog(IModalDialog dialog);
    }
}
