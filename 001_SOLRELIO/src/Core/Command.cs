/*
 * Holds a named command with its request and response parameter collections, plus a dictionary
 * type that maps a string key to a list of parameters. The constructor creates both collections
 * empty, so a new Command exposes null collections only if a caller later assigns null through the
 * setters.
 */
using System.Collections.Generic;

namespace SOLRELIO.Core
{
    public class Command: ICommand
    {
        #region Member

        private string _Name = string.Empty;
        private RequestParameterCollection _Requests;
        private ResponseParameterCollection _Responses;
        #endregion

        #region Constructor

        public Command()
        {
            _Requests = new RequestParameterCollection();
            _Responses = new ResponseParameterCollection();
        }

        #endregion
        #region Property

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public RequestParameterCollection Requests
        {
            get { return _Requests; }
            set { _Requests = value; }
        }

        public ResponseParameterCollection Responses
        {
            get { return _Responses; }
            set { _Responses = value; }
        } 

        #endregion
    }

    /// <summary>
    /// Adds no members of its own, so the usual Dictionary rules apply: adding a duplicate key
    /// throws, while the indexer replaces the existing list.
    /// </summary>
    public class CommandDictionary : Dictionary<string, List<IParameter>>
    {
        #region Constructor

        public CommandDictionary()
        {

        }

        #endregion
    }
}
