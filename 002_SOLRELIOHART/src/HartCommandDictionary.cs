/*
 * Maps each string key to a list of HartParamInfo entries; disposing it only removes every entry
 * and leaves the dictionary usable.
 */
using System;
using System.Collections.Generic;


namespace SOLRELIO.HART
{
  public class HartCommandDictionary : Dictionary<String, List<HartParamInfo>>,  IDisposable
  {
    #region IDisposable Members
    ///
    /// Dispose of this object's resources.
    ///
    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    ///
    /// Dispose of this object's resources.
    ///
    private void Dispose( bool disposing )
    {
      if ( disposing )
      {
        this.Clear();
      }
    }
    #endregion
  }
}
