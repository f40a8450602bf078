/*
 * Holds the parameter collection sent with a HART command. The constructor starts it empty, and
 * the setter can replace it.
 */
namespace SOLRELIO.HART
{
    public class HartCommandRequest
    {
        private HartParameterCollection _Parameters;

        public HartParameterCollection Parameters {
            get { return _Parameters; }
            set { _Parameters = value; }
        }

        public HartCommandRequest() {
            _Parameters = new HartParameterCollection();
        }
    }
}
