/*
 * Collection of HART data item definitions looked up by Name. Disposing the collection disposes
 * every non-null item it holds and then empties it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SOLRELIO.HART
{
  using Common;
  using Util;

  public class HartDataItemTagCollection : KeyedCollection<string, HartDataItemDefinition>, IDisposable
  {
    #region KeyedCollection methods

    /// <summary>
    /// The key is taken when an item is inserted, so a null item fails the guard and a second item
    /// with an existing name is rejected by KeyedCollection.
    /// </summary>
    protected override string GetKeyForItem(HartDataItemDefinition item)
    {
      Guard.ArgumentNotNull(item, "item");
      return item.Name;
    }
    #endregion

    #region IDisposable methods

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.Items != null)
        {
          IEnumerator<HartDataItemDefinition> items = this.GetEnumerator();
          while (items.MoveNext())
          {
            HartDataItemDefinition item = items.Current;
            if (item != null)
            {
              item.Dispose();
              item = null;
            }
          }
          // After clearing, a second Dispose call finds no items left to dispose.
          this.Items.Clear();
        }
      }
    }
    #endregion
  }
}
