/*
 * Stores command definitions keyed by each definition's Name, so lookups by name go through the
 * keyed collection's indexer. Adding two definitions with the same Name throws. Disposing the
 * collection disposes every non-null definition it holds, then empties it.
 */
using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    public class HartCommandTagCollection : System.Collections.ObjectModel.KeyedCollection<string, HartCommandDefinition>, System.IDisposable
    {
        /// <summary>
        /// Rejects a null definition before its Name is read as the key.
        /// </summary>
        protected override string GetKeyForItem(HartCommandDefinition item) {
            SOLRELIO.Util.Guard.ArgumentNotNull(item, "HartCommandDefinition");
            return item.Name;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
            if (disposing) {
                if (this.Items != null) {
                    System.Collections.Generic.IEnumerator<HartCommandDefinition> enumerator = this.GetEnumerator();
                    while (enumerator.MoveNext()) {
                        HartCommandDefinition item = enumerator.Current;
                        if (item != null) {
                            item.Dispose();
                            item = null;
                        }
                    }
                    this.Items.Clear();
                }
            }
        }
    }
}
