/*
 * Same as the request list, but holding the parameters of a response.
 */
using System.Collections.Generic;

namespace SOLRELIO.Core
{
    public class ResponseParameterCollection : List<IParameter>
    {
        
    }
}
