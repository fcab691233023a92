using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace CalHydraConnect.Transactions
{
    /// <summary>
    /// Runs the queued actions in the host's API context when its external event is raised, so
    /// that views outside that context can change the model.
    /// </summary>
    public class TransactionEventHandler : IExternalEventHandler
    {
        private readonly Queue<Action<UIApplication>> _actions = new Queue<Action<UIApplication>>();

        public void Enqueue(Action<UIApplication> action)
        {
            _actions.Enqueue(action);
        }

        public void Execute(UIApplication app)
        {
            while (_actions.Count > 0)
            {
                _actions.Dequeue()(app);
            }
        }

        public string GetName()
        {
            return nameof(TransactionEventHandler);
        }
    }
}
