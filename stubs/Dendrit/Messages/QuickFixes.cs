// Stand-in for the company library (Dendrit.Ui.Messages.QuickFixes): quick fixes that the
// messages view offers for a message. An application registers a creator per quick fix; the view
// offers each quick fix that can mend the message.
using System;
using System.Collections.Generic;
using System.Linq;
using Dendrit.Utils.Common.Messages;

namespace Dendrit.Ui.Messages.QuickFixes
{
    public abstract class QuickFix
    {
        public abstract string Title { get; }

        public abstract bool CanFix(Message message);

        public abstract void Fix(Message message);
    }

    public class QuickFixFactory
    {
        private readonly Dictionary<Type, Func<QuickFix>> _creators = new Dictionary<Type, Func<QuickFix>>();

        public void RegisterQuickFixCreator(Type quickFixType, Func<QuickFix> creator) => _creators[quickFixType] = creator;

        public IEnumerable<QuickFix> CreateQuickFixes(Message message) => _creators.Values.Select(c => c()).Where(q => q.CanFix(message)).ToList();
    }
}
