/*
 * Agent editing pane. The agent object is the data context, and the save button writes it through
 * the agent service and reports the result. Double-clicking a client row passes that client's
 * player address to whoever subscribes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views
{
    public partial class AgentEditorView : UserControl
    {
        private readonly AgentService _agentService;
        private readonly AgentModel _agent;

        /// <summary>
        /// Raised with a client's player address when the client is double-clicked.
        /// </summary>
        public event Action<nint>? OnPlayerSelected;

        public AgentEditorView(AgentService agentService, AgentModel agent)
        {
            InitializeComponent();
            _agentService = agentService;
            _agent = agent;
            // The fields bind straight to the agent, so edits land on it before Save.
            DataContext = _agent;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The service's boolean alone picks the message. Nothing is reverted on failure, so
            // the edits stay on the agent object.
            if (_agentService.SaveAgent(_agent))
            {
                MessageBox.Show("Agent saved to game memory.", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Saving an agent isn't possible: where its fields live in game memory is unknown.", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ClientsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // No selection, or a row that isn't a client, does nothing. With no subscriber, the
            // address goes nowhere.
            if (ClientsGrid.SelectedItem is not AgentClientModel client) return;
            OnPlayerSelected?.Invoke(client.PlayerAddress);
        }
    }
}
