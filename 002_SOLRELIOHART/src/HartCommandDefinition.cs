/*
 * Definition of one HART command. It holds four parameter tag lists (request, reply and their
 * extended forms) and a table of error definitions keyed by integer status.
 */
using System.Collections.Generic;


namespace SOLRELIO.HART
{
  using Common;

  public class HartCommandDefinition : HartDataItemDefinition
  {
    /// <summary>
    /// Every list and the status table start out empty, so a getter returns an empty collection
    /// rather than null unless a setter has assigned null.
    /// </summary>
    private HartParameterTagCollection _Request = new HartParameterTagCollection();
    private HartParameterTagCollection _Reply = new HartParameterTagCollection();
    private HartParameterTagCollection _ExtendedRequest = new HartParameterTagCollection();
    private HartParameterTagCollection _ExtendedReply = new HartParameterTagCollection();
    private Dictionary<int, ErrorDefinition> _CommandStatus = new Dictionary<int, ErrorDefinition>();

    public HartParameterTagCollection Request
    {
      get { return _Request; }
      set { _Request = value; }
    }

    public HartParameterTagCollection Reply
    {
      get { return _Reply; }
      set { _Reply = value; }
    }

    public HartParameterTagCollection ExtendedRequest
    {
      get { return _ExtendedRequest; }
      set { _ExtendedRequest = value; }
    }

    public HartParameterTagCollection ExtendedReply
    {
      get { return _ExtendedReply; }
      set { _ExtendedReply = value; }
    }

    /// <summary>
    /// The setter replaces the whole table, and anyone holding the old reference keeps seeing the
    /// old dictionary.
    /// </summary>
    public Dictionary<int, ErrorDefinition> CommandStatus
    {
      get { return _CommandStatus; }
      set { _CommandStatus = value; }
    }
  }
}
