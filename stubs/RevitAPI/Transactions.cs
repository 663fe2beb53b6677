// Stand-in for the Revit API (Autodesk.Revit.DB): not the real library. Transactions, groups and
// sub-transactions as the add-in uses them: what a rolled-back one created is removed again.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    public class Transaction : IDisposable
    {
        private readonly Document _doc;
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        internal readonly List<long> Created = new List<long>();

        public Transaction(Document document, string name) { _doc = document; }

        internal TransactionStatus GetStatus() => _status;

        public TransactionStatus Start()
        {
            if (_doc.OpenTransaction != null && _doc.OpenTransaction.GetStatus() == TransactionStatus.Started)
                throw new InvalidOperationException("Another transaction is already open in this document.");
            _doc.OpenTransaction = this;
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (_status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            _doc.Regenerate();
            _doc.OpenTransaction = null;
            TransactionGroup.Current(_doc)?.Created.AddRange(Created);
            return _status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (_status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            _doc.Undo(Created);
            _doc.OpenTransaction = null;
            return _status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }
    }

    public class SubTransaction : IDisposable
    {
        private readonly Document _doc;
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        private int _mark;

        public SubTransaction(Document document) { _doc = document; }

        public TransactionStatus GetStatus() => _status;

        public TransactionStatus Start()
        {
            _doc.RequireTransaction();
            _mark = _doc.OpenTransaction.Created.Count;
            return _status = TransactionStatus.Started;
        }

        /// <summary>
        /// Commit does not check that Start was called and never throws here, unlike Revit, which
        /// throws when the sub-transaction is not started.
        /// </summary>
        public TransactionStatus Commit() => _status = TransactionStatus.Committed;

        public TransactionStatus RollBack()
        {
            List<long> created = _doc.OpenTransaction.Created;
            _doc.Undo(created.GetRange(_mark, created.Count - _mark));
            created.RemoveRange(_mark, created.Count - _mark);
            return _status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }
    }

    public class TransactionGroup : IDisposable
    {
        private static readonly Dictionary<Document, TransactionGroup> Open = new Dictionary<Document, TransactionGroup>();
        private readonly Document _doc;
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        internal readonly List<long> Created = new List<long>();

        public TransactionGroup(Document document, string name) { _doc = document; }

        internal static TransactionGroup Current(Document doc) => Open.TryGetValue(doc, out var g) ? g : null;

        public TransactionStatus Start()
        {
            Open[_doc] = this;
            return _status = TransactionStatus.Started;
        }

        /// <summary>Merges the group's committed transactions into one.</summary>
        public TransactionStatus Assimilate()
        {
            Open.Remove(_doc);
            return _status = TransactionStatus.Committed;
        }

        /// <summary>
        /// RollBack is internal in this stub, so callers outside it can end a group only through
        /// Assimilate or Dispose, unlike Revit, where TransactionGroup.RollBack and Commit are
        /// public.
        /// </summary>
        internal TransactionStatus RollBack()
        {
            _doc.Undo(Created);
            Open.Remove(_doc);
            return _status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }
    }
}
