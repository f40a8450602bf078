using System.Collections.Generic;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
  /// <summary>
  /// Collection of HartParameters
  /// </summary>
  public class HartParameterCollection : List<HartParameter>
  {
    /// <summary>
    /// Finds the specified HartParameter based on the name of the item.
    /// </summary>
    /// <param name="itemName">Name of the item.</param>
    /// <returns> HartPararmeter for the itemNam</returns>
    public HartParameter Find( string itemName )
    {
      HartParameter retVal;

      Guard.StringNotNullOrEmpty(itemName, "itemName");  

      retVal = null;
      // Uses List.Find with a predicate: the first exact, case-sensitive name match, or null if
      // there is none.
      retVal = this.Find(compareItem => itemName == compareItem.Name);

      return retVal;
    }

    public bool Contains( string itemName )
    {
      // A null or empty name is rejected by the guard before any search.
      Guard.StringNotNullOrEmpty( itemName, "itemName" );

      bool retVal = false;

      HartParameter parameterCompare = Find( itemName );
      if( parameterCompare != null )  retVal = true;

      return retVal;
    }
  }
}
