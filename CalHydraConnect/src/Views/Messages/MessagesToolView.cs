using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using CalHydraConnect.Properties;
using CalHydraConnect.QuickFixes;
using Dendrit.Api.CalHydra.IPC.MessageCollectionChanged;
using Dendrit.Ui.Messages;
using Dendrit.Utils.Common.Messages;

namespace CalHydraConnect.Views.Messages
{
    /// <summary>
    /// The dockable pane with CalHydra's messages and those of the transfers into the model, each
    /// collection replaced when it changes; quick fixes act on the active document.
    /// </summary>
    public class MessagesToolView : IDisposable
    {
        private const string ViewId = "8A1F3C52-6B7D-4E19-A2C4-5D6E7F801932";
        private readonly MessagesView _messagesView = new MessagesView();
        private readonly Dictionary<string, IMessageCollection> _messageCollections = new Dictionary<string, IMessageCollection>();
        private readonly HashSet<CalHydraClient> _clients = new HashSet<CalHydraClient>();

        public MessagesToolView(UIControlledApplication application)
        {
            RevitApiAbstraction.RevitApiAbstraction.CreateView(application, _messagesView, ViewId, Resources.MessagesToolView_Titel, DockPosition.Bottom);
        }

        public void Show(UIApplication uiApplication)
        {
            SetUiApplication(uiApplication);
            RevitApiAbstraction.RevitApiAbstraction.ShowView(uiApplication, ViewId);
        }

        /// <summary>
        /// Gives the quick fixes the host application and follows the client of the active document.
        /// </summary>
        public void SetUiApplication(UIApplication uiApplication)
        {
            if (uiApplication == null)
            {
                return;
            }

            _messagesView.QuickFixFactory ??= new RevitQuickFixFactory(uiApplication);
            if (uiApplication.ActiveUIDocument != null)
            {
                Attach(CalHydraClient.GetInstance(uiApplication.ActiveUIDocument.Document));
            }
        }

        /// <summary>
        /// Shows the messages CalHydra reports through the client from now on.
        /// </summary>
        public void Attach(CalHydraClient client)
        {
            if (client != null && _clients.Add(client))
            {
                client.MessageCollectionChanged += UpdateMessages;
            }
        }

        /// <summary>
        /// Null shows the known collections again.
        /// </summary>
        public void UpdateMessages(MessageCollectionChangedEventArgs args)
        {
            if (args != null)
            {
                _messageCollections[args.CollectionId ?? string.Empty] = args.Messages;
            }

            _messagesView.Messages = _messageCollections.Values.SelectMany(c => c).ToList();
        }

        public void UpdateMessages(string collectionId, IMessageCollection messageCollection)
        {
            UpdateMessages(new MessageCollectionChangedEventArgs(collectionId, messageCollection));
        }

        public void Dispose()
        {
            foreach (var client in _clients)
            {
                client.MessageCollectionChanged -= UpdateMessages;
            }

            _clients.Clear();
        }
    }
}
