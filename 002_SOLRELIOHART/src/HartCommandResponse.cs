/*
 * Carries the parameter collection of a HART command reply, which starts empty but the setter may
 * replace.
 */
namespace SOLRELIO.HART
{
	public class HartCommandResponse
  {
    private HartParameterCollection _Parameters;

    public HartParameterCollection Parameters
    {
      get { return _Parameters; }
      set { _Parameters = value; }
    }
 
    public HartCommandResponse()
	  {
      _Parameters = new HartParameterCollection();
    }	
  }
}
