/*
 * Holds a command name and a read-only flag. The parameterless constructor leaves the name null
 * and the flag false, the others pass the name through a guard first, and the property setters
 * check nothing.
 */
using System;

namespace SOLRELIO.HART
{
  public class HartCommandInfo
  {
    private string _CommandName;
    private bool   _IsReadOnly;

    public String CommandName 
    {
      get { return _CommandName; }
      set { _CommandName = value; }
    }
		
    public bool IsReadOnly
    {
      get { return _IsReadOnly; }
      set { _IsReadOnly = value; }		
    }

    public HartCommandInfo()
    {
    }

    public HartCommandInfo(string commandName)
    {
      Util.Guard.StringNotNullOrEmpty( commandName, "commandName" );
      _CommandName = commandName;
    }

    public HartCommandInfo(string commandName, bool isReadOnly)
    {
      Util.Guard.StringNotNullOrEmpty( commandName, "commandName" );
      _CommandName = commandName;
      _IsReadOnly  = isReadOnly;
    }
  }
}
