/*
 * Picks the main view: the Retail layout when the layout is Keyboard, and the Touch layout
 * otherwise.
 */
using Brinevex.Pos.Core;
using System;

namespace Brinevex.Pos.Common.Tasks
{
    public class MainViewTask : BrinevexViewTask
    {
        public override string Uri
        {
            get { return String.Format("/Brinevex.Pos.Presentation;component/Views/{0}/Default.xaml", ApplicationData.Instance.Layout == MainWindowLayout.Keyboard ? "Retail" : "Touch"); }
        }
    }
}
