/*
 * Chooses a data template for a ConnectionStatus item: Error and ClosedByServer both get the Error
 * template, and Unauthorized gets the Unauthorized template. Any other status, or an item that
 * isn't a ConnectionStatus, gets null, which leaves WPF to its default presentation.
 */
using System.Windows;
using System.Windows.Controls;
using MelmeFen.Realtime;

namespace BrideDor.Views.Real_time
{
    public class ConnectionIssueTemplateSelector: DataTemplateSelector
    {
        /// <summary>
        /// If either template is left unset, its statuses also get null.
        /// </summary>
        public DataTemplate Error { get; set; }
        public DataTemplate Unauthorized { get; set; }

        public override DataTemplate SelectTemplate(object item,
          DependencyObject container)
        {
            if (item is ConnectionStatus)
            {
                ConnectionStatus model = (ConnectionStatus)item;
                switch (model)
                {
                    case ConnectionStatus.Error:
                    case ConnectionStatus.ClosedByServer:
                        return Error;
                    case ConnectionStatus.Unauthorized:
                        return Unauthorized;
                }
            }

            return null;
        }
    }
}
