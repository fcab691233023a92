// Stand-in for Autodesk's Revit API (RevitAPI.dll): the application and its document events,
// and the attributes of external commands (see Document.cs). The host raises the events through
// the methods marked host side.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentSavedEventArgs> DocumentSaved;
        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;
        public event EventHandler<DocumentSynchronizingWithCentralEventArgs> DocumentSynchronizingWithCentral;
        public event EventHandler<DocumentSynchronizedWithCentralEventArgs> DocumentSynchronizedWithCentral;
        public event EventHandler<DocumentReloadingLatestEventArgs> DocumentReloadingLatest;
        public event EventHandler<DocumentReloadedLatestEventArgs> DocumentReloadedLatest;

        /// <summary>Host side: a document was opened.</summary>
        public void OpenDocument(Document document) => DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));

        /// <summary>Host side: a document was saved.</summary>
        public void SaveDocument(Document document) => DocumentSaved?.Invoke(this, new DocumentSavedEventArgs(document));
    }
}

namespace Autodesk.Revit.DB.Events
{
    public abstract class DocumentEventArgs : RevitAPIEventArgs
    {
        protected DocumentEventArgs(Document document) => Document = document;

        public Document Document { get; }
    }

    public class DocumentOpenedEventArgs : DocumentEventArgs
    {
        public DocumentOpenedEventArgs(Document document) : base(document) { }
    }

    public class DocumentSavedEventArgs : DocumentEventArgs
    {
        public DocumentSavedEventArgs(Document document) : base(document) { }
    }

    public class DocumentSavedAsEventArgs : DocumentEventArgs
    {
        public DocumentSavedAsEventArgs(Document document) : base(document) { }
    }

    public class DocumentSynchronizingWithCentralEventArgs : DocumentEventArgs
    {
        public DocumentSynchronizingWithCentralEventArgs(Document document) : base(document) { }
    }

    public class DocumentSynchronizedWithCentralEventArgs : DocumentEventArgs
    {
        public DocumentSynchronizedWithCentralEventArgs(Document document) : base(document) { }
    }

    public class DocumentReloadingLatestEventArgs : DocumentEventArgs
    {
        public DocumentReloadingLatestEventArgs(Document document) : base(document) { }
    }

    public class DocumentReloadedLatestEventArgs : DocumentEventArgs
    {
        public DocumentReloadedLatestEventArgs(Document document) : base(document) { }
    }
}

namespace Autodesk.Revit.DB
{
    public class CategorySet : IEnumerable
    {
        private readonly List<Category> _categories = new List<Category>();

        public bool Insert(Category category)
        {
            if (_categories.Contains(category)) return false;
            _categories.Add(category);
            return true;
        }

        public IEnumerator GetEnumerator() => _categories.GetEnumerator();
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual,
        ReadOnly,
    }

    public enum RegenerationOption
    {
        Manual,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) => Mode = mode;

        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) => Option = option;

        public RegenerationOption Option { get; }
    }
}
