/*
 * A plain list of parameters that adds no members of its own.
 */
using System.Collections.Generic;

namespace SOLRELIO.Core
{
    public class RequestParameterCollection : List<IParameter>
    {
        
    }
}
